/*
 * Entry point that allows one running instance through a named system mutex, builds the MainFrame
 * and then blocks the main thread until a close is signalled. A close comes from the frame's
 * ProgramClosed event, from process exit, or from a failed start. CloseProgram turns each of these
 * into a single set of _closeProgram, after which CleanUp disposes the frame and clears the
 * console.
 */
using GeneSys.Logging;
using Spectre.Console;

namespace EthernetLoggerCLI
{
    internal static class Program
    {
        private static bool _programClosing = false;
        private static MainFrame? _mainFrame = null;
        private static readonly ManualResetEvent _closeProgram = new(false);
        private static readonly Object _lockClosing = new();

        static void Main(string[] args)
        {
            // createdNew is true only for the instance that created the mutex; a second instance
            // just waits for Enter and returns.
            var mutex = new Mutex(true, "Global\\ETL_CLI_Running", out bool createdNew);
            if (createdNew)
            {
                try
                {
                    _mainFrame = new MainFrame();
                    _mainFrame.ProgramClosed += Frame_ProgramClosed;
                    AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                }
                catch (Exception e)
                {
                    MessageLogger.Log("", "Main Loop Exception\r\nMessage: " + e.Message + "\r\nStack Trace: " + e.StackTrace, MessageType.ERROR);
                    Thread.Sleep(1000);
                    // After a start failure the wait below returns at once, and cleanup still
                    // runs.
                    CloseProgram();
                }
            }
            else
            {
                Console.WriteLine("Program Ethernet Logger CLI is running. Press Enter to exit...");
                Console.ReadLine();
                CleanUp();
                return;
            }
            _closeProgram.WaitOne();
            CleanUp();
            mutex.ReleaseMutex();
        }

        private static void CloseProgram()
        {
            lock (_lockClosing)
            {
                // The lock and flag make repeated or concurrent requests, such as ProgramClosed
                // followed by process exit, signal only once and detach both handlers.
                if (!_programClosing)
                {
                    _programClosing = true;
                    AppDomain.CurrentDomain.ProcessExit -= CurrentDomain_ProcessExit;
                    if (_mainFrame != null)
                    {
                        _mainFrame.ProgramClosed -= Frame_ProgramClosed;
                    }
                    _closeProgram.Set();
                }
            }
        }
        private static void Frame_ProgramClosed(object? sender, EventArgs e)
        {
            CloseProgram();
        }
        private static void CurrentDomain_ProcessExit(object? sender, EventArgs e)
        {
            CloseProgram();
        }
        private static void CleanUp()
        {
            // Short pause before the frame and its background tasks are disposed.
            Thread.Sleep(100);
            _mainFrame?.Dispose();
            _mainFrame = null;
            _closeProgram.Dispose();
            AnsiConsole.Clear();
        }
    }
}
