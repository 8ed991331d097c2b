/*
 * Collects log messages and draws them as a scrollable page under a Program Log rule. Add may run
 * on other threads and only appends under the shared lock. Refresh takes a copy, picks messages
 * from the newest backwards until the rows run out, and draws them with the oldest at the top. Up
 * and Down change _offsetMessage, the number of newest messages skipped, so the view scrolls back
 * through history.
 */
using GeneSys.Logging;
using EthernetLoggerCLI.GUIElements;
using Spectre.Console;
using EthernetLoggerCLI.GUIElements.Menu;
using GeneSys.Base;

namespace EthernetLoggerCLI.Pages
{
    public class ProgramLogPage : UserInputElement, ILogger<LogMessage>
    {
        public ProgramLogPage(MainFrame mainFrame) : base(mainFrame) { }

        /// <summary>
        /// The lock is static, so every instance shares it. Add takes the lock, and drawing reads
        /// a copy of the list taken under it.
        /// </summary>
        private static object _lockOBJ = new object();

        /// <summary>
        /// Set once the log first overflows the page and never reset; scrolling up is allowed only
        /// after that.
        /// </summary>
        private bool _pageFull = false;
        private readonly List<LogMessage> _messages = new List<LogMessage>();

        private string _secretUserInput = string.Empty;

        /// <summary>
        /// Number of newest messages skipped when drawing; 0 shows the latest.
        /// </summary>
        private int _offsetMessage = 0;
        /// <summary>
        /// Rows that fitted when the page first overflowed; this is recorded only once.
        /// </summary>
        private int _pageOneCountMessages = 0;

        public void Add(LogMessage data)
        {
            lock (_lockOBJ)
            {
                _messages.Add(data);
            }
        }

        /// <summary>
        /// Down scrolls toward newer messages and stops at 0.
        /// </summary>
        public override bool DownArrowPressed()
        {
            _offsetMessage--;
            _offsetMessage = _offsetMessage < 0 ? 0 : _offsetMessage;
            return true;
        }

        public override bool UpArrowPressed()
        {
            // Up is allowed while more messages than that first-page count remain past the offset.
            // Example: 30 messages, 12 first-page rows and offset 18 give 30 - 18 = 12, which is
            // not more than 12, so the offset stays.
            if (_pageFull && _messages.Count - _offsetMessage > _pageOneCountMessages)
            {
                _offsetMessage++;
            }
            return true;
        }

        /// <summary>
        /// Enter is reported as not handled.
        /// </summary>
        public override bool EnterPressed()
        {
            return false;
        }

        public void AddChar(char key)
        {
            _secretUserInput = _secretUserInput + key;
        }

        public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight)
        {
            Console.SetCursorPosition(0, StartPositionHeight);
            drawHeader(AvailableWidth);
            drawLogContent(AvailableWidth, StopPositionHeight - StartPositionHeight);

            // Blank rows fill from the cursor row down to StopPositionHeight inclusive, clearing
            // whatever a longer earlier frame left; a negative count becomes 0.
            int anzLinesToFillUp = StopPositionHeight - Console.CursorTop + 1;
            anzLinesToFillUp = anzLinesToFillUp < 0 ? 0 : anzLinesToFillUp;

            GUIHelper.BlockFillUp(anzLinesToFillUp, AvailableWidth);
        }

        private void drawHeader(int availableWidth)
        {
            Rule rule = new Rule($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]Program Log[/]");
            rule.Style = Style.Parse(GeneSysColors.HexMidBlue + " on " + GeneSysColors.HexBlack);
            rule.Centered();

            AnsiConsole.Write(rule);
        }

