/*
 * Owns the console user interface: it shows a splash screen, creates the logger engine, menu,
 * banner and pages, and redraws the screen from a background loop. The loop sleeps on a reset
 * event that is set by a 100 ms timer and by every key read in StateMachine, so a redraw follows
 * each tick or keystroke. Each redraw splits the window into banner, page and menu bands. The
 * class also acts as a log sink, raising ProgramHealthLevel on warnings and errors until the
 * program log page is shown, and it reports exit to the host through ProgramClosed.
 */
using EthernetLoggerCLI.GUIElements;
using EthernetLoggerCLI.GUIElements.Menu;
using EthernetLoggerCLI.Pages;
using GeneSys.Logging;
using LoggerEngine;
using Spectre.Console;
using Spectre.Console.Rendering;
using System.Reflection;
using System.Timers;

namespace EthernetLoggerCLI
{
    public class MainFrame : IDisposable, ILogger<LogMessage>
    {
        /// <summary>
        /// Below this window height only a warning line is drawn instead of the layout.
        /// </summary>
        private readonly int MIN_CONSOLE_HEIGHT = 16;
        private readonly System.Timers.Timer _refreshTimer = new();
        private readonly double REFRESH_TIMER_INTERVAL = 100;
        private readonly CancellationTokenSource _monitoringRefreshConsoleRequiredCancellationTokenSource = new();
        /// <summary>
        /// Starts unset. The refresh loop waits on it and resets it after each redraw, so several
        /// Set calls made before a redraw starts lead to a single redraw.
        /// </summary>
        private readonly ManualResetEvent _fireRefreshConsole = new(false);
        /// <summary>
        /// Records that the too-small screen has already been cleared, so the clear happens once
        /// each time that state is entered rather than on every tick.
        /// </summary>
        private bool _cleared = false;
        private DateTime _toggleTime = DateTime.Now;
        private int _heightProgramBanner = 3;
        private int _heightPage = 1;
        /// <summary>
        /// Overwritten with 3 by calcGUIDimensions on every redraw before it is used.
        /// </summary>
        private int _heightMenu = 4;
        private StateMachine? _mainStateMachine = null;
        private bool disposedValue;
        private Task? _monitoringRefreshConsoleTask = null;
        private GUIControl? _programBanner = null;
        private DeviceOverviewPage? _deviceOverviewPage = null;

