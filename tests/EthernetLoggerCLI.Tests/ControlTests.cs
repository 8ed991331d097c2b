/*
 * Tests the console controls in-process, without tmux. Draw swaps the global AnsiConsole.Console
 * for one that writes plain, colourless text into a StringWriter and has the control refresh into
 * it, and LogLines keeps only the bracketed log lines of that text. Other tests press keys on a
 * control directly and read back its state or markup. Draw replaces a process-wide console, so
 * these tests rely on the assembly setting that runs one test at a time.
 */
using EthernetLoggerCLI.GUIElements;
using EthernetLoggerCLI.GUIElements.Menu;
using EthernetLoggerCLI.Pages;
using GeneSys.Logging;
using Spectre.Console;
using Xunit;

namespace EthernetLoggerCLI.Tests;

/// <summary>
/// The rules of the controls that draw without a terminal: drawn into a plain recording console.
/// </summary>
public class ControlTests
{
    /// <summary>
    /// Each call builds a new recording console, so the returned text holds only this control's
    /// refresh.
    /// </summary>
    private static string Draw(GUIControl control, int width, int height)
    {
        var output = new StringWriter();
        AnsiConsole.Console = AnsiConsole.Create(new AnsiConsoleSettings { Out = new AnsiConsoleOutput(output), Ansi = AnsiSupport.No, ColorSystem = ColorSystemSupport.NoColors });
        control.Refresh(width, 0, height);
        return output.ToString();
    }

    private static string[] LogLines(string screen)
    {
        // Log lines carry a bracketed prefix, which callers split off with "] "; TrimEnd drops the
        // padding up to the drawn width.
        return screen.Split('\n').Where(l => l.Contains(']')).Select(l => l.TrimEnd()).ToArray();
    }

    [Fact]
    public void GenerateTextWithSpacesPadsAndNeverCuts()
    {
        // Centring puts the odd space on the right: "ab" in 7 gets 2 spaces before and 3 after,
        // and in 6 it gets 2 and 2. Text longer than the width, as in the last case, comes back
        // whole.
        Assert.Equal("  ab   ", GUIHelper.GenerateTextWithSpaces("ab", 7, Justify.Center));
        Assert.Equal("  ab  ", GUIHelper.GenerateTextWithSpaces("ab", 6, Justify.Center));
        Assert.Equal("ab    ", GUIHelper.GenerateTextWithSpaces("ab", 6, Justify.Left));
        Assert.Equal("    ab", GUIHelper.GenerateTextWithSpaces("ab", 6, Justify.Right));
        Assert.Equal("abcdef", GUIHelper.GenerateTextWithSpaces("abcdef", 4, Justify.Center));
    }

    [Fact]
    public void TableWidthCountsSeparatorsPaddingAndFixedWidths()
    {
        var table = new Table();
        table.AddColumn(new TableColumn("a") { Width = 10, Padding = new Padding(1, 0, 1, 0) });
        table.AddColumn(new TableColumn("b") { Width = 10, Padding = new Padding(1, 0, 1, 0) });
        // Each fixed column counts 10 plus 1 + 1 of padding, which makes 24, and the three
        // vertical borders add 3, giving 27.
        Assert.Equal(27, table.GetTableWidth());
        table.AddColumn(new TableColumn("c") { Padding = new Padding(0) });
        // A column without a Width adds only its separator here: 27 + 1 = 28, so its header "c" is
        // not counted.
        Assert.Equal(28, table.GetTableWidth());
    }

