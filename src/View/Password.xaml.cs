/*
 * Prompts for a password in a modal dialog and hands it back through DataContext, with
 * DialogResult set to true. A masked box (pbMain) and a plain text box (tbMain) sit in the same
 * spot, and the show-password checkbox swaps which one is visible. The current text is copied into
 * the newly shown box on each swap, so whichever box the user typed in last holds the value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace VStart.View {
    public partial class Password : Window {
        /// <summary>
        /// Title_ and Msg are kept from the constructor until Window_Loaded, where they override
        /// the default title and label when they are not null or empty.
        /// </summary>
        string Title_, Msg;
        //constructor
        public Password(string title, string msg) {
            //reloadmui
            VStart.View.skin.ContextMenu_.Load(this);
            Title_ = title;
            Msg = msg;
            InitializeComponent();
        }
        //load event
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (!string.IsNullOrEmpty(Title_)) {
                xfMain.Title = Title_;
            } else {
                xfMain.Title = Common.My.Res("Password.Encrypt");
            }
            if (!string.IsNullOrEmpty(Msg)) {
                lbMain.Content = Msg;
            }
            pbMain.Focus();
            // The window is always topmost here, whatever the configured AlwaysTop value.
            Topmost = true;
        }
        //close form
        private void xfMain_CloseClick(object sender, RoutedEventArgs e) {
            Close();
        }
        //button ok
        private void btOK_Click(object sender, RoutedEventArgs e) {
            // While the plain box is visible, any typing went into tbMain, so its text is copied
            // into pbMain first to make pbMain the single source of the result.
            if (tbMain.Visibility == Visibility.Visible) {
                pbMain.Password = tbMain.Text;
            }
            // An empty password keeps the dialog open and returns focus, so a true DialogResult
            // always comes with a non-empty value.
            if (string.IsNullOrEmpty(pbMain.Password)) {
                pbMain.Focus();
                return;
            }
            // Callers read the password from DataContext after ShowDialog returns true.
            DataContext = pbMain.Password;
            DialogResult = true;
            Close();
        }
        private void cbShowPassword_Unchecked(object sender, RoutedEventArgs e) {
            pbMain.Visibility = Visibility.Visible;
            tbMain.Visibility = Visibility.Hidden;
            pbMain.Password = tbMain.Text;
            pbMain.Focus();
        }
        private void cbShowPassword_Checked(object sender, RoutedEventArgs e) {
            tbMain.Visibility = Visibility.Visible;
            pbMain.Visibility = Visibility.Hidden;
            tbMain.Text = pbMain.Password;
            // Puts the caret after the copied text so typing continues at the end.
            tbMain.SelectionStart = tbMain.Text.Length;
            tbMain.Focus();
        }
        private void pbMain_PasswordChanged(object sender, RoutedEventArgs e) {
        }
        /// <summary>
        /// Every command routed to this handler is reported as unavailable, and marking it handled
        /// stops the query from going further up the tree.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = false;
            e.Handled = true;
        }
    }
}
