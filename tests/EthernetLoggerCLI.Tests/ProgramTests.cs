/*
 * Drives the built program through LoggerApp in a tmux pane, with a fresh configuration folder for
 * each test. The tests cover the first screen, the notice on a second start, the Add and Remove
 * prompts, the saved JSON configuration coming back after a restart, the view menu with the log
 * page, and quitting. Each check polls the screen, or the configuration file where a save is
 * expected.
 */
using System.Text.Json.Nodes;
using Xunit;
using static EthernetLoggerCLI.Tests.LoggerApp;

namespace EthernetLoggerCLI.Tests;

/// <summary>
/// Start, the menus of the ribbon, the configuration and quitting, through the built program.
/// </summary>
public class ProgramTests
{
    [Fact]
    public void StartShowsBannerEmptyPageAndRibbon()
    {
        using var app = new LoggerApp();
        // Waits for the ribbon's last entry so the whole first screen is drawn before it is read.
        string screen = app.Pane.WaitFor("(F8) Quit");
        Assert.Contains("No Devices configurated", screen);
        Assert.Contains("ADMA Data Logger CLI V1.0.0", screen);
        // Without a configuration file no base path is set, and the record state reports that.
        Assert.Contains("Record State: Base Path not set!!!", screen);
        Assert.Contains("Program State:    OK", screen);
        Assert.Contains("Base Path:", screen);
        // F6 and F7 open Windows folders and are not in the ribbon here.
        Assert.Contains("(F1) Start Record|(F2) Add ADMA|(F3) Remove ADMA|(F4) Load ADMA Cfg|(F5) Change View|(F8) Quit", screen);
    }

    [Fact]
    public void SecondStartPrintsNoticeAndEndsOnEnter()
    {
        using var app = new LoggerApp();
        // A second instance with the same configuration folder meets the machine-wide mutex: it
        // prints the notice and ends on Enter, while the first instance keeps running.
        using var second = new TmuxPane($"XDG_CONFIG_HOME='{app.ConfigHome}' dotnet '{Path.Combine(AppContext.BaseDirectory, "EthernetLoggerCLI.dll")}'", 100, 10);
        second.WaitFor("Program Ethernet Logger CLI is running. Press Enter to exit...", 20);
        second.Keys("Enter");
        second.WaitFor("EXITED");
        app.Pane.WaitFor("Program State:");
    }

    [Fact]
    public void AddADMAPromptCyclesValidatesAndAddsDevices()
    {
        using var app = new LoggerApp();
        var pane = app.Pane;
        pane.Keys("F2");
        pane.WaitFor("ADMA IP:");
        // Down walks the common addresses forwards, .30 then .31; the two Ups go back to .30 and
        // then to the empty entry.
        pane.Keys("Down");
        pane.WaitFor("ADMA IP: 192.168.88.30");
        pane.Keys("Down");
        pane.WaitFor("ADMA IP: 192.168.88.31");
        pane.Keys("Up", "Up");
        pane.WaitUntil(s => s.TrimEnd().EndsWith("ADMA IP:"), "the empty prompt");
        pane.Keys("Escape");
        pane.WaitUntil(s => !s.Contains("ADMA IP:"), "the prompt to close");

        pane.Keys("F2");
        pane.WaitFor("ADMA IP:");
        // Enter on the empty prompt keeps it open, so the typed text still goes into it.
        pane.Keys("Enter");
        pane.Type("127.0.0");
        pane.WaitFor("ADMA IP: 127.0.0");
        // 38;5;9m is the 256-colour foreground escape for colour 9, which capture-pane keeps with
        // -e; the incomplete address is drawn in that colour.
        Assert.Contains("38;5;9m 127.0.0", pane.Screen(true));
        // A short form parses, but is red and keeps the prompt open too.
        pane.Keys("Enter");
        pane.Type(".");
        pane.Keys("Enter");
        pane.Type("1");
        pane.WaitFor("ADMA IP: 127.0.0.1");
        Assert.DoesNotContain("38;5;9m 127.0.0.1", pane.Screen(true));
        pane.Keys("Enter");
        string screen = pane.WaitUntil(s => HasColumn(s, "127.0.0.1"), "the device column");
        // A newly added device shows its column with its settings not yet loaded.
        Assert.Contains("Settings not Loaded", screen);
        pane.WaitUntil(_ => File.ReadAllText(app.ConfigFile).Contains("127.0.0.1"), "the configuration to be saved");

        app.AddDevice("127.0.0.2");
        screen = pane.Screen();
        Assert.True(HasColumn(screen, "127.0.0.1"));
        // One "Settings not Loaded" appears per device column.
        Assert.Equal(2, screen.Split("Settings not Loaded").Length - 1);
    }

