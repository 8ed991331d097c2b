/*
 * Builds the function-key ribbon of the main menu and routes keys to up to three layers: a page
 * menu, a program sub menu and the ribbon itself. Most keys go to the page menu first, then to the
 * sub menu, and only Enter and F keys fall through to the ribbon, which may open a new sub menu.
 * The sub menu's MenuPosition decides which slot it fills. A sub menu that reports TaskDone is
 * closed, its flag is cleared and Enter is passed to the ribbon once more. Refresh draws a title
 * rule, then the ribbon and any open sub menu.
 */
using Spectre.Console;
using GeneSys.Logging;

namespace EthernetLoggerCLI.GUIElements.Menu
{
    public class MainMenu : UserInputElement
    {
        /// <summary>
        /// _programMenu is assigned only in initProgramMenu, which the constructor calls; the two
        /// sub menu slots are null while nothing is open in them.
        /// </summary>
        private MenuRibbon _programMenu;
        private MenuElement _subProgramMenu;
        private MenuElement _pageMenu;
        
        /// <summary>
        /// Kept as a field so Refresh can rename it to match the recorder state.
        /// </summary>
        private CommandItem _startStopMenuItem;

        /// <summary>
        /// Exposes the open page menu, or null when none is open.
        /// </summary>
        public GUIControl PageMenu { get { return _pageMenu; } }


        /// <summary>
        /// Read on every Refresh, so a change shows at the next redraw.
        /// </summary>
        public string MenuTitle = "Menu";

        /// <summary>
        /// The start/stop item has to exist before initProgramMenu runs, because that method adds
        /// it as the first ribbon item; its action toggles recording through the engine commands.
        /// </summary>
        public MainMenu(MainFrame mainFrame) : base(mainFrame) 
        {
            _startStopMenuItem = new CommandItem("Start Record", () => { return _mainFrame.LoggerEngineCommands.ToggleRecordState(); }, ConsoleKey.F1);
            _startStopMenuItem.Selected = true;

            initProgramMenu();
        }

