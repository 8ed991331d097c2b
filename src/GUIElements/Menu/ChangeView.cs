/*
 * Sub menu that shows the current page name and switches pages with the arrow keys: Up goes to the
 * previous page and Down to the next. Enter and Escape both only set TaskDone, so MainMenu closes
 * the menu and the chosen page stays.
 */
using Spectre.Console;
using System;

namespace EthernetLoggerCLI.GUIElements.Menu
{
    public class ChangeView : CommandMenu
    {
        public ChangeView(MainFrame mainFrame, MenuPosition menuPosition, string userTextMarkup) : base(mainFrame, menuPosition, userTextMarkup)
        {
        }

        public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight)
        {
            AnsiConsole.Write(new Markup($"{_userText}[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}] {_mainFrame.Page.Name}[/]"));
            // Fills the rest of the row, so any longer page name drawn before is overwritten.
            GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Item1, false);
        }

        public override bool EnterPressed()
        {
            TaskDone = true;
            return true;
        }

        public override bool EscapePressed()
        {
            TaskDone = true;
            return true;
        }

        public override bool UpArrowPressed()
        {
            _mainFrame.PreviousPage();
            return true;
        }

        public override bool DownArrowPressed()
        {
            _mainFrame.NextPage();
            return true;
        }
    }
}
