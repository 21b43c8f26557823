/*
 * A small window that takes its title from the About menu resource, follows the always-on-top
 * setting like the other windows, and closes from its title-bar close event.
 */
using VStart.Common;
using System.Windows;
using VStart.Model;
using System.Windows.Controls;
using VStart.UControl;

namespace VStart.View
{
    public partial class Template : Window
    {
        public Template()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.xfMain.Title = My.Res("Main.Menu.About");
            this.Topmost = Config.AlwaysTop == 1;
        }

        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
