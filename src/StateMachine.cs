/*
 * Polls the console for key presses on a background task and routes each key through the UI. A key
 * goes first to MainFrame's MainMenu, and only when the menu reports it did not handle the key, to
 * the current page if that page derives from UserInputElement. After every key, handled or not,
 * KeyPressed is raised, and MainFrame uses it to request an immediate redraw. The polling loop
 * runs from construction until Dispose cancels it and waits for it to end.
 */
namespace EthernetLoggerCLI
{
    public class StateMachine : IDisposable
    {
        private readonly Task _monitoringUserInputTask;
        private readonly CancellationTokenSource _monitoringUserInputCanellationTokenSource = new();
        private readonly MainFrame _mainFrame;
        private bool disposedValue;
        public event EventHandler<EventArgs> KeyPressed = delegate { };
        public StateMachine(MainFrame mainFrame)
        {
            _mainFrame = mainFrame;
            // Polling starts as soon as the object exists. MainFrame creates it after MainMenu and
            // Page are set, and the loop dereferences both for every key.
            _monitoringUserInputTask = Task.Run(() => { monitoringUserInput(_monitoringUserInputCanellationTokenSource.Token); });
        }
        private void monitoringUserInput(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // Checking KeyAvailable keeps the loop from blocking inside ReadKey, so
                // cancellation is seen within one 5 ms sleep.
                if (Console.KeyAvailable)
                {
                    // The key is read with interception, so it is not echoed into the screen the
                    // redraw maintains.
                    var key = Console.ReadKey(true);
                    switch (key.Key)
                    {
                        case ConsoleKey.Enter:
                            // Each menu method returns true when the menu consumed the key; false
                            // passes the same key on to the page.
                            if (!_mainFrame.MainMenu.EnterPressed())
                            {
                                // The page check is repeated for every key because Page changes
                                // when the user switches pages.
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).EnterPressed();
                                }
                            }
                            break;
                        case ConsoleKey.LeftArrow:
                            if (!_mainFrame.MainMenu.LeftArrowPressed())
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).LeftArrowPressed();
                                }
                            }
                            break;
                        case ConsoleKey.RightArrow:
                            if (!_mainFrame.MainMenu.RightArrowPressed())
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).RightArrowPressed();
                                }
                            }
                            break;
                        case ConsoleKey.UpArrow:
                            if (!_mainFrame.MainMenu.UpArrowPressed())
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).UpArrowPressed();
                                }
                            }
                            break;
                        case ConsoleKey.DownArrow:
                            if (!_mainFrame.MainMenu.DownArrowPressed())
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).DownArrowPressed();
                                }
                            }
                            break;
                        case ConsoleKey.Backspace:
                            if (!_mainFrame.MainMenu.BackspacePressed())
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).BackspacePressed();
                                }
                            }
                            break;
                        case ConsoleKey.Escape:
                            if (!_mainFrame.MainMenu.EscapePressed())
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).EscapePressed();
                                }
                            }
                            break;
                        // All twelve function keys share one path and pass the ConsoleKey, so the
                        // receiver can tell them apart.
                        case ConsoleKey.F1:
                        case ConsoleKey.F2:
                        case ConsoleKey.F3:
                        case ConsoleKey.F4:
                        case ConsoleKey.F5:
                        case ConsoleKey.F6:
                        case ConsoleKey.F7:
                        case ConsoleKey.F8:
                        case ConsoleKey.F9:
                        case ConsoleKey.F10:
                        case ConsoleKey.F11:
                        case ConsoleKey.F12:
                            if (!_mainFrame.MainMenu.FButtonPressed(key.Key))
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).FButtonPressed(key.Key);
                                }
                            }
                            break;
                        // Every other key, including letters, digits and space, is forwarded as
                        // its character.
                        default:
                            if (!_mainFrame.MainMenu.CharPressed(key.KeyChar))
                            {
                                if (IsUserInputElement(_mainFrame.Page.GetType()))
                                {
                                    ((GUIElements.Menu.UserInputElement)(_mainFrame.Page)).CharPressed(key.KeyChar);
                                }
                            }
                            break;
                    }
                    // Raised for every key read, whether it was handled or not.
                    OnKeyPressed();
                }
                // Sleeping between polls limits the CPU use of the idle loop and keeps input
                // latency to a few milliseconds.
                Thread.Sleep(5);
            }
        }
        /// <summary>
        /// Walks the BaseType chain, so the result is true for UserInputElement itself or any class
        /// derived from it. The null base of System.Object ends the walk with false.
        /// </summary>
        private bool IsUserInputElement(Type type)
        {
            if (type == typeof(GUIElements.Menu.UserInputElement))
            {
                return true;
            }
            if (type.BaseType != null)
            {
                return IsUserInputElement(type.BaseType);
            }
            else
            {
                return false;
            }

        }
        protected void OnKeyPressed()
        {
            // Handlers run on the polling task, not on the thread that created the object.
            KeyPressed(this, EventArgs.Empty);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cancels, then waits for the loop to finish its current key handling and
                    // sleep before disposing the token source the loop reads.
                    _monitoringUserInputCanellationTokenSource.Cancel();
                    _monitoringUserInputTask.Wait();
                    _monitoringUserInputCanellationTokenSource.Dispose();
                    _monitoringUserInputTask.Dispose();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
