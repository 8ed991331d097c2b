/*
 * Draws the program header: a title rule with the name and version, then one row with the record
 * state on the left and the program health on the right, then a row with the recording base path.
 * Colours for error and recording states alternate with GUIHelper.Impulse1000ms, so the text
 * blinks as that flag is toggled between redraws. Rows are padded with spaces to the available
 * width, so older text is overwritten.
 */
using Spectre.Console;
using LoggerEngine;
using GeneSys.DataInterpretation;
using GeneSys.Logging;

namespace EthernetLoggerCLI.GUIElements
{
    public class ProgramBanner : GUIControl
    {
        /// <summary>
        /// Engine references are cached here, so each redraw reads the recorder state directly.
        /// </summary>
        private MainOperations _loggerEngine;
        private LoggerEngine.DAQCore.DAQOperations _daqOperations;

        public bool ProjectSaved { get; set; }
        public string ProjectName { get; set; } = string.Empty;
        public string ProgramName { get; private set; } = string.Empty;
        /// <summary>
        /// The constructor replaces this with the engine's application version.
        /// </summary>
        public Version ProgramVersion { get; private set; } = new Version("0.0.0.0");

        public ProgramBanner(MainFrame mainFrame) : base(mainFrame)
        {
            // The name is only set for the CLI application type. For any other type it stays empty.
            if (mainFrame.LoggerEngine.Enviroment.Application == GeneSys.ApplicationType.CLI)
            {
                ProgramName = "ADMA Data Logger CLI";
            }

            ProgramVersion = mainFrame.LoggerEngine.Enviroment.ApplicationVersion;

            _loggerEngine = mainFrame.LoggerEngine;
            _daqOperations = _loggerEngine.DAQOperations;
        }

        public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight)
        {
            Console.SetCursorPosition(0, StartPositionHeight);

            Rule rule = new Rule($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{ProgramName} V{ProgramVersion.ToString(3)}[/]");
            rule.Justification = Justify.Center;
            rule.Style = Style.Parse(GeneSysColors.HexMidBlue + " on " + GeneSysColors.HexBlack);
            AnsiConsole.Write(rule);

            drawRecordState(AvailableWidth);
            drawProgramHelath(AvailableWidth, StartPositionHeight + 1);
            drawBasePath(AvailableWidth);
        }

        /// <summary>
        /// The checks run in order, so a missing base path is shown even while recording. Each
        /// state swaps foreground and background as Impulse1000ms alternates.
        /// </summary>
        private void drawRecordState(int AvailableWidth)
        {
            string textStart = $"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack} underline]Record State:[/][{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}] [/]";
            string textEnd = string.Empty;

            //No path set.
            if (_daqOperations.RecorderOperations.GlobalFilePathConfiguration.BasePath == string.Empty)
            {
                string color = string.Empty;
                if (GUIHelper.Impulse1000ms)
                {
                    color = $"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]";
                }
                else
                {
                    color = "[black on " + GeneSysColors.HexRed + "]";
                }

                textEnd = color + "Base Path not set!!![/]";
            }
            else if (_daqOperations.RecorderOperations.Recording)
            {
                string color = string.Empty;
                if (GUIHelper.Impulse1000ms)
                {
                    color = $"[{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}]";
                }
                else
                {
                    color = $"[{GeneSysColors.HexBlack} on {GeneSysColors.HexLime}]";
                }
                textEnd = color + "RECORDING[/]";
            }
            else
            {
                string color = string.Empty;
                if (GUIHelper.Impulse1000ms)
                {
                    color = $"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]";
                }
                else
                {
                    color = $"[{GeneSysColors.HexBlack} on {GeneSysColors.HexRed}]";
                }

                textEnd = color + "DISABLED[/]";
            }
            AnsiConsole.Write(new Markup(textStart + textEnd));
        }
        
        /// <summary>
        /// Puts the health label at the right end of the record state row and reserves 25 columns
        /// for it; the widest label, "Program State:" with WARNING, takes 22. If the record state
        /// leaves no room, the rest of the row is filled and the health is not drawn.
        /// </summary>
        private void drawProgramHelath(int AvailableWidth, int PositionHeight)
        {
            int diff = AvailableWidth - 25 - Console.CursorLeft;
            if (diff >= 0)
            {
                AnsiConsole.Write(new String(' ', diff));
            }
            else
            {
                GUIHelper.LineFillUp(AvailableWidth - Console.CursorLeft, true);
                return;
            }

            // Only ERROR blinks; OK and WARNING are drawn in fixed colours.
            switch (_mainFrame.ProgramHealthLevel)
            {
                case HealthLevel.OK:
                    AnsiConsole.Write(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack} underline]Program State:[/][{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]    [/][{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}]OK[/]"));
                    break;
                case HealthLevel.WARNING:
                    AnsiConsole.Write(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack} underline]Program State:[/][{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}] [/][{GeneSysColors.HexOrange} on {GeneSysColors.HexBlack}]WARNING[/]"));
                    break;
                case HealthLevel.ERROR:
                    if (GUIHelper.Impulse1000ms)
                    {
                        AnsiConsole.Write(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack} underline]Program State:[/][{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]  [/][{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]ERROR[/]"));
                    }
                    else
                    {
                        AnsiConsole.Write(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack} underline]Program State:[/][{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]  [/][{GeneSysColors.HexBlack} on {GeneSysColors.HexRed}]ERROR[/]"));
                    }
                    break;
            }

            // The fill ends the row with a line break, so the base path starts on the next row;
            // with no columns left, LineFillUp writes nothing, not even the break.
            GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Item1, true);
        }

        /// <summary>
        /// The path goes through a styled TextPath and only the text of its first rendered segment
        /// is kept, with a null base path treated as empty. That text is then padded with spaces to
        /// the end of the row, and it is not cut when it is wider.
        /// </summary>
        private void drawBasePath(int AvailableWidth)
        {
            AnsiConsole.Write(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack} underline]Base Path:[/][{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]    [/]"));

            var basePath = new TextPath(_daqOperations.RecorderOperations.GlobalFilePathConfiguration.BasePath ?? "")
            {
                RootStyle = new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack),
                SeparatorStyle = new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack),
                StemStyle = new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack),
                LeafStyle = new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack),
            }.GetSegments(AnsiConsole.Console).ToList()[0].Text;

            AnsiConsole.Write(new Markup(GUIHelper.GenerateTextWithSpaces(basePath, AvailableWidth - Console.CursorLeft, Justify.Left), new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack)));
        }
    }
}
