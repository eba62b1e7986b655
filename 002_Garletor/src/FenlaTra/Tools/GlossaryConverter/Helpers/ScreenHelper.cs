using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    /// <summary>
    /// Window placement in WPF units (1/96 inch), with the screens as Windows Forms reports them in
    /// device pixels.
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// True when at least the given fraction of the rectangle lies on the working areas of the
        /// screens; e.g. 0.2 accepts a window of which a fifth is visible.
        /// </summary>
        public static bool IsOnScreen(int left, int top, int width, int height, double fraction)
        {
            double scale;
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                scale = graphics.DpiX / 96.0;
            }
            var window = new System.Drawing.Rectangle((int)(left * scale), (int)(top * scale), (int)(width * scale), (int)(height * scale));
            long visible = 0;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                var part = System.Drawing.Rectangle.Intersect(window, screen.WorkingArea);
                visible += (long)part.Width * part.Height;
            }
            long area = (long)window.Width * window.Height;
            return area > 0 && visible >= area * fraction;
        }

        /// <summary>
        /// The mouse position on the screen in WPF units, converted with the DPI of the window
        /// that holds the visual.
        /// </summary>
        public static void GetWPFCursorPos(out int x, out int y, Visual visual)
        {
            var mouse = System.Windows.Forms.Control.MousePosition;
            Point position = ToWpf(visual, new Point(mouse.X, mouse.Y));
            x = (int)position.X;
            y = (int)position.Y;
        }

        /// <summary>
        /// Places the window with its top left corner at the top right corner of the button, so
        /// that it opens beside the button that called it.
        /// </summary>
        public static void PositionWindowRelativeToButton(FrameworkElement owner, Window window, Button button)
        {
            Point corner = ToWpf(owner, button.PointToScreen(new Point(button.ActualWidth, 0)));
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = corner.X;
            window.Top = corner.Y;
        }

        private static Point ToWpf(Visual visual, Point devicePoint)
        {
            PresentationSource source = visual == null ? null : PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget == null)
            {
                return devicePoint;
            }
            return source.CompositionTarget.TransformFromDevice.Transform(devicePoint);
        }
    }
}
