/*
 * Dialog showing a message with a title and an icon chosen by message type; the constructor stores
 * the values and Window_Loaded applies them, while only the OK button sets a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace VStart.View
{
    /// <summary>
    /// Message.xaml 的交互逻辑
    /// </summary>
    public partial class Message : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Message(VStart.Common.Msgbox.MsgboxType msgType, string msgTitle, string msg)
        {
            //设置标题
            this.msgType = msgType;
            this.msgTitle = msgTitle;
            this.Msg = msg;
            InitializeComponent();
        }

        VStart.Common.Msgbox.MsgboxType msgType;
        string msgTitle = "";
        string Msg = "";

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.xfMain.Title = this.msgTitle;
            this.Topmost = true;
            this.tbMsg.Text = this.Msg;
            // Types other than Warning, Error and Confirm keep the image set in the XAML.
            switch (this.msgType)
            {
                case Common.Msgbox.MsgboxType.Warning:
                    this.imgMsg.Source = VStart.Common.My.Image("msg_warning");
                    break;
                case Common.Msgbox.MsgboxType.Error:
                    this.imgMsg.Source = VStart.Common.My.Image("msg_error");
                    break;
                case Common.Msgbox.MsgboxType.Confirm:
                    this.imgMsg.Source = VStart.Common.My.Image("msg_confirm");
                    break;
                default:
                    break;
            }
            if (this.msgType != VStart.Common.Msgbox.MsgboxType.Confirm)
            {
                // A top margin of 1170 against 170 moves the cancel button far below OK, so
                // non-confirm messages show OK alone; confirm dialogs focus Cancel instead.
                this.btCancel.Margin = new Thickness(0, 1170, 0, 25);
                this.btOK.Margin = new Thickness(0, 170, 0, 25);
            }
            else
            {
                this.btCancel.Focus();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to be shown with ShowDialog; closing
            // through xfMain leaves it unset, so ShowDialog then returns false.
            this.DialogResult = true;
            Close();
        }
    }
}
