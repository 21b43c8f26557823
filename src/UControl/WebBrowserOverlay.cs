using System;
using System.Windows;
using System.Windows.Controls;

namespace VStart.UControl
{
    // Placeholder until issue 9 (controls) fills it.
    public class WebBrowserOverlay
    {
        public WebBrowserOverlay(FrameworkElement placementTarget, int x, int y) { throw new NotImplementedException(); }
        public WebBrowser WebBrowser { get { throw new NotImplementedException(); } }
        public void OnSizeLocationChanged() { throw new NotImplementedException(); }
    }
}
