/*
 * Holds the default title, frame style, color theme and title colors used when resetting settings.
 */
using System.Windows.Media;

namespace EventLogger
{
    class MyGlobals
    {
        public static bool defaultShowTitle = true;
        public static int defaultWindowFrameStyle = 1;
        public static int DefaultColorTheme = 1;
        /// <summary>
        /// Four entries, indexed from zero.
        /// </summary>
        public static Color[] defaultTitleColor = new Color[] { Colors.Cyan, Colors.Black, Colors.DarkBlue, Colors.Black };

    }
}
