/*
 * Runs the built program in tmux against StandIn processes on loopback addresses and checks the
 * overview page. The tests cover live values, counters that grow, two devices whose ports clash, a
 * load with no device answering, scrolling on a short terminal, and ports freed on removal. Values
 * are read by row label through Cells, one cell per device column, and every wait is a bounded
 * poll of the screen.
 */
using Xunit;
using static EthernetLoggerCLI.Tests.LoggerApp;

namespace EthernetLoggerCLI.Tests;

/// <summary>
/// Live device data, loading the device settings and the data links' ports, with the device
/// stand-in as the device.
/// </summary>
public class DeviceTests
{
    /// <summary>
    /// Reads the part before '/' in a device's cell, so "120/130" gives 120. A missing row, a
    /// missing column or a non-number gives -1, which keeps any "&gt; 0" wait polling.
    /// </summary>
    private static int Received(string screen, string label, int column = 0)
    {
        string[] cells = Cells(screen, label);
        return cells.Length > column && int.TryParse(cells[column].Split('/')[0], out int received) ? received : -1;
    }

    [Fact]
    public void LiveDataFillsTheColumnAndTheCountersCountUp()
    {
        using (var standIn = new StandIn("127.0.0.1"))
        using (var app = new LoggerApp())
        {
            var pane = app.Pane;
            app.AddDevice("127.0.0.1");
            pane.Keys("F4");
            // Waits for both the sync lock and the first GNSS Raw datagrams, so the rows below are
            // checked on a screen that already has live data.
            string first = pane.WaitUntil(s => Cells(s, "Sync Lock").FirstOrDefault() == "True" && Received(s, "GNSS Raw") > 0, "sync lock and data");
            Assert.Equal("OK", Cells(first, "ADMA HW State")[0]);
            Assert.Equal("OK", Cells(first, "GNSS HW State")[0]);
            Assert.Matches(@"^\d+/\d+$", Cells(first, "Sats used/vis")[0]);
            Assert.Matches(@"^\d+/\d+$", Cells(first, "DSats used/vis")[0]);
            Assert.Matches(@"^\d+%\s+\d+%\s+\d+%$", Cells(first, "KF Steady|Lat|Long")[0]);
            Assert.Contains(Cells(first, "GNSS Mode")[0], new[] { "No GNSS", "GNSS", "DGNSS", "RTK" });
            Assert.Contains(Cells(first, "Standstill")[0], new[] { "True", "False" });
            // Without roadsense the SR Data row is not drawn at all, so Cells finds nothing.
            Assert.Empty(Cells(first, "SR Data"));
            string[] counters = ["ADMAnet", "AddOn Braking", "AddOn Delta", "Delta Target 1", "Delta Target 2", "Delta Target 3",
                "Delta Target 4", "Delta Target 5", "AddOn LatDev", "Target Data", "GNSS Raw"];
            // Each counter on the later screen must exceed its value on the first screen, so every
            // data link keeps receiving; the device's Counter and Time since init must also
            // advance.
            string later = pane.WaitUntil(s => counters.All(c => Received(s, c) > Received(first, c))
                && int.Parse(Cells(s, "Counter")[0]) > int.Parse(Cells(first, "Counter")[0])
                && int.Parse(Cells(s, "Time since init")[0]) > int.Parse(Cells(first, "Time since init")[0]), "the counters to count up");
            Assert.Matches(@"^\d+$", Cells(later, "DAge")[0]);
        }
        // The SR row shows once a device sends Roadsense.
        using (var standIn = new StandIn("127.0.0.1", roadsense: true))
        using (var app = new LoggerApp(devices: ["127.0.0.1"]))
        {
            app.Pane.Keys("F4");
            app.Pane.WaitUntil(s => Cells(s, "SR Data").Length == 1 && Received(s, "SR Data") > 0, "the SR Data row");
        }
    }

