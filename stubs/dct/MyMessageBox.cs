// Stands in for the outside dct library: a yes/no question box.
using System.Windows;

namespace dct
{
    public static class MyMessageBox
    {
        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        public static bool ShowWindow(Window owner, string text, string caption)
        {
            return MessageBox.Show(owner, text, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }
    }
}
