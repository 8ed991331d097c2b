/*
 * Estimates a table's rendered width: each column adds one separator, its left padding, its fixed
 * width if set, and its right padding, and one more is added for the right border.
 */
using Spectre.Console;

namespace EthernetLoggerCLI
{
    public static class GeneSysTableExtensions
    {
        public static int GetTableWidth(this Table t)
        {
            int width = 0;
            foreach (var c in t.Columns)
            {
                width += 1;              // Spaltenseparator links
                width += c.Padding.Value.Left;
                // Example: two columns with padding 1/1 and widths 10 and 5 give 13 + 8 + 1 = 22.
                if (c.Width.HasValue) width += c.Width.Value;
                width += c.Padding.Value.Right;
            }
            width += 1; // rechter Table-Rand
            return width;
        }
    }
}
