using System.Text.RegularExpressions;
using Xunit;
using static EthernetLoggerCLI.Tests.LoggerApp;

namespace EthernetLoggerCLI.Tests;

/// <summary>
/// F1 recording with the device stand-in: the folders and files under the base path.
/// </summary>
public class RecordingTests
{
    /// <summary>
    /// Matches a time stamp such as 12:00:01.250 followed by one or more ;id=value pairs, where the
    /// value may be negative or use an exponent, as in ;3=-1.5E-3.
    /// </summary>
    private static readonly Regex ADMANET_LINE = new(@"^\d\d:\d\d:\d\d\.\d{3}(;\d+=-?[\d.E+-]+)+$");

    private static int Written(string screen, string label)
    {
        // Takes the first cell under the label, or an empty string if there is none, and splits it
        // on the slash. For "12/30" this returns 30, while a missing or unsplit cell gives -1, so
        // checks like "> 0" stay false until the count appears.
        string[] counts = Cells(screen, label).FirstOrDefault("").Split('/');
        return counts.Length == 2 ? int.Parse(counts[1]) : -1;
    }

    /// <summary>A recording app with a fresh base path, its device loaded and receiving.</summary>
    private static LoggerApp StartLoaded(string basePath)
    {
        var app = new LoggerApp(basePath: basePath, devices: ["127.0.0.1"]);
        app.Pane.Keys("F4");
        app.Pane.WaitFor("ADMA-G");
        return app;
    }

    /// <summary>Starts recording and waits until some AdmaNet datagrams are written.</summary>
    private static string RecordSome(LoggerApp app)
    {
        app.Pane.Keys("F1");
        // Waiting for 30 lines means the file has more than a handful of lines when recording
        // stops.
        return app.Pane.WaitUntil(s => Written(s, "ADMAnet") >= 30, "written counts");
    }

    /// <summary>Every line of the AdmaNet file is whole, and there are at least as many as were shown.</summary>
    private static void AssertComplete(string folder, int shownAdmaNet, int shownGnssRaw)
    {
        string[] lines = File.ReadAllLines(Path.Combine(folder, "ADMA_127.0.0.1_AdmaNet.txt"));
        // At least, not exactly, because lines can be written after the screen was read.
        Assert.True(lines.Length >= shownAdmaNet, $"{lines.Length} lines, {shownAdmaNet} shown written");
        Assert.All(lines, l => Assert.Matches(ADMANET_LINE, l));
        long gnssBytes = new FileInfo(Path.Combine(folder, "ADMA_127.0.0.1_GnssRaw.bin")).Length;
        // The stand-in's GNSS datagrams are five bytes each.
        Assert.True(gnssBytes >= 5 * shownGnssRaw && gnssBytes % 5 == 0, $"{gnssBytes} bytes, {shownGnssRaw} shown written");
    }

    [Fact]
    public void RecordStartsAFolderAndCountsWhatItWrites()
    {
        string basePath = Directory.CreateTempSubdirectory("etl-records").FullName;
        using var standIn = new StandIn("127.0.0.1");
        using var app = StartLoaded(basePath);
        app.Pane.Keys("F1");
        string screen = app.Pane.WaitUntil(s => Written(s, "ADMAnet") > 0 && Written(s, "GNSS Raw") > 0 && Written(s, "Delta Target 5") > 0
            && s.Contains("(F1) Stop  Record"), "written counts");
        Assert.Contains("Record State: RECORDING", screen);
        // Starting a recording must create exactly one folder under the empty base path.
        Assert.Single(Directory.GetDirectories(basePath));
        // Compares with the count captured earlier, which shows that writing goes on after the
        // first counts appear.
        app.Pane.WaitUntil(s => Written(s, "ADMAnet") > Written(screen, "ADMAnet"), "the written count to go on");
    }

    [Fact]
    public void RecordAgainClosesTheFilesAndTheNextRecordingGoesIntoANewFolder()
    {
        string basePath = Directory.CreateTempSubdirectory("etl-records").FullName;
        using var standIn = new StandIn("127.0.0.1");
        using var app = StartLoaded(basePath);
        string screen = RecordSome(app);
        app.Pane.Keys("F1");
        // Both texts must be on screen before the files are read, so the stop has taken effect.
        app.Pane.WaitUntil(s => s.Contains("(F1) Start Record") && s.Contains("Record State: DISABLED"), "the recording to stop");
        string folder = Assert.Single(Directory.GetDirectories(basePath));
        AssertComplete(folder, Written(screen, "ADMAnet"), Written(screen, "GNSS Raw"));
        string[] names = ["AdmaNet.txt", "PerSys.txt", "Drifta.txt", "SpkProv.txt", "GetSensor2.txt", "GnssRaw.bin",
            .. Enumerable.Range(1, 5).Select(t => $"DriftaMultiRecorder_Target{t}.txt")];
        // Both sides are sorted, so the folder must hold exactly these eleven files in any order.
        Assert.Equal(names.Select(n => "ADMA_127.0.0.1_" + n).Order(), Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        // Each Target5 line holds a time stamp, then 05 and eight upper-case hex digits.
        Assert.All(File.ReadAllLines(Path.Combine(folder, "ADMA_127.0.0.1_DriftaMultiRecorder_Target5.txt")),
            l => Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3};05[0-9A-F]{8}$", l));

        app.Pane.Keys("F1");
        app.Pane.WaitFor("Record State: RECORDING");
        // The second F1 must start a new folder and leave the first one in place.
        Assert.Equal(2, Directory.GetDirectories(basePath).Length);
    }

    [Fact]
    public void RecordWithoutABasePathIsAnError()
    {
        // No base path is given here, so F1 has nowhere to record.
        using var app = new LoggerApp();
        app.Pane.Keys("F1");
        string screen = app.Pane.WaitFor("Program State:  ERROR");
        Assert.Contains("Record State: Base Path not set!!!", screen);
        Assert.Contains("(F1) Start Record", screen);
        app.Pane.Keys("F5", "Down");
        app.Pane.WaitFor("Recording not started: the base path is not set");
    }

    [Fact]
    public void QuitWhileRecordingClosesTheFiles()
    {
        string basePath = Directory.CreateTempSubdirectory("etl-records").FullName;
        using var standIn = new StandIn("127.0.0.1");
        using var app = StartLoaded(basePath);
        string screen = RecordSome(app);
        // Quit is the only step here, so it alone must leave every AdmaNet line whole.
        app.Quit();
        AssertComplete(Assert.Single(Directory.GetDirectories(basePath)), Written(screen, "ADMAnet"), Written(screen, "GNSS Raw"));
    }
}