        public int ConsoleWidth { get; private set; } = 1;
        public int ConsoleHeight { get; private set; } = 1;
        public GUIControl Page { get; private set; } = null!;
        public MainMenu MainMenu { get; private set; } = null!;
        public MainOperations LoggerEngine { get; private set; }
        public LoggerEngineCommands LoggerEngineCommands { get; private set; }
        public HealthLevel ProgramHealthLevel { get; private set; } = HealthLevel.OK;
        /// <summary>
        /// Order used by NextPage and PreviousPage to cycle pages; Page is only ever set to one of
        /// these entries.
        /// </summary>
        private readonly LinkedList<GUIControl> _pages = new();
        public event EventHandler<EventArgs> ProgramClosed = delegate { };
        public MainFrame()
        {
            Console.CursorVisible = false;
            Console.BackgroundColor = ConsoleColor.Black;
            Console.Clear();
            AnsiConsole.Cursor.Hide();
            AnsiConsole.Cursor.SetPosition(0, 0);
            AnsiConsole.Background = GeneSysColors.ColorBlack;

            // For the splash, if rendering the figlet banner yields exactly one segment, that
            // segment's text is written; otherwise the plain word is written centred.
            var font = new FigletText("GeneSys").Centered();
            var segments = font.GetSegments(AnsiConsole.Console).ToList();
            if (segments.Count == 1)
            {
                AnsiConsole.Write(new Markup(segments[0].Text, new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack)));
            }
            else
            {
                AnsiConsole.Write(new Markup("GeneSys", new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack)).Centered());
            }
            AnsiConsole.Write(new Markup(GUIHelper.GenerateTextWithSpaces("Initialize Logger Engine...", Console.WindowWidth, Justify.Center), new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack)));
            // Must run before the version line below, which reads the LoggerEngine created inside
            // it.
            initEnviromnent();

            Console.CursorLeft = 0;
            AnsiConsole.Write(new Markup(GUIHelper.GenerateTextWithSpaces("ADMA Data Logger CLI V" + LoggerEngine.Enviroment.ApplicationVersion.ToString(3), Console.WindowWidth, Justify.Center), new Style(GeneSysColors.ColorLightBlue, GeneSysColors.ColorBlack)));
            Thread.Sleep(1500);
            Console.Clear();
            // The first draw happens on this thread. Setting the event then wakes the background
            // loop, and starting the timer last keeps it ticking.
            refreshConsole();
            _fireRefreshConsole.Set();
            _refreshTimer.Start();
        }
        //============================
        // public functions
        //============================
        public void NextPage()
        {
            // Moves forward with wrap-around, so the last page is followed by the first.
            var elem = _pages.Find(Page);
            if (elem == _pages.Last)
            {
                Page = _pages.First();
            }
            else
            {
                Page = elem!.Next!.Value;
            }
            // Showing the program log counts as acknowledging its messages, so the health level
            // goes back to OK.
            if (Page.GetType() == typeof(ProgramLogPage))
            {
                ProgramHealthLevel = HealthLevel.OK;
            }
        }
        public void PreviousPage()
        {
            // Mirror of NextPage, in which the first page wraps to the last.
            var elem = _pages.Find(Page);
            if (elem == _pages.First)
            {
                Page = _pages.Last();
            }
            else
            {
                Page = elem!.Previous!.Value;
            }
            if (Page.GetType() == typeof(ProgramLogPage))
            {
                ProgramHealthLevel = HealthLevel.OK;
            }
        }
        public bool ExitProgram()
        {
            // Only raises ProgramClosed; shutdown and disposal are left to the subscriber.
            OnProgramClosed();
            return true;
        }
        //============================
        // helper functions
        //============================
        private void initEnviromnent()
        {
            // The frame is registered as a log sink before the engine is built, so messages logged
            // while the engine starts already raise ProgramHealthLevel.
            MessageLogger.Instance.Register(this);
            LoggerEngine = new MainOperations(GeneSys.ApplicationType.CLI, Assembly.GetExecutingAssembly().GetName().Version!);
            LoggerEngineCommands = new LoggerEngineCommands(this);
            _programBanner = new ProgramBanner(this);
            MainMenu = new MainMenu(this);
            _deviceOverviewPage = new DeviceOverviewPage(LoggerEngine, this) { Name = "Overview Page"};
            var programLog = new ProgramLogPage(this) { Name = "Program Log Page" };
            // The log page is registered as a sink of its own, so it receives the same messages as
            // the frame.
            MessageLogger.Instance.Register(programLog);
            _pages.AddLast(_deviceOverviewPage);
            _pages.AddLast(programLog);
            Page = _deviceOverviewPage;
            _mainStateMachine = new StateMachine(this);
            _mainStateMachine.KeyPressed += _mainStateMachine_KeyPressed;
            // The refresh loop starts here but stays idle until _fireRefreshConsole is first set.
            _monitoringRefreshConsoleTask = Task.Run(() => { monitoringRefreshConsoleRequired(_monitoringRefreshConsoleRequiredCancellationTokenSource.Token); });
            // The timer is configured while stopped; the constructor starts it only after the
            // first draw.
            _refreshTimer.Stop();
            _refreshTimer.Elapsed += _refreshTimer_Elapsed;
            _refreshTimer.Interval = REFRESH_TIMER_INTERVAL;
        }
        //============================
        // helper functions GUI
        //============================
        private void monitoringRefreshConsoleRequired(CancellationToken token)
        {
            bool exceptionOccured = false;
            while (!token.IsCancellationRequested)
            {
                // Blocks until cancellation or a refresh request. Cancellation also wakes it, so
                // Dispose can join the task.
                WaitHandle.WaitAny([token.WaitHandle, _fireRefreshConsole]);
                try
                {
                    refreshConsole();
                }
                catch (Exception e)
                {
                    // Only the first failure is logged, followed by a one-second pause; later
                    // exceptions are not logged.
                    if (!exceptionOccured)
                    {
                        MessageLogger.Log("", "Refresh console exceoption.\r\nMessage: " + e.Message + "\r\nStack Trace: " + e.StackTrace, MessageType.ERROR);
                        Thread.Sleep(1000);
                        exceptionOccured = true;
                    }
                }
                // Cleared after the redraw, so the next wait blocks until a new tick or key.
                _fireRefreshConsole.Reset();
            }
        }
        private void _refreshTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            guiHelperItems();
            _fireRefreshConsole.Set();
        }
        private void _mainStateMachine_KeyPressed(object? sender, EventArgs e)
        {
            _fireRefreshConsole.Set();
        }
        private void guiHelperItems()
        {
            // Wall time since the last toggle. With 100 ms ticks, the toggle fires about every
            // tenth tick.
            var diffInMilliseconds = new TimeSpan(DateTime.Now.Ticks - _toggleTime.Ticks).TotalMilliseconds;
            if (diffInMilliseconds >= 1000)
            {
                GUIHelper.Toggle1000ms();
                _toggleTime = DateTime.Now;
            }
        }
        private void refreshConsole()
        {
            // Each redraw starts at the top-left and overwrites the previous frame instead of
            // clearing it.
            Console.SetCursorPosition(0, 0);
            Console.CursorVisible = false;
            calcGUIDimensions();
            // Example: a 12-row window is below 16, so the screen is cleared once and only the
            // centred warning is written until the window grows.
            if (ConsoleHeight < MIN_CONSOLE_HEIGHT)
            {
                if (!_cleared)
                {
                    AnsiConsole.Clear();
                    _cleared = true;
                }
                AnsiConsole.Write(new Markup($"[{GeneSysColors.HexRed}]Please increase console height[/]").Centered());
                return;
            }
            else
            {
                _cleared = false;
            }
            _programBanner?.Refresh(ConsoleWidth, 0, _heightProgramBanner - 1);
            // An open page menu takes over the page band in place of the current page.
            if (MainMenu.PageMenu != null)
            {
                MainMenu.PageMenu.Refresh(ConsoleWidth, _heightProgramBanner, _heightProgramBanner + _heightPage - 1);
            }
            else
            {
                Page?.Refresh(ConsoleWidth, _heightProgramBanner, _heightProgramBanner + _heightPage - 1);
            }
            MainMenu?.Refresh(ConsoleWidth, _heightProgramBanner + _heightPage, _heightProgramBanner + _heightPage + _heightMenu - 1);
        }
        private void calcGUIDimensions()
        {
            ConsoleWidth = Console.WindowWidth;
            ConsoleHeight = Console.WindowHeight;
            _heightProgramBanner = 3;
            _heightMenu = 3;
            // Example: a 30-row window gives banner rows 0–2, page rows 3–26 (24 rows) and menu
            // rows 27–29. A page height of zero or less is raised to 1.
            _heightPage = ConsoleHeight - _heightProgramBanner - _heightMenu;
            _heightPage = _heightPage <= 0 ? 1 : _heightPage;
        }
        public void Add(LogMessage message)
        {
            // Health only rises: OK goes to WARNING or ERROR, and WARNING goes to ERROR. ERROR
            // stays until a page switch to the program log resets it.
            switch (ProgramHealthLevel)
            {
                case HealthLevel.OK:
                    if (message.Type == MessageType.WARNING)
                    {
                        ProgramHealthLevel = HealthLevel.WARNING;
                    }
                    else if (message.Type == MessageType.ERROR)
                    {
                        ProgramHealthLevel = HealthLevel.ERROR;
                    }
                    break;
                case HealthLevel.WARNING:
                    if (message.Type == MessageType.ERROR)
                    {
                        ProgramHealthLevel = HealthLevel.ERROR;
                    }
                    break;
            }
        }
        protected void OnProgramClosed()
        {
            ProgramClosed(this, EventArgs.Empty);
        }
        //============================
        // IDispose
        //============================
        protected virtual void Dispose(bool disposing)
        {
            // Runs once. The timer is stopped first so no new refresh is requested, then the
            // refresh loop is cancelled and joined before its event is disposed, and finally input
            // handling, the overview page and the engine are torn down.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _refreshTimer.Stop();
                    _refreshTimer.Dispose();
                    _monitoringRefreshConsoleRequiredCancellationTokenSource.Cancel();
                    _monitoringRefreshConsoleTask!.Wait();
                    _monitoringRefreshConsoleRequiredCancellationTokenSource.Dispose();
                    _monitoringRefreshConsoleTask!.Dispose();
                    _fireRefreshConsole.Dispose();
                    _mainStateMachine?.Dispose();
                    _deviceOverviewPage?.Dispose();
                    LoggerEngine?.Dispose();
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
