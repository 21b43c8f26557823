/*
 * Presents a caller-chosen list of shortcuts for one key and launches them. The caller passes the
 * list, a dictionary of run windows and this window's key; the window only reads the list and,
 * whenever it closes, removes its key from that dictionary. Clicking an item opens that shortcut's
 * Url with its Parameter and Startup through ShellHelper and closes the window, the run-all button
 * opens the shortcuts in order, and the mouse wheel pages the list.
 */
namespace VStart.View
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using VStart.Common;
    using VStart.Controller;
    using VStart.Model;
    using VStart.UControl;

    public partial class HotKeyRun : Window
    {
        private List<Shortcut> _shortcuts = new List<Shortcut>();
        /// <summary>
        /// Dictionary shared with the caller; this window touches it only in Window_Closed.
        /// </summary>
        private Dictionary<string, HotKeyRun> _runWH;
        private string _key;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public HotKeyRun(List<Shortcut> shortcuts, Dictionary<string, HotKeyRun> ht, string key) {
            InitializeComponent();
            this._shortcuts = shortcuts;
            this._runWH = ht;
            this._key = key;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.xfMain.Title = My.Res("Main.All.Run");
            this.Topmost = true;
            LoadList();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadList()
        {
            this.lstMain.Clear();
            foreach (var sc in this._shortcuts) {
                var item = this.lstMain.AddItem(sc.Name, sc, null, false);
                // Tag holds the Shortcut so the click handler can recover it from the clicked
                // item.
                item.Tag = sc;
            }

            // Layout runs once after every item has been added, and icons are loaded after that.
            this.lstMain.Layout();
            this.lstMain.LoadIconSync();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void lstMain_ItemClick(object sender, RoutedEventArgs e)
        {
            var args = (XList.ItemClickRoutedEventArgs)e;
            var sc = (Shortcut)args.Item.Tag;
            ShellHelper.Open(sc.Url, sc.Parameter, sc.Startup);
            this.Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative Delta (wheel turned toward the user) moves forward, a positive one moves
            // back.
            var next = e.Delta < 0;
            var lst = this.lstMain;
            // Pages are 1-based and bounded: at page 3 of 3 a forward turn does nothing, and at
            // page 1 a backward turn does nothing.
            if (next && lst.PageIndex < lst.PageCount) {
                lst.GoPage(lst.PageIndex + 1, true);
            }

            if (!next && lst.PageIndex > 1) {
                lst.GoPage(lst.PageIndex - 1, true);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btRunAll_Click(object sender, RoutedEventArgs e)
        {
            // Launches shortcuts in list order through ShellHelper.Open with the same arguments a
            // single click uses.
            for (int i = 0; i < this._shortcuts.Count; i++) {
                var item = this._shortcuts[i];
                ShellHelper.Open(item.Url, item.Parameter, item.Startup);
                this.Close();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_Closed(object sender, EventArgs e)
        {
            // Removes only this window's own key; every Close call routes here, so the entry goes
            // however the window ends.
            if (this._runWH.ContainsKey(this._key)) {
                this._runWH.Remove(this._key);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
