// Stands in for the outside print library: shows a picture and prints it through WPF's print dialog.
using System.Windows;
using System.Windows.Controls;
using dmslib;

namespace print
{
    public class PrintDialog1 : Window
    {
        public PrintDialog1(Image image, LngDictionary dictionary)
        {
            Title = dictionary.Translate("Print");
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var print = new Button { Content = dictionary.Translate("Print"), Width = 80, Margin = new Thickness(5), IsDefault = true };
            var close = new Button { Content = dictionary.Translate("Close"), Width = 80, Margin = new Thickness(5), IsCancel = true };
            print.Click += (s, e) =>
            {
                var dialog = new PrintDialog();
                if (dialog.ShowDialog() != true) return;
                image.Measure(new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                image.Arrange(new Rect(0, 0, dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                dialog.PrintVisual(image, Title);
                Close();
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(print);
            buttons.Children.Add(close);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(image);
            Content = panel;
        }
    }
}