        public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight)
        {
            Console.SetCursorPosition(0, StartPositionHeight);

            // Drawing happens only for a region exactly two rows high; any other height leaves the
            // area untouched.
            if(StopPositionHeight - StartPositionHeight == 2)
            {
                refreshBanner();
                
                if(_mainFrame.LoggerEngine.DAQOperations.RecorderOperations.Recording)
                {
                    // Both labels are 12 characters long, with two spaces in "Stop  Record", so
                    // the label width does not change when recording toggles.
                    _startStopMenuItem.Name = "Stop  Record";
                }
                else
                {
                    _startStopMenuItem.Name = "Start Record";
                }
                
                _programMenu.Refresh(AvailableWidth, StartPositionHeight, StopPositionHeight);

                // An open sub menu draws after the ribbon and handles the rest of the row itself,
                // so the fill-up below runs only when none is open.
                if (_subProgramMenu != null)
                {
                    _subProgramMenu?.Refresh(AvailableWidth, StartPositionHeight, StopPositionHeight);
                    return;
                }
                GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Item1, false);
            }
        }

        /// <summary>
        /// Left and right always move within the ribbon, even while a sub menu is open, and are
        /// always reported as handled.
        /// </summary>
        public override bool LeftArrowPressed()
        {
            _programMenu.LeftArrowPressed();
            return true;
        }

        public override bool RightArrowPressed()
        {
            _programMenu.RightArrowPressed();
            return true;
        }

        /// <summary>
        /// Up and down reach the sub menu only if the page menu did not handle them; the ribbon
        /// never receives them.
        /// </summary>
        public override bool DownArrowPressed()
        {
            bool gotHandled = false;
            if (_pageMenu != null)
            {
                gotHandled = _pageMenu.DownArrowPressed();
            }

            if (gotHandled == false && _subProgramMenu != null)
            {
                gotHandled = _subProgramMenu.DownArrowPressed();
            }

            return gotHandled;
        }

        public override bool UpArrowPressed()
        {
            bool gotHandled = false;
            if (_pageMenu != null)
            {
                gotHandled = _pageMenu.UpArrowPressed();
            }

            if (gotHandled == false && _subProgramMenu != null)
            {
                gotHandled = _subProgramMenu.UpArrowPressed();
            }

            return gotHandled;
        }

        /// <summary>
        /// Enter is tried on the page menu, then on the sub menu, then on the ribbon. Example: in
        /// Remove ADMA with a device chosen, the sub menu removes it and sets TaskDone. The flag is
        /// reset, the ribbon gets Enter again and the slot is cleared. Because the key now counts
        /// as handled, the ribbon step below is skipped.
        /// </summary>
        public override bool EnterPressed()
        {
            bool enterPressed = false;
            if (_pageMenu != null)
            {
                enterPressed = _pageMenu.EnterPressed();
            }

            if (enterPressed == false && _subProgramMenu != null)
            {
                enterPressed = _subProgramMenu.EnterPressed();
                if (enterPressed && _subProgramMenu.TaskDone)
                {
                    // TaskDone is cleared first, because the sub menu instance built in
                    // initProgramMenu may be opened again and would otherwise report finished at
                    // once.
                    _subProgramMenu.TaskDone = false;
                    _programMenu.EnterPressed();
                    _subProgramMenu = null;
                }
            }

            // When the ribbon handles Enter and names a sub menu, the menu goes into the slot its
            // MenuPosition picks. Otherwise both slots are cleared, so an unhandled Enter, or one
            // where the ribbon reports no sub menu, closes any open page menu too.
            if (enterPressed == false)
            {
                enterPressed = _programMenu.EnterPressed();
                if (enterPressed && _programMenu.SubMenu != null)
                {
                    switch (_programMenu.SubMenu.MenuPosition)
                    {
                        case MenuPosition.ProgramMenu:
                            _subProgramMenu = _programMenu.SubMenu;
                            break;
                        case MenuPosition.PageMenu:
                            _pageMenu = _programMenu.SubMenu;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    _subProgramMenu = null;
                    _pageMenu = null;
                }
            }

            return enterPressed;
        }

        /// <summary>
        /// F keys follow the same order and closing rules as Enter. An F key that neither menu
        /// takes reaches the ribbon, which may run a command or open another sub menu.
        /// </summary>
        public override bool FButtonPressed(ConsoleKey fKey)
        {
            bool gotHandled = false;
            if (_pageMenu != null)
            {
                gotHandled = _pageMenu.FButtonPressed(fKey);
            }

            if (gotHandled == false && _subProgramMenu != null)
            {
                gotHandled = _subProgramMenu.FButtonPressed(fKey);
                if (gotHandled && _subProgramMenu.TaskDone)
                {
                    _subProgramMenu.TaskDone = false;
                    _programMenu.EnterPressed();
                    _subProgramMenu = null;
                }
            }

            if (gotHandled == false)
            {
                gotHandled = _programMenu.FButtonPressed(fKey);
                if (gotHandled && _programMenu.SubMenu != null)
                {
                    switch (_programMenu.SubMenu.MenuPosition)
                    {
                        case MenuPosition.ProgramMenu:
                            _subProgramMenu = _programMenu.SubMenu;
                            break;
                        case MenuPosition.PageMenu:
                            _pageMenu = _programMenu.SubMenu;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    _subProgramMenu = null;
                    _pageMenu = null;
                }
            }

            return gotHandled;
        }

        /// <summary>
        /// Backspace, Escape and typed characters go only to the page menu and the sub menu; the
        /// ribbon never receives them, so with neither open they are reported as unhandled.
        /// </summary>
        public override bool BackspacePressed()
        {
            bool backspaceGotHandled = false;
            if (_pageMenu != null)
            {
                backspaceGotHandled = _pageMenu.BackspacePressed();
            }

            if (backspaceGotHandled == false && _subProgramMenu != null)
            {
                backspaceGotHandled = _subProgramMenu.BackspacePressed();
            }

            return backspaceGotHandled;
        }

        public override bool EscapePressed()
        {
            bool gotHandled = false;
            if (_pageMenu != null)
            {
                gotHandled = _pageMenu.EscapePressed();
            }

            if (gotHandled == false && _subProgramMenu != null)
            {
                gotHandled = _subProgramMenu.EscapePressed();
                // An Escape that finishes the sub menu closes it the same way Enter does.
                if (gotHandled && _subProgramMenu.TaskDone)
                {
                    _subProgramMenu.TaskDone = false;
                    _programMenu.EnterPressed();
                    _subProgramMenu = null;
                }
            }

            return gotHandled;
        }

        public override bool CharPressed(char ch)
        {
            bool gotHandled = false;
            if (_pageMenu != null)
            {
                gotHandled = _pageMenu.CharPressed(ch);
            }

            if (gotHandled == false && _subProgramMenu != null)
            {
                gotHandled = _subProgramMenu.CharPressed(ch);
            }

            return gotHandled;
        }

        /// <summary>
        /// Items are added in key order from F1 to F8. Add ADMA, Remove ADMA and Change View open
        /// sub menus that go into the ProgramMenu slot; the other items run an engine or frame
        /// command directly.
        /// </summary>
        private void initProgramMenu()
        {
            _programMenu = new MenuRibbon(_mainFrame);
            _programMenu.AddMenuItem(_startStopMenuItem);
            
            _programMenu.AddMenuItem(new SubMenuItem(
                "Add ADMA", 
                new IPMenuPrompt(
                    _mainFrame, 
                    MenuPosition.ProgramMenu, 
                    $"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]ADMA IP:[/]"), 
                ConsoleKey.F2));
            
            _programMenu.AddMenuItem(new SubMenuItem(
                "Remove ADMA", 
                new RemoveADMAMenu(
                    _mainFrame, 
                    MenuPosition.ProgramMenu, 
                    $"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]Remove ADMA IP:[/]"), 
                ConsoleKey.F3));
            
            _programMenu.AddMenuItem(new CommandItem("Load ADMA Cfg",() => { return _mainFrame.LoggerEngineCommands.LoadAllADMASettings(); }, ConsoleKey.F4));
            
            _programMenu.AddMenuItem(new SubMenuItem("Change View", new ChangeView(_mainFrame, MenuPosition.ProgramMenu,$"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]Current Page:[/]"), ConsoleKey.F5));

            // The data folder and configuration folder commands are added only on Windows, so on
            // other systems F6 and F7 have no ribbon item.
            if (_mainFrame.LoggerEngine.Enviroment.OperatingSystem == GeneSys.OSType.Windows)
            {
                _programMenu.AddMenuItem(new CommandItem("Data Folder", () => { return _mainFrame.LoggerEngineCommands.OpenDataFolder(); }, ConsoleKey.F6));
                _programMenu.AddMenuItem(new CommandItem("Program Cfg", () => { return _mainFrame.LoggerEngineCommands.OpenApplicationConfigurationFolder(); }, ConsoleKey.F7));
            }
            
            _programMenu.AddMenuItem(new CommandItem("Quit", () => { return _mainFrame.ExitProgram(); }, ConsoleKey.F8));
        }

        /// <summary>
        /// Draws the full-width title rule with MenuTitle centred, so the ribbon starts on the
        /// following row.
        /// </summary>
        private void refreshBanner()
        {
            Rule rule = new Rule($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{MenuTitle}[/]");
            rule.Justification = Justify.Center;
            rule.Border = BoxBorder.Rounded;
            rule.Style = Style.Parse(GeneSysColors.HexMidBlue + " on " + GeneSysColors.HexBlack);

            AnsiConsole.Write(rule);
        }
    }
}
