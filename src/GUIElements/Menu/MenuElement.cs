/*
 * Base for menus that MainMenu opens: MenuPosition picks their slot, and TaskDone tells MainMenu
 * to close them.
 */
namespace EthernetLoggerCLI.GUIElements.Menu
{
    public abstract class MenuElement : UserInputElement
    {
        public MenuPosition MenuPosition { get; private set; }
        public bool TaskDone { get; set; }

        protected MenuElement(MainFrame mainFrame, MenuPosition menuPosition) : base (mainFrame)
        {
            MenuPosition = menuPosition;
        }
    }
}
