/*
 * Holds one menu entry: its fixed name, a selection flag, an optional shortcut key, and
 * next/previous links that can chain entries into a list.
 */
using System;

namespace EthernetLoggerCLI.Menu
{
    public class MenuItem
    {
        public string Name { get; } = string.Empty;
        public bool Selected { get; set; }
        public ConsoleKey ShortCut { get; set; } = ConsoleKey.A;
        public bool UseShortCut { get; set; }
        public MenuItem? NextItem { get; set; } = null;
        public MenuItem? PrevItem { get; set; } = null;

        public MenuItem(string name)
        {
            Name = name;
        }
    }
}
