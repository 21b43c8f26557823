/*
 * Edits one shortcut's name, target, icon, parameter, startup folder, tag and hotkey in a modal
 * dialog. The fields can be filled by picking a file (read as a shell link), a folder, a special
 * function or a send-text entry, and each of those dialogs overwrites the same five fields.
 * Callers can call ReqHotKey before showing the window to make the hotkey mandatory, and FixHotKey
 * or FixRunInfo to lock fields. NeedHotKey links ReqHotKey, Window_Loaded and the OK check, and
 * pressing OK sets DialogResult true only when validation passes.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using VStart.Common;
using VStart.Controller;
using VStart.Model;
namespace VStart.View {
    public partial class SCEdit : Window {
        /// <summary>
        /// Set only by ReqHotKey, so it must be called before the window loads for the hotkey setup
        /// in Window_Loaded to run.
        /// </summary>
        private bool NeedHotKey;
        //constructor
        public SCEdit() {
            //reloadmui
            VStart.View.skin.ContextMenu_.Load(this);
            InitializeComponent();
        }
        //load window
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            xfMain.Title = My.Res("Main.Menu.Edit");
            tbName.Focus();
            tbName.SelectAll();
            Topmost = Config.AlwaysTop == 1;
            if (NeedHotKey) {
                // Writing and then clearing the text makes the field go through a change to empty,
                // so change handling such as tbHotkey_TextChanged runs against an empty value.
                tbHotkey.Text = "1";
                tbHotkey.Text = "";
                btSendKey.Visibility = Visibility.Visible;
            }
            ShowIcon();
        }
        /// <summary>
        /// Locks the hotkey box but shows the send-key button.
        /// </summary>
        public void FixHotKey() {
            tbHotkey.IsEnabled = false;
            btSendKey.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Disables every run-related field and picker, leaving the hotkey box and the send-key
        /// button as they are.
        /// </summary>
        public void FixRunInfo() {
            tbName.IsEnabled = false;
            tbIcon.IsEnabled = false;
            tbUrl.IsEnabled = false;
            tbParameter.IsEnabled = false;
            tbStartup.IsEnabled = false;
            tbTag.IsEnabled = false;
            btFile.IsEnabled = false;
            btFolder.IsEnabled = false;
            btSysFun.IsEnabled = false;
        }
        public void ReqHotKey() {
            // The pattern needs at least one non-whitespace character, so "  " fails and "a"
            // passes.
            RegexValidationRule r = new RegexValidationRule("\\S", My.Res("Main.Msg.Input"));
            r.RegexOptions = RegexOptions.IgnoreCase;
            bindHotkey.ValidationRules.Add(r);
            NeedHotKey = true;
        }
        //close form
        private void xfMain_CloseClick(object sender, RoutedEventArgs e) {
            Close();
        }
        //button ok
        private void btOK_Click(object sender, RoutedEventArgs e) {
            // && binds tighter than ||, so a hotkey error blocks OK only when NeedHotKey is set.
            // Errors in the other fields always block it.
            if (Validation.GetHasError(tbName) || Validation.GetHasError(tbUrl) || Validation.GetHasError(tbIcon) || NeedHotKey == true && Validation.GetHasError(tbHotkey)) {
                return;
            }
            DialogResult = true;
            Close();
        }
        //button select file
        private void btFile_Click(object sender, RoutedEventArgs e) {
            //select file
            string fn = My.OpenSingleFileDlg("*.*|*.*");
            if (!string.IsNullOrEmpty(fn)) {
                // The chosen file is read through ShellLinkHelper, and its result replaces all
                // five run fields.
                Shortcut si = ShellLinkHelper.GetShellLinkInfo(fn);
                tbName.Text = si.Name;
                tbUrl.Text = si.Url;
                tbIcon.Text = si.Icon;
                tbParameter.Text = si.Parameter;
                tbStartup.Text = si.Startup;
            }
        }
        //button select folder
        private void btFolder_Click(object sender, RoutedEventArgs e) {
            //select folder
            string fPath = My.OpenFolderDlg("");
            if (!string.IsNullOrEmpty(fPath)) {
                tbName.Text = Path.GetFileName(fPath);
                // Path.GetFileName returns an empty string for a drive root such as "C:\", so the
                // full path is used as the name in that case.
                if (string.IsNullOrEmpty(tbName.Text)) {
                    tbName.Text = fPath;
                }
                tbUrl.Text = fPath;
                tbIcon.Text = fPath;
                // Parameter and startup are cleared because a folder entry has neither.
                tbParameter.Text = "";
                tbStartup.Text = "";
            }
        }
        //button select special function
        private void btSysFun_Click(object sender, RoutedEventArgs e) {
            AddFunc af = new AddFunc();
            if (af.ShowDialog() == true) {
                Shortcut sc = (Shortcut)af.DataContext;
                tbName.Text = sc.Name;
                tbUrl.Text = sc.Url;
                tbIcon.Text = sc.Icon;
                tbParameter.Text = sc.Parameter;
                tbStartup.Text = sc.Startup;
            }
        }
        //select send key combination
        private void btSendKey_Click(object sender, RoutedEventArgs e) {
            // The current target is passed in so the send-text dialog can start from the existing
            // value.
            SendText f = new SendText(tbUrl.Text);
            if (f.ShowDialog() == true) {
                Shortcut sc = (Shortcut)f.DataContext;
                tbName.Text = sc.Name;
                tbUrl.Text = sc.Url;
                tbIcon.Text = sc.Icon;
                tbParameter.Text = sc.Parameter;
                tbStartup.Text = sc.Startup;
            }
        }
        //show ico
        private void tbIcon_TextChanged(object sender, TextChangedEventArgs e) {
            ShowIcon();
        }
        private void ShowIcon() {
            try {
                // Builds a throwaway Shortcut with an empty name just to resolve the icon. Any
                // failure is swallowed, so the previously shown image stays.
                Shortcut sc = new Shortcut("", tbUrl.Text, tbIcon.Text);
                imgIcon.Source = IconHelper.GetShortCutIcon(sc);
            } catch {
            }
        }
        //select sendkey optional
        private void tbHotkey_TextChanged(object sender, TextChangedEventArgs e) {
            // The optional checkbox is usable only while a hotkey has been entered.
            cbOptional.IsEnabled = !string.IsNullOrEmpty(tbHotkey.Text);
        }
    }
}
