/*
 * Shared drawing helpers for the console screen. They pad the rest of a row or whole rows with
 * spaces, and pad text to a width with left, right or centre alignment. A flag flips on each
 * Toggle1000ms call, and controls read it to alternate colours from one redraw to the next.
 */
using Spectre.Console;

namespace EthernetLoggerCLI.GUIElements
{
    public static class GUIHelper
    {
        public static bool Impulse1000ms { get; private set; } = true;
        internal static void Toggle1000ms()
        {
            Impulse1000ms = !Impulse1000ms;
        }

        public static void LineFillUp(int anzSpaces, bool cr = false)
        {
            // A count of zero or less writes nothing, so with cr true no line break is written
            // either.
            if (anzSpaces <= 0) return;

            if (cr)
            {
                AnsiConsole.WriteLine(new string(' ', anzSpaces));
            }
            else
            {
                AnsiConsole.Write(new string(' ', anzSpaces));
            }
        }

        public static void BlockFillUp(int lines, int availableWidth)
        {
            for (int i = 0; i < lines; i++)
            {
                AnsiConsole.WriteLine(new string(' ', availableWidth));
            }
        }

        /// <summary>
        /// Pads text with spaces to spaceCount columns; text that is already that long or longer
        /// comes back unchanged and is not cut.
        /// </summary>
        public static string GenerateTextWithSpaces(string text, int spaceCount, Justify justify)
        {
            int diff = spaceCount - text.Length;
            if (diff <= 0) return text;

            switch (justify)
            {
                case Justify.Left:
                    return text + new string(' ', diff);
                case Justify.Right:
                    return new string(' ', diff) + text;
                case Justify.Center:
                    int anzLeft;
                    int anzRight;
                    // For an odd difference the extra space goes to the right. Example: text "ab"
                    // with spaceCount 7 gives diff 5, so two spaces go on the left and three on
                    // the right.
                    if (diff%2 == 0)
                    {
                        anzLeft = diff/2;
                        anzRight = diff/2;
                    }
                    else
                    {
                        anzLeft = (diff-1)/2;
                        anzRight = (diff-1)/2;
                        ++anzRight;
                    }
                    return new string(' ', anzLeft) + text + new string(' ', anzRight);
                // Justify values without a case return the text unpadded.
                default:
                    return text;
            }
        }
    }
}
