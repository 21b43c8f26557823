/*
 * Shows a feedback web page inside this window and cancels any navigation whose lowercased URL
 * does not contain the feedback site's host name.
 */
using System;
using System.Windows;

namespace VStart.View
{
    /// <summary>
    /// Interaction logic for Feedback.xaml
    /// </summary>
    public partial class Feedback : System.Windows.Window
    {
        public Feedback()
        {
            InitializeComponent();
        }

        // Form Loaded
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            this.xfMain.Title = Common.My.Res( "Main.Menu.Problem" );
            this.Topmost = ( Model.Config.AlwaysTop == 1 );

            UControl.WebBrowserOverlay wbo = new UControl.WebBrowserOverlay( this.bWeb, 0, 0 );
            // The negative right and bottom margins let the browser extend 30 units past its area
            // on those two sides.
            wbo.WebBrowser.Margin = new Thickness( 0, 0, -30, -30 );
            wbo.OnSizeLocationChanged();
            wbo.WebBrowser.Navigate( new Uri( "http://feedback.example/index.php?lang=" + Common.My.Lang ) );
            wbo.WebBrowser.Navigating += WebBrowser_Navigating;
        }

        void WebBrowser_Navigating( object sender, System.Windows.Navigation.NavigatingCancelEventArgs e )
        {
            string nextUri = e.Uri.ToString().ToLower();
            // A link that leads off the feedback site is cancelled, so the window only ever shows
            // pages from that host.
            if ( !nextUri.Contains( "feedback.example" ) ) {
                e.Cancel = true;
            }
        }

        private void xfMain_CloseClick( object sender, RoutedEventArgs e )
        {
            this.Close();
        }
    }
}
