using System.Diagnostics;
using System.Text.Json;
using Xunit;

// The program holds a machine-wide mutex and the data links share one port table: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EthernetLoggerCLI.Tests;

/// <summary>
/// A command in a tmux pane of its own (on a tmux server of its own): keys go in with
/// send-keys, the screen comes back with capture-pane, and every wait is a bounded poll.
/// </summary>
internal sealed class TmuxPane : IDisposable
{
    private static int _count;
    private readonly string _name = $"etl{Environment.ProcessId}_{Interlocked.Increment(ref _count)}";

    public TmuxPane(string command, int width, int height)
    {
        // "EXITED" marks the end of the command; the pane stays so the screen can still be read.
        Tmux("new-session", "-d", "-s", _name, "-x", width.ToString(), "-y", height.ToString(), command + "; echo EXITED; sleep 600");
    }

    public void Keys(params string[] keys)
    {
        Tmux(["send-keys", "-t", _name, .. keys]);
    }

    public void Type(string text)
    {
        Tmux("send-keys", "-t", _name, "-l", text);
    }

    public string Screen(bool withColours = false)
    {
        return withColours ? Tmux("capture-pane", "-p", "-e", "-t", _name) : Tmux("capture-pane", "-p", "-t", _name);
    }

    public string WaitFor(string text, int seconds = 10)
    {
        return WaitUntil(s => s.Contains(text), $"\"{text}\"", seconds);
    }

    public string WaitUntil(Func<string, bool> condition, string what, int seconds = 10)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        string screen;
        while (!condition(screen = Screen()))
        {
            if (DateTime.Now > end)
            {
                Assert.Fail($"Waited {seconds} s for {what}; the screen:\n{screen}");
            }
            Thread.Sleep(100);
        }
        return screen;
    }

    public void Dispose()
    {
        Tmux("kill-server");
    }

    private string Tmux(params string[] args)
    {
        var info = new ProcessStartInfo("tmux") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in (string[])["-L", _name, .. args])
        {
            info.ArgumentList.Add(arg);
        }
        using var process = Process.Start(info)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}

/// <summary>
/// The built program in a tmux pane, with a configuration folder of its own (XDG_CONFIG_HOME).
/// </summary>
internal sealed class LoggerApp : IDisposable
{
    public string ConfigHome { get; }
    public string ConfigFile => Path.Combine(ConfigHome, "LoggerEngine", "CLI", "Configuration.json");
    public TmuxPane Pane { get; }

    public LoggerApp(string? basePath = null, string[]? devices = null, int height = 45, string? configHome = null)
    {
        ConfigHome = configHome ?? Directory.CreateTempSubdirectory("etl-config").FullName;
        if (basePath != null || devices != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile)!);
            File.WriteAllText(ConfigFile, JsonSerializer.Serialize(new { BasePath = basePath ?? "", ADMADevices = devices ?? [] }));
        }
        Pane = new TmuxPane($"XDG_CONFIG_HOME='{ConfigHome}' dotnet '{Path.Combine(AppContext.BaseDirectory, "EthernetLoggerCLI.dll")}'", 140, height);
        Pane.WaitFor("Program State:", 20);
        // The program is ready for keys once it has left its constructor, which starts the
        // banner's blinking; a key during the constructor can break its first drawing.
        string recordState = Pane.Screen(true).Split('\n')[1];
        Pane.WaitUntil(_ => Pane.Screen(true).Split('\n')[1] != recordState, "the record state to blink");
    }

    /// <summary>The device cells of the overview row with this label; none when the row is not shown.</summary>
    public static string[] Cells(string screen, string label)
    {
        string? line = screen.Split('\n').FirstOrDefault(l => l.Split('│')[0].Trim() == label);
        return line == null ? [] : line.Split('│').Skip(1).Select(c => c.Trim()).ToArray();
    }

    public static bool HasColumn(string screen, string ip)
    {
        return Cells(screen, "IP").Contains(ip);
    }

    /// <summary>Adds a device through F2 and waits for its column.</summary>
    public void AddDevice(string ip)
    {
        Pane.Keys("F2");
        Pane.WaitFor("ADMA IP:");
        Pane.Type(ip);
        Pane.Keys("Enter");
        Pane.WaitUntil(s => HasColumn(s, ip), $"a column for {ip}");
    }

    /// <summary>Quits with F8 and waits until the program has ended.</summary>
    public string Quit()
    {
        Pane.Keys("F8");
        return Pane.WaitFor("EXITED");
    }

    public void Dispose()
    {
        Pane.Dispose();
    }
}

/// <summary>
/// The device stand-in, started as a process on a loopback address.
/// </summary>
internal sealed class StandIn : IDisposable
{
    private readonly Process _process;

    public StandIn(string ip, string serialNumber = "42123", string alias = "TestCar", bool roadsense = false)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (string arg in (string[])[Path.Combine(AppContext.BaseDirectory, "AdmaStandIn.dll"), ip, "127.0.0.1", serialNumber, alias])
        {
            info.ArgumentList.Add(arg);
        }
        if (roadsense)
        {
            info.ArgumentList.Add("--roadsense");
        }
        _process = Process.Start(info)!;
        // Its first line comes once it listens and sends.
        Assert.True(_process.StandardOutput.ReadLineAsync().Wait(TimeSpan.FromSeconds(20)), "the stand-in did not start");
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.WaitForExit();
        _process.Dispose();
    }
}
