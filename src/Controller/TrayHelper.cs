/*
 * Creates a visible tray icon with the given icon and tooltip text, shortening text longer than 32
 * characters to its first 29 plus "...", and exposes the NotifyIcon through Notify.
 */
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using VStart.Common;
using VStart.Model;

namespace VStart.Controller
{
    public class TrayHelper
    {
        private NotifyIcon notify;

        public NotifyIcon Notify { get { return notify; } }

        public TrayHelper(string Text, Icon icon)
        {
            notify = new NotifyIcon();
            if (Text.Length > 32) { Text = Text.Substring(0, 29) + "..."; }//引用的XP版控件
            notify.Text = Text;
            notify.BalloonTipText = "";
            notify.Icon = icon;
            notify.Visible = true;
        }
    }
}
