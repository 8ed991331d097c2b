/*
 * Base for menus that draw a caption, given as Spectre.Console markup, before their own content.
 */
namespace EthernetLoggerCLI.GUIElements.Menu
{
    public abstract class CommandMenu : MenuElement
    {
        protected string _userText = string.Empty;

        public CommandMenu(MainFrame mainFrame, MenuPosition menuPosition, string userTextMarkup) : base(mainFrame, menuPosition)
        {
            _userText = userTextMarkup;
        }
    }
}
