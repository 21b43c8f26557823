using System.Windows;
using System.Windows.Controls;

namespace VStart.UControl
{
    /// <summary>
    /// A WebBrowser is a native window and does not draw inside the WPF scene, so it is kept in its
    /// own borderless window, owned by the target's window and laid over the target's screen
    /// rectangle, moved by (x, y).
    /// </summary>
    public class WebBrowserOverlay
    {
        private FrameworkElement _placementTarget;
        private Window _window;
        private Window _owner;
        private int _x, _y;

        public WebBrowserOverlay(FrameworkElement placementTarget, int x, int y)
        {
            _placementTarget = placementTarget;
            _x = x;
            _y = y;
            _owner = Window.GetWindow(placementTarget);
            _window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Owner = _owner,
                Content = new WebBrowser()
            };
            _owner.LocationChanged += delegate { OnSizeLocationChanged(); };
            _owner.SizeChanged += delegate { OnSizeLocationChanged(); };
            placementTarget.SizeChanged += delegate { OnSizeLocationChanged(); };
            OnSizeLocationChanged();
            _window.Show();
        }

        public WebBrowser WebBrowser
        {
            get { return (WebBrowser)_window.Content; }
        }

        public void OnSizeLocationChanged()
        {
            PresentationSource source = PresentationSource.FromVisual(_placementTarget);
            if (source == null)
                return;
            // PointToScreen gives device pixels; the window is placed in device-independent units.
            Point pos = source.CompositionTarget.TransformFromDevice.Transform(_placementTarget.PointToScreen(new Point(_x, _y)));
            _window.Left = pos.X;
            _window.Top = pos.Y;
            _window.Width = _placementTarget.ActualWidth;
            _window.Height = _placementTarget.ActualHeight;
        }
    }
}
