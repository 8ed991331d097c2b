/*
 * Base for drawable parts of the console screen: each keeps the MainFrame it was built with and
 * redraws itself within given bounds.
 */
namespace EthernetLoggerCLI.GUIElements
{
    public abstract class GUIControl
    {
        protected MainFrame _mainFrame;

        public string Name { get; set; } = string.Empty;

        public GUIControl(MainFrame mainFrame)
        {
            _mainFrame = mainFrame;
        }

        public abstract void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight);
    }
}
