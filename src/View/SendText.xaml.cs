/*
 * Edits the text of a send-text shortcut. The stored value is a "+"-prefixed encoded string where
 * named keys appear as {KEY}, special characters as {c} and literal braces as {{} and {}}. The
 * text box instead shows keys as #KEY# and everything else literally. OpenEdit converts stored to
 * shown on load, btOK_Click converts back, and B_Click inserts #KEY# tokens. Both conversions use
 * the gKeys buttons and _keys, so they must stay in step.
 */
using System;
using VStart.Common;
using System.Windows;
using System.Windows.Input;
using VStart.Model;
using System.Windows.Controls;
using VStart.UControl;
using System.Windows.Interop;
using VStart.Controller;

namespace VStart.View
{
    /// <summary>
    /// SendText.xaml 的交互逻辑
    /// </summary>
    public partial class SendText : Window
    {
        string _text = "";
        /// <summary>
        /// Comma-separated characters that are wrapped in braces on save and unwrapped on load.
        /// </summary>
        string _keys = "+,^,%,~,(,),[,]";

        public SendText(string text)
        {
            InitializeComponent();
            this._text = text;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.xfMain.Title = My.Res("SCEdit.SendText");
            this.Topmost = Config.AlwaysTop == 1;
            this.tbMain.Focus();
            OpenEdit();
        }

        void OpenEdit()
        {
            // Values without the "+" prefix are not decoded, and any exception is swallowed, so in
            // both cases the text box is left as it was.
            try
            {
                if (!_text.StartsWith("+"))
                {
                    return;
                }

                string txt = Encrypt.DeCode2(_text.Substring(1));
                // Literal braces are swapped for placeholders first, so a literal "{ENTER}",
                // stored as "{{}ENTER{}}", is not read as the ENTER key below.
                txt = txt.Replace("{{}", "△VERYVS1△");
                txt = txt.Replace("{}}", "△VERYVS2△");

                foreach (UIElement uie in this.gKeys.Children)
                {
                    // Every child of gKeys is cast to Button.
                    Button btKey = (Button)uie;
                    string key = btKey.Content.ToString().ToUpper();
                    txt = txt.Replace("{" + key + "}", "#" + key + "#");
                }

                string[] chars = (_keys).Split(',');
                for (int i = 0; i < chars.Length; i++)
                {
                    txt = txt.Replace("{" + chars[i] + "}", chars[i]);
                }

                txt = txt.Replace("△VERYVS1△", "{");
                txt = txt.Replace("△VERYVS2△", "}");

                this.tbMain.Text = txt;
            }
            catch
            {
            }
        }

        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Inverse of OpenEdit: "#ENTER#" becomes "{ENTER}", "a+b" becomes "a{+}b" and a literal
        /// "{" becomes "{{}".
        /// </summary>
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            string txt = tbMain.Text;
            // Braces are hidden before escaping so the braces added by escaping are not turned
            // into {{} or {}}; for example, "a+b{" becomes "a{+}b{{}".
            txt = txt.Replace("{", "△VERYVS1△");
            txt = txt.Replace("}", "△VERYVS2△");
            string[] chars = (_keys).Split(',');
            for (int i = 0; i < chars.Length; i++)
            {
                txt = txt.Replace(chars[i], "{" + chars[i] + "}");
            }
            // Runs after the character escaping, so the braces it adds around key names are not
            // escaped again.
            foreach (UIElement uie in this.gKeys.Children)
            {
                Button btKey = (Button)uie;
                string key = btKey.Content.ToString().ToUpper();
                txt = txt.Replace("#" + key + "#", "{" + key + "}");
            }

            txt = txt.Replace("△VERYVS1△", "{{}");
            txt = txt.Replace("△VERYVS2△", "{}}");

            // The "+" prefix is what OpenEdit checks before decoding, so the saved value can be
            // opened again.
            txt = "+" + Encrypt.EnCode2(txt);
            Shortcut s = new Shortcut();
            s.Name = My.Res("SCEdit.SendText");
            s.Url = txt;
            s.Icon = "#System\\Keyboard";

            // The caller reads the new Shortcut from DataContext once the dialog returns true.
            this.DataContext = s;
            this.DialogResult = true;
            this.Close();

        }

        private void B_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            string key = "#" + b.Content.ToString().ToUpper() + "#";
            tbMain.SelectedText = key;
            // The caret is collapsed and moved past the inserted token, so the next key press goes
            // after it.
            tbMain.SelectionLength = 0;
            tbMain.SelectionStart = tbMain.SelectionStart + key.Length;
            tbMain.Focus();
        }

        private void tbMain_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK stays disabled while the box is empty, so an empty text cannot be saved.
            btOK.IsEnabled = !String.IsNullOrEmpty(tbMain.Text);
        }
    }
}
