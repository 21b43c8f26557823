/*
 * Dialog with a text box and a list built from the strings passed to the constructor. Picking a
 * list entry copies it into the box, and OK closes with DialogResult true unless the box reports a
 * validation error.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VStart.Common;
using VStart.Model;

namespace VStart.View
{
    /// <summary>
    /// SelectProc.xaml 的交互逻辑
    /// </summary>
    public partial class SelectProc : Window
    {
        private List<string> itemsSource;

        public SelectProc( List<string> ListContent )
        {
            // The list is kept by reference and read once, when the window loads.
            itemsSource = ListContent;
            InitializeComponent();
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            this.xfMain.Title = My.Res( "Main.Menu.Settings" );
            this.Topmost = ( Config.AlwaysTop == 1 );

            // Setting the text to a space and then to empty raises a text change even when the box
            // starts out empty.
            tbMain.Text = " ";
            tbMain.Text = "";
            tbMain.Focus();

            foreach ( string str in itemsSource ) {
                lstMain.Items.Add( str );
            }
        }

        private void xfMain_CloseClick( object sender, RoutedEventArgs e )
        {
            this.Close();
        }

        private void btOK_click( object sender, RoutedEventArgs e )
        {
            // OK is refused while the text box has a validation error; focus returns to the box.
            if ( Validation.GetHasError( this.tbMain ) ) {
                tbMain.Focus();
                return;
            }

            DialogResult = true;
            this.Close();
        }

        private void lstMain_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Clearing the selection raises this event with no added items; the box then keeps
            // its text.
            if ( e.AddedItems.Count == 0 ) {
                return;
            }
            // Only the first newly selected item is used; it replaces whatever was typed.
            string selectStr = e.AddedItems[0].ToString();
            this.tbMain.Text = selectStr;
        }
    }
}
