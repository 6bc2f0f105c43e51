// Stands in for the outside WindowResizeBar library: a close button for windows drawn without
// the system frame.
using System.Windows;
using System.Windows.Controls;

namespace WindowResizeBar
{
    public class CloseButton : UserControl
    {
        readonly Button button = new Button { Content = "X", Width = 24, Height = 24 };

        public CloseButton()
        {
            button.Click += (s, e) => Window.GetWindow(this)?.Close();
            Content = button;
        }

        public void ShowCloseButton()
        {
            button.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With autoHide the button is seen only while the mouse is over it.
        /// </summary>
        public void HideCloseButton(bool autoHide)
        {
            button.Opacity = autoHide ? 0 : 1;
            MouseEnter -= Show;
            MouseLeave -= Hide;
            if (autoHide)
            {
                MouseEnter += Show;
                MouseLeave += Hide;
            }
        }

        void Show(object sender, System.Windows.Input.MouseEventArgs e) { button.Opacity = 1; }
        void Hide(object sender, System.Windows.Input.MouseEventArgs e) { button.Opacity = 0; }
    }
}
