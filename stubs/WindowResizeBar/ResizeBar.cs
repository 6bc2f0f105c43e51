// Stands in for the outside WindowResizeBar library: a corner grip that resizes its window and
// switches the window's frame style.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WindowResizeBar
{
    public class ResizeBar : UserControl
    {
        /// <summary>
        /// Values match the items of the settings dialog's frame-style list: 0 None, 1 single border, 2 3D border.
        /// </summary>
        public enum WindowFrameStyle { None, Standard, Frame }

        public ResizeBar()
        {
            var thumb = new Thumb { Width = 12, Height = 12, Cursor = Cursors.SizeNWSE };
            thumb.DragDelta += Thumb_DragDelta;
            Content = thumb;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window == null) return;
            window.Width = System.Math.Max(window.MinWidth, window.ActualWidth + e.HorizontalChange);
            window.Height = System.Math.Max(window.MinHeight, window.ActualHeight + e.VerticalChange);
        }

        /// <summary>
        /// Standard keeps the system frame; Frame and None draw no system frame, so the grip and a
        /// close button take its place, and Frame keeps a thin border.
        /// </summary>
        public void ChangeWindowsFrameStyle(Window window, WindowFrameStyle style)
        {
            if (style == WindowFrameStyle.Standard)
            {
                window.WindowStyle = WindowStyle.SingleBorderWindow;
                window.BorderThickness = new Thickness(0);
            }
            else
            {
                window.WindowStyle = WindowStyle.None;
                window.BorderThickness = new Thickness(style == WindowFrameStyle.Frame ? 1 : 0);
            }
            Visibility = style == WindowFrameStyle.Standard ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Applies stored bounds; a zero or negative size, as in settings that never stored any, keeps the current size.
        /// </summary>
        public void LoadWindowParameters(Window window, double x, double y, double width, double height)
        {
            if (width <= 0 || height <= 0) return;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = x;
            window.Top = y;
            window.Width = width;
            window.Height = height;
        }

        public void GetWindowParameters(Window window, out double x, out double y, out double width, out double height)
        {
            Rect r = ResizeWindow.GetWindowCoordinates(window);
            x = r.Left;
            y = r.Top;
            width = r.Width;
            height = r.Height;
        }
    }

    public static class ResizeWindow
    {
        public static Rect GetWindowCoordinates(Window window)
        {
            return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }
    }
}
