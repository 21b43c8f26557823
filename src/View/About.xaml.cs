/*
 * Shows the about window with a localized title, the program version and the home URL, all filled
 * in once the window has loaded. The OK and close buttons only close the window, while a left
 * click on the URL opens it through the shell and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VStart.Controller;
using VStart.Common;
namespace VStart.View {
    public partial class About : Window {
        //constructor
        public About() {
            //reloadmui
            VStart.View.skin.ContextMenu_.Load(this);
            InitializeComponent();
        }
        //load window
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            xfMain.Title = My.Res("Main.Menu.About");
            lbVersion.Text = My.Res("All.Version") + " V" + My.NowVersion;
            lbHome.Text = My.HomeUrl;
            // Stays on top only when the configured AlwaysTop value is exactly 1, and any other
            // value leaves it a normal window.
            Topmost = VStart.Model.Config.AlwaysTop == 1;
        }
        //close form
        private void xfMain_CloseClick(object sender, RoutedEventArgs e) {
            Close();
        }
        //button ok
        private void btOK_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        private void lbHome_MouseDown(object sender, MouseButtonEventArgs e) {
            // Only a left click opens the link, so right or middle clicks leave the window open.
            if (e.ChangedButton == MouseButton.Left) {
                ShellHelper.Open(My.HomeUrl);
                Close();
            }
        }
    }
}
