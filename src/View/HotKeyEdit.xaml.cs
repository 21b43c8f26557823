/*
 * Lets the user edit one hotkey string through a binding named bindHotkey on the window's
 * DataContext, which the caller sets before ShowDialog and reads back afterwards. On load it
 * focuses the hotkey box, follows the AlwaysTop setting and attaches a regex rule; OK only yields
 * a true dialog result when that box has no validation error.
 */
namespace VStart.View
{
    using System.Windows;
    using System.Windows.Controls;
    using VStart.Common;
    using VStart.Model;

    public partial class HotKeyEdit : Window
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public HotKeyEdit() {
            InitializeComponent();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.xfMain.Title = My.Res("HotKeyMag.EditHotKey");
            this.tbHotkey.Focus();
            this.Topmost = Config.AlwaysTop == 1;
            // The pattern \S needs at least one non-whitespace character, so "" or "   " fails
            // with the localized input message while " F2" passes.
            var rule = new RegexValidationRule(@"\S", My.Res("Main.Msg.Input"));
            rule.RegexOptions = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            bindHotkey.ValidationRules.Add(rule);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            // Returning here leaves DialogResult unset, so the caller's ShowDialog check never
            // sees true for a blank hotkey.
            if (Validation.GetHasError(tbHotkey)) {
                return;
            }

            this.DialogResult = true;
            this.Close();
        }
    }
}
