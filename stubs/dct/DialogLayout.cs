// Stands in for the outside dct library: the layout shared by its dialogs, built in code.
using System;
using System.Windows;
using System.Windows.Controls;
using dmslib;

namespace dct
{
    static class DialogLayout
    {
        /// <summary>
        /// Fills the window with the given rows and an OK and a Cancel button below them. OK closes the
        /// dialog with true only when accept returns true.
        /// </summary>
        public static void Fill(Window window, LngDictionary dictionary, Func<bool> accept, params UIElement[] rows)
        {
            var panel = new StackPanel { Margin = new Thickness(10) };
            foreach (var row in rows) panel.Children.Add(row);
            var ok = new Button { Content = dictionary.Translate("OK"), Width = 80, Margin = new Thickness(5), IsDefault = true };
            var cancel = new Button { Content = dictionary.Translate("Cancel"), Width = 80, Margin = new Thickness(5), IsCancel = true };
            ok.Click += (s, e) => { if (accept()) window.DialogResult = true; };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            window.Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.MaxHeight = 700;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public static Label Label(LngDictionary dictionary, string key)
        {
            return new Label { Content = dictionary.Translate(key) };
        }
    }
}