    [Fact]
    public void LoadADMACfgLoadsTwoDevicesWhileTheSecondsPortsAreTaken()
    {
        using var first = new StandIn("127.0.0.1", "42123", "CarOne");
        // The two StandIns have different serial numbers and aliases, and the brackets in
        // "Car[Two]" must come through the markup unchanged.
        using var second = new StandIn("127.0.0.2", "17001", "Car[Two]");
        using var app = new LoggerApp(devices: ["127.0.0.1", "127.0.0.2"]);
        app.Pane.Keys("F4");
        app.Pane.WaitFor("Loading");
        // Two "ADMA-G" entries split the screen into three parts, and the second column's GNSS Raw
        // cell shows that its ports are taken.
        string screen = app.Pane.WaitUntil(s => s.Split("ADMA-G").Length == 3 && Cells(s, "GNSS Raw").ElementAtOrDefault(1) == "UDP Port already in use!", "both device types");
        // Both serial numbers are drawn with a dash after their second digit.
        Assert.Equal(["42-123", "17-001"], Cells(screen, "Serial Number"));
        Assert.Equal(["CarOne", "Car[Two]"], Cells(screen, "Alias"));
        foreach (string row in new[] { "ADMAnet", "AddOn Braking", "Delta Target 5", "GNSS Raw" })
        {
            // Index 1 is the second device's column.
            Assert.Equal("UDP Port already in use!", Cells(screen, row)[1]);
        }
    }

    [Fact]
    public void LoadWithNothingAtTheAddressIsAnErrorUntilTheLogIsShown()
    {
        using var app = new LoggerApp(devices: ["127.0.0.3"]);
        var pane = app.Pane;
        pane.Keys("F4");
        pane.WaitUntil(s => s.Contains("Program State:  ERROR") && s.Contains("Settings not Loaded"), "the error");
        // F5 opens the view menu and Down switches to the log page; showing the log brings the
        // state back to OK.
        pane.Keys("F5");
        pane.WaitFor("Current Page:");
        pane.Keys("Down");
        pane.WaitUntil(s => s.Contains("Program State:    OK") && s.Contains("Settings of ADMA 127.0.0.3 not loaded"), "the log and state OK");
    }

    [Fact]
    public void OverviewScrollsOnAShortTerminal()
    {
        // A height of 16 is too short for every row, so the overview shows the ↓↑ hint.
        using var app = new LoggerApp(devices: ["127.0.0.1"], height: 16);
        var pane = app.Pane;
        // Room for the three fixed rows and one more.
        string screen = pane.WaitFor("State Info");
        Assert.Contains("↓↑", screen);
        string[] rows = ["Sync Lock", "Time since init", "Counter", "ADMA HW State", "GNSS HW State", "GNSS Mode", "Sats used/vis",
            "DSats used/vis", "DAge", "Standstill", "KF Steady|Lat|Long", "Package Counter", "ADMAnet", "AddOn Braking", "AddOn Delta",
            "Delta Target 1", "Delta Target 2", "Delta Target 3", "Delta Target 4", "Delta Target 5", "AddOn LatDev", "Target Data", "GNSS Raw"];
        // Each Down brings the next row into view while the Alias row stays drawn.
        foreach (string row in rows)
        {
            pane.Keys("Down");
            screen = pane.WaitUntil(s => Cells(s, row).Length == 1, row);
            Assert.Contains("Alias", screen);
            Assert.Contains("↓↑", screen);
        }
        pane.Keys("Up");
        // One Up scrolls back so that the last row, GNSS Raw, leaves the screen while Target Data
        // is still shown.
        pane.WaitUntil(s => Cells(s, "Target Data").Length == 1 && Cells(s, "GNSS Raw").Length == 0, "the rows to scroll up");
    }

    [Fact]
    public void RemovingADeviceFreesItsPortsForTheNextOne()
    {
        using var standIn = new StandIn("127.0.0.1");
        using var app = new LoggerApp(devices: ["127.0.0.1"]);
        var pane = app.Pane;
        pane.Keys("F4");
        pane.WaitUntil(s => Cells(s, "ADMAnet").Length == 1 && Received(s, "ADMAnet") > 0, "data");
        // F3 offers the only device, and Enter removes it.
        pane.Keys("F3");
        pane.WaitFor("Remove ADMA IP: 127.0.0.1");
        pane.Keys("Enter");
        pane.WaitFor("No Devices configurated");
        app.AddDevice("127.0.0.1");
        pane.Keys("F4");
        string screen = pane.WaitUntil(s => Cells(s, "ADMAnet").Length == 1 && Received(s, "ADMAnet") > 0, "data again");
        // The same address loads again without a port conflict, so removing the device released
        // its ports.
        Assert.DoesNotContain("UDP Port already in use!", screen);
    }
}