    [Fact]
    public void RibbonRunsTheItemOfAnFKeyAndAnOpenedItemTakesOnlyItsOwn()
    {
        int recordRuns = 0;
        // The action counts its runs and returns true, so the count shows whether an F-key ran it.
        var record = new CommandItem("Start Record", () => ++recordRuns > 0, ConsoleKey.F1);
        var view = new SubMenuItem("Change View", new ChangeView(null!, MenuPosition.ProgramMenu, ""), ConsoleKey.F5);
        var ribbon = new MenuRibbon(null!);
        ribbon.AddMenuItem(record);
        ribbon.AddMenuItem(view);

        // F1 belongs to record, so it runs once; F9 belongs to no item and reports false.
        Assert.True(ribbon.FButtonPressed(ConsoleKey.F1));
        Assert.Equal(1, recordRuns);
        Assert.False(ribbon.FButtonPressed(ConsoleKey.F9));
        Assert.True(ribbon.LeftArrowPressed());
        Assert.Same(record, ribbon.CurrentSelected);

        // F5 opens the sub-menu item instead of running anything, and the ribbon exposes that
        // item's SubMenu.
        Assert.True(ribbon.FButtonPressed(ConsoleKey.F5));
        Assert.True(view.Opened);
        Assert.Same(view.SubMenu, ribbon.SubMenu);
        Assert.True(record.Selected != view.Selected);
        // While opened, other F-keys are swallowed and the arrows go to the sub-menu.
        Assert.True(ribbon.FButtonPressed(ConsoleKey.F1));
        Assert.Equal(1, recordRuns);
        Assert.False(ribbon.LeftArrowPressed());
        // Pressing the opened item's own key again closes it and clears SubMenu, after which the
        // arrows move the ribbon selection again.
        Assert.True(ribbon.FButtonPressed(ConsoleKey.F5));
        Assert.False(view.Opened);
        Assert.Null(ribbon.SubMenu);
        Assert.True(ribbon.RightArrowPressed());
        Assert.Same(view, ribbon.CurrentSelected);

        // A single item wider than the row is still drawn.
        var single = new MenuRibbon(null!);
        single.AddMenuItem(record);
        // "(F1) Start Record" has 17 characters, more than the width of 10.
        Assert.Contains("(F1) Start Record", Draw(single, 10, 0));
    }

    [Fact]
    public void AddressPromptCyclesTheCommonAddressesAndEditsFromThePickedOne()
    {
        var prompt = new IPMenuPrompt(null!, MenuPosition.ProgramMenu, "ADMA IP:");
        // Up from the empty prompt walks the two addresses backwards, .31 then .30, and then
        // returns to the empty entry.
        prompt.UpArrowPressed();
        Assert.Contains("ADMA IP: 192.168.88.31", Draw(prompt, 60, 0));
        prompt.UpArrowPressed();
        Assert.Contains("ADMA IP: 192.168.88.30", Draw(prompt, 60, 0));
        prompt.UpArrowPressed();
        Assert.DoesNotContain("192", Draw(prompt, 60, 0));

        // Down from the empty entry picks .30, Backspace drops its last 0 and '5' is appended,
        // giving .35, so editing works on the picked text.
        prompt.DownArrowPressed();
        prompt.BackspacePressed();
        prompt.CharPressed('5');
        Assert.Contains("ADMA IP: 192.168.88.35", Draw(prompt, 60, 0));
        // An address that does not parse keeps the prompt open.
        prompt.CharPressed('.');
        Assert.True(prompt.EnterPressed());
        Assert.False(prompt.TaskDone);
        Assert.True(prompt.EscapePressed());
        Assert.True(prompt.TaskDone);
    }

    [Fact]
    public void LogPageDrawsTheNewestMessagesAndScrollsOnlyWithinThem()
    {
        var page = new ProgramLogPage(null!);
        for (int i = 1; i <= 10; i++)
        {
            page.Add(new LogMessage { Text = "message " + i, Type = MessageType.VERBOSE });
        }
        // Nothing to scroll before the page has overflowed.
        page.UpArrowPressed();
        // Ten messages in a page of height 5 leave room for four lines, so the newest four, 7 to
        // 10, are drawn with the newest last.
        Assert.Equal(["message 7", "message 8", "message 9", "message 10"], LogLines(Draw(page, 60, 5)).Select(l => l.Split("] ")[1]));

        // Ten Up presses are more than the six needed, and the view stops at the oldest four
        // instead of running past them.
        for (int i = 0; i < 10; i++)
        {
            page.UpArrowPressed();
        }
        Assert.Equal(["message 1", "message 2", "message 3", "message 4"], LogLines(Draw(page, 60, 5)).Select(l => l.Split("] ")[1]));
        // The extra Down presses likewise stop at the newest message.
        for (int i = 0; i < 10; i++)
        {
            page.DownArrowPressed();
        }
        Assert.EndsWith("message 10", LogLines(Draw(page, 60, 5)).Last());
    }