    [Fact]
    public void DevicesAndTheBasePathOfTheFileComeBackAfterARestart()
    {
        // A configuration folder that is not there yet: the program makes it.
        string configHome = Path.Combine(Directory.CreateTempSubdirectory("etl-config").FullName, "new");
        string configFile;
        using (var app = new LoggerApp(configHome: configHome))
        {
            app.AddDevice("127.0.0.1");
            // Quit first, so the program has ended before the test edits BasePath in the saved
            // JSON.
            app.Quit();
            configFile = app.ConfigFile;
        }
        string basePath = Path.Combine(Path.GetTempPath(), "etl-records");
        var config = JsonNode.Parse(File.ReadAllText(configFile))!;
        config["BasePath"] = basePath;
        File.WriteAllText(configFile, config.ToJsonString());

        using var again = new LoggerApp(configHome: configHome);
        string screen = again.Pane.WaitUntil(s => HasColumn(s, "127.0.0.1"), "the device column");
        // With a base path set, the record state reads DISABLED instead of the not-set warning.
        Assert.Contains("Record State: DISABLED", screen);
        Assert.Contains("Base Path:    " + basePath, screen);
    }

    [Fact]
    public void RemoveADMACyclesDevicesAndRemovesTheOneShown()
    {
        using var app = new LoggerApp(devices: ["127.0.0.1"]);
        var pane = app.Pane;
        app.AddDevice("127.0.0.2");
        pane.Keys("F3");
        // The menu starts at the first device; Down wraps from the last device back to the first,
        // and Up goes backwards.
        pane.WaitFor("Remove ADMA IP: 127.0.0.1");
        pane.Keys("Down");
        pane.WaitFor("Remove ADMA IP: 127.0.0.2");
        pane.Keys("Down");
        pane.WaitFor("Remove ADMA IP: 127.0.0.1");
        pane.Keys("Up");
        pane.WaitFor("Remove ADMA IP: 127.0.0.2");
        pane.Keys("Escape");
        pane.WaitUntil(s => !s.Contains("Remove ADMA IP:"), "the menu to close");

        pane.Keys("F3");
        // After Escape the reopened menu still shows the device shown last, so Enter removes
        // 127.0.0.2.
        pane.WaitFor("Remove ADMA IP: 127.0.0.2");
        pane.Keys("Enter");
        pane.WaitUntil(s => !HasColumn(s, "127.0.0.2") && HasColumn(s, "127.0.0.1"), "the column of 127.0.0.2 to go");
        pane.WaitUntil(_ => !File.ReadAllText(app.ConfigFile).Contains("127.0.0.2"), "the configuration to be saved");

        pane.Keys("F3");
        pane.WaitFor("Remove ADMA IP: 127.0.0.1");
        pane.Keys("Enter");
        pane.WaitFor("No Devices configurated");
        pane.WaitUntil(_ => !File.ReadAllText(app.ConfigFile).Contains("127.0.0.1"), "the configuration to be saved");
    }

    [Fact]
    public void ChangeViewShowsTheLogPageWhichListsAndScrolls()
    {
        using var app = new LoggerApp(height: 16);
        var pane = app.Pane;
        app.AddDevice("127.0.0.1");
        // The second device's ports are taken by the first: eight more messages than fit.
        app.AddDevice("127.0.0.2");
        pane.Keys("F5");
        // F5 opens the view menu on the current page, and Down and Up switch the page named there.
        pane.WaitFor("Current Page: Overview Page");
        pane.Keys("Down");
        pane.WaitFor("Current Page: Program Log Page");
        pane.Keys("Up");
        pane.WaitFor("Current Page: Overview Page");
        pane.Keys("Down");
        // The newest message, about the saved configuration, is the last bracketed line on the
        // screen.
        string screen = pane.WaitUntil(s => s.Split('\n').LastOrDefault(l => l.Contains(']'), "").TrimEnd().EndsWith("Configuration saved to " + app.ConfigFile), "the newest message last");
        Assert.Contains("port 47107 of GnssRaw", screen);
        // Enter closes the menu, and the log page stays shown.
        pane.Keys("Enter");
        pane.WaitUntil(s => !s.Contains("Current Page:"), "the menu to close");

        pane.Keys("Up", "Up", "Up", "Up", "Up");
        // The oldest page: from the first message to GetSensor2's port; Roadsense's comes next.
        pane.WaitUntil(s => !s.Contains("Roadsense") && s.Split('\n').FirstOrDefault(l => l.Contains(']'), "").Contains("ADMA device added"), "the log to scroll up");
        // Five Up presses reached the oldest messages, and five Down presses come back to the
        // newest part of the log.
        pane.Keys("Down", "Down", "Down", "Down", "Down");
        pane.WaitFor("port 47107 of GnssRaw");
    }

    [Fact]
    public void QuitEndsTheProgramAndClearsTheScreen()
    {
        using var app = new LoggerApp();
        // Quit returns the screen after the program has ended, and none of its drawing is left on
        // it.
        string screen = app.Quit();
        Assert.DoesNotContain("Program State", screen);
        Assert.DoesNotContain("Menu", screen);
    }
}
