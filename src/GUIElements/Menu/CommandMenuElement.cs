/*
 * Empty class with only a parameterless constructor; it holds no state.
 */
namespace EthernetLoggerCLI.GUIElements.Menu
{
    public class CommandMenuElement
    {
        public CommandMenuElement() { }
    }
}