        private void drawLogContent(int availableWidth, int availableHeight)
        {
            int anzLinesDrawingArea = 1;
            // One row of the area goes to the header, so StartPositionHeight 5 and
            // StopPositionHeight 20 allow up to 14 log rows.
            int maxAnzLinesInPage = availableHeight - anzLinesDrawingArea;
            int totalAnzLines = 0;
            List<Markup> messagesToDraw = new List<Markup>();

            int indexLastPageMessages = 0;
            if (_pageFull) indexLastPageMessages = _offsetMessage;

            // Logger threads add messages while this draws, so this frame reads a copy.
            List<LogMessage> messages;
            lock (_lockOBJ)
            {
                messages = [.. _messages];
            }

            // Walks from the newest message not skipped by the offset toward the oldest.
            int i = messages.Count - 1 - indexLastPageMessages;
            while (i >= 0)
            {
                LogMessage message = messages[i];

                bool firstIteration = false;
                int index = 0;
                // A message containing \r\n is drawn as several rows; the first row carries the
                // timestamp and the rest are indented under it.
                foreach (string text in message.Text.Split("\r\n"))
                {
                    string inputString = text;

                    Markup logMessage = null;
                    // The brackets are doubled so that Spectre.Console shows them: "[[12:00:00]]"
                    // has length 12 but shows as "[12:00:00]", which is why width checks subtract
                    // 2.
                    string timeSender = $"[[{message.Timestamp}]]";

                    string totalMessage = timeSender + message.Sender + " " + inputString;

                    // Long rows are cut and "..." is appended so that each row keeps to a single
                    // console line. When the timestamp and sender alone are too wide, only "..."
                    // is left.
                    if (totalMessage.Length - 2 > availableWidth)
                    {
                        // Example: width 40 and a totalMessage of length 52 give a shown length of
                        // 50, so diffBack is -14; the text loses 14 characters and gains three
                        // dots, which brings the shown width to 39.
                        int diffBack = availableWidth - (totalMessage.Length - 2) - 4; //4 -> ...
                        inputString = inputString.Substring(0, Math.Max(0, inputString.Length + diffBack));
                        inputString = inputString + "...";
                    }
                    // Brackets are doubled after the cut, so that no cut splits a pair, and
                    // Spectre.Console shows the log text as plain text and does not read it as
                    // markup.
                    inputString = inputString.Replace("[", "[[");
                    inputString = inputString.Replace("]", "]]");

                    if (firstIteration == false)
                    {
                        logMessage = new Markup($"[{getMessageColorMarkUp(message.Type)} on {GeneSysColors.HexBlack}]{timeSender} {inputString}[/]");
                        firstIteration = true;
                    }
                    else
                    {
                        // The indent is timeSender.Length - 1, the shown width of the timestamp
                        // plus the space after it: 12 - 1 = 11 for "[12:00:00] ".
                        logMessage = new Markup($"[{getMessageColorMarkUp(message.Type)} on {GeneSysColors.HexBlack}]" + new String(' ', timeSender.Length - 1) + inputString + "[/]");
                    }

                    totalAnzLines += logMessage.Lines;

                    if (totalAnzLines <= maxAnzLinesInPage)
                    {
                        // index restarts at 0 for each message, so an older message's rows go in
                        // front of newer ones while its own rows keep their order, and the page
                        // ends up oldest at the top.
                        messagesToDraw.Insert(index, logMessage);
                        index++;
                    }
                    else
                    {
                        if (_pageFull == false)
                        {
                            _pageOneCountMessages = messagesToDraw.Count;
                        }
                        _pageFull = true;

                        // Setting i to -1 ends the outer loop after this message; its remaining
                        // rows only add to the count and are not drawn.
                        i = -1;
                    }
                }
                i--;
            }

            foreach (Markup markup in messagesToDraw)
            {
                AnsiConsole.Write(markup);
                // Each row is padded to the full width and ends with a line break.
                GUIHelper.LineFillUp(availableWidth - Console.CursorLeft, true);
            }
        }

        /// <summary>
        /// DEBUG and any type not listed here use light blue.
        /// </summary>
        private string getMessageColorMarkUp(MessageType type)
        {
            switch (type)
            {
                case MessageType.ERROR:
                    return GeneSysColors.HexRed;
                case MessageType.WARNING:
                    return GeneSysColors.HexOrange;
                case MessageType.VERBOSE:
                    return GeneSysColors.HexGray;
                case MessageType.HIGHLIGHT:
                    return GeneSysColors.HexDarkCyan;
                case MessageType.DEBUG:
                default:
                    return GeneSysColors.HexLightBlue;
            }
        }
    }
}
