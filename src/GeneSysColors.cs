/*
 * Holds the shared palette twice: as hex strings for Spectre.Console markup tags and as Color
 * values for Style objects. The first eight entries of each set describe the same colours, so
 * changing one form needs the matching change in the other.
 */
using Spectre.Console;

namespace EthernetLoggerCLI
{
    public static class GeneSysColors
    {
        public static string HexBlack = "#000000";
        public static string HexOrange = "#ff8700";
        public static string HexRed = "#ff0000";
        public static string HexLime = "#00ff00";
        public static string HexYellow = "#ffff00";
        public static string HexDeepBlue = "#0f3451";
        public static string HexMidBlue = "#4898cb";
        public static string HexLightBlue = "#b0d4ff";
        public static string HexDarkCyan = "#008b8b";
        /// <summary>
        /// Gray exists only as a hex string and has no matching Color field.
        /// </summary>
        public static string HexGray = "#C0C0C0";

        public static Color ColorBlack = new Color(0, 0, 0);
        public static Color ColorOrange = new Color(255, 135, 0);
        public static Color ColorRed = new Color(255, 0, 0);
        public static Color ColorLime = new Color(0, 255, 0);
        public static Color ColorYellow = new Color(255, 255, 0);
        public static Color ColorDeepBlue = new Color(15, 52, 81);
        public static Color ColorMidBlue = new Color(72, 152, 203);
        public static Color ColorLightBlue = new Color(176, 212, 255);
    }
}