    [Fact]
    public void LogPageCutsLongLinesAndIndentsFollowingLines()
    {
        var page = new ProgramLogPage(null!);
        // The \r\n splits the text into two lines, and the second line, 7 + 80 characters, is
        // longer than the width of 60.
        page.Add(new LogMessage { Text = "first\r\nsecond " + new string('x', 80), Type = MessageType.ERROR });
        string[] lines = Draw(page, 60, 5).Split('\n').Select(l => l.TrimEnd()).Where(l => l.Contains("first") || l.Contains("second")).ToArray();
        Assert.Equal(2, lines.Length);
        Assert.Equal(lines[0].IndexOf("first"), lines[1].IndexOf("second"));
        Assert.EndsWith("...", lines[1]);
        Assert.True(lines[1].Length <= 60);

        // Brackets are cut at any place without breaking the markup (one of the two cuts falls
        // inside a doubled pair when brackets are doubled first); a sender wider than the row
        // leaves "...".
        page = new ProgramLogPage(null!);
        // The leading "x" shifts the second message by one character against the first, so the two
        // cuts land at different points in the bracket runs.
        page.Add(new LogMessage { Text = new string('[', 80), Type = MessageType.ERROR });
        page.Add(new LogMessage { Text = "x" + new string(']', 80), Type = MessageType.ERROR });
        page.Add(new LogMessage { Sender = new string('s', 80), Text = "short", Type = MessageType.ERROR });
        lines = LogLines(Draw(page, 60, 5));
        // Three lines for three messages: each message stays a single cut line.
        Assert.Equal(3, lines.Length);
        Assert.All(lines, l => Assert.True(l.EndsWith("...") && l.Length <= 60));
    }

    [Fact]
    public void RadioButtonsSelectOneOrManyAndWrapOnlyInACircle()
    {
        var single = new RadioButtonControl(["a", "bb", "c"], multi: false, horizontal: false) { Enabled = true };
        // Space selects "a" and Down marks "bb", while Left does not move the mark in a vertical
        // control. The second Space selects "bb" and drops "a" in single mode.
        single.Space();
        single.ArrowDown();
        single.ArrowLeft();
        single.Space();
        Assert.Equal(["bb"], single.SelectedItems());
        // The slice skips the style tag before the first ']' and the last three characters.
        // Brackets come doubled as escaped markup, and each label is padded to the widest one,
        // "bb".
        Assert.Equal(["[[ ]] a ", "[[X]] bb", "[[ ]] c "], single.GetMarkup().Select(m => m[(m.IndexOf(']') + 1)..^3]));
        // The marked item, index 1, is the one drawn black on a colour.
        Assert.StartsWith($"[{GeneSysColors.HexBlack} on", single.GetMarkup()[1]);
        // From index 1, Up reaches 0 and the next Up wraps round to 2.
        single.ArrowUp();
        single.ArrowUp();
        Assert.Equal(2, single.IndexMarked);

        var multi = new RadioButtonControl(["a", "b", "c"], multi: true, horizontal: true, circle: false, preselection: [true, false, true]);
        // With circle: false the mark goes to 1, then 2, and stays at 2; Space there unselects the
        // preselected "c".
        multi.ArrowRight();
        multi.ArrowRight();
        multi.ArrowRight();
        multi.Space();
        Assert.Equal(["a"], multi.SelectedItems());
        // Left likewise stops at 0.
        multi.ArrowLeft();
        multi.ArrowLeft();
        multi.ArrowLeft();
        Assert.Equal(0, multi.IndexMarked);
        // This control was not set Enabled, and none of its items is drawn with the black
        // highlight.
        Assert.DoesNotContain(multi.GetMarkup(), m => m.StartsWith($"[{GeneSysColors.HexBlack} on"));

        // A preselection of one entry for two items is ignored, so nothing is selected.
        var wrongPreselection = new RadioButtonControl(["a", "b"], multi: true, horizontal: true, preselection: [true]);
        Assert.Empty(wrongPreselection.SelectedItems());
    }
}
