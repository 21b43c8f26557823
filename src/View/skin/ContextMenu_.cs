using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VStart.Common;

namespace VStart.View.skin {
    /// <summary>
    /// Gives a window's text boxes a cut/copy/paste/select-all menu in the program's language
    /// instead of the system's.
    /// </summary>
    public static class ContextMenu_ {
        // The windows call this before InitializeComponent, so the text boxes are found once the
        // window has loaded.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Load(Window window) {
            window.Loaded += delegate { SetMenus(window); };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetMenus(DependencyObject parent) {
            foreach (object child in LogicalTreeHelper.GetChildren(parent)) {
                TextBox tb = child as TextBox;
                if (tb != null) {
                    tb.ContextMenu = new ContextMenu();
                    AddItem(tb, "Main.Menu.Cut", ApplicationCommands.Cut);
                    AddItem(tb, "Main.Menu.Copy", ApplicationCommands.Copy);
                    AddItem(tb, "Main.Menu.Paste", ApplicationCommands.Paste);
                    AddItem(tb, "Main.Menu.SelectAll", ApplicationCommands.SelectAll);
                } else if (child is DependencyObject) {
                    SetMenus((DependencyObject)child);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AddItem(TextBox tb, string key, RoutedUICommand command) {
            tb.ContextMenu.Items.Add(new MenuItem { Header = My.Res(key), Command = command, CommandTarget = tb });
        }
    }
}
