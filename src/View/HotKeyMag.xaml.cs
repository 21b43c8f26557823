/*
 * Shows every hotkey in the data as a row listing the shortcuts bound to it, and edits them in
 * place. LoadHotkeys rebuilds all rows from _data.AllHotkeyItems(); each delete, add or rename
 * handler first changes the records held by _data, calls Save, then either patches the affected
 * row or, when the set of keys may change, rebuilds the whole list. Buttons and icons carry their
 * hotkey string or Shortcut in Tag, which is how handlers find what to act on, and row removal
 * relies on the panel nesting LoadHotkeys builds: outer row, a cell with text and delete button,
 * then a cell with the add button and icons.
 */
namespace VStart.View
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using VStart.Common;
    using VStart.Controller;
    using VStart.Model;
    using VStart.UControl;

    public partial class HotKeyMag : Window
    {
        /// <summary>
        /// Shortcut data passed in by the caller; every change made here is written out through its
        /// Save method.
        /// </summary>
        private SCData _data;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public HotKeyMag(SCData data) {
            InitializeComponent();
            this._data = data;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.xfMain.Title = My.Res("Main.All.Hotkey");
            this.Topmost = Config.AlwaysTop == 1;
            LoadHotkeys();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadHotkeys()
        {
            // Clearing first lets the method be called again after an edit without duplicating
            // rows.
            wpMain.Children.Clear();
            var ht = _data.AllHotkeyItems();
            List<string> keys = new List<string>();
            // Collects each hotkey string once, so a key appearing in several entries still yields
            // a single row.
            foreach (var kvp in ht) {
                if (!keys.Contains(kvp.Key)) {
                    keys.Add(kvp.Key);
                }
            }

            // Rows follow the default string ordering of the key text, not the order returned by
            // the data.
            keys.Sort();

            for (int i = 0; i < keys.Count; i++) {
                var key = keys[i];
                WrapPanel row = new System.Windows.Controls.WrapPanel();
                row.Width = 520;
                // Every second row (i = 1, 3, ...) gets white at alpha 20 of 255, a faint stripe
                // over the window background.
                if (i % 2 != 0) {
                    row.Background = new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
                }
                wpMain.Children.Add(row);
                WrapPanel cell = new WrapPanel();
                cell.Width = 160;
                row.Children.Add(cell);
                TextBlock txtHotkey = new TextBlock();
                txtHotkey.Text = key;
                txtHotkey.Padding = new System.Windows.Thickness(8, 12, 0, 0);
                txtHotkey.Cursor = System.Windows.Input.Cursors.Hand;
                txtHotkey.ToolTip = My.Res("HotKeyMag.ClickToEditHotKey");
                txtHotkey.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(txtHotkey_MouseLeftButtonDown);
                cell.Children.Add(txtHotkey);

                ImageButton imgDelete = new ImageButton();
                imgDelete.Source = My.Image("delete");
                imgDelete.ToolTip = My.Res("Main.Menu.Delete");
                // Tag carries the key so the delete handler knows which group to clear.
                imgDelete.Tag = key;
                imgDelete.Width = 20;
                imgDelete.Height = 20;
                imgDelete.Click += new RoutedEventHandler(imgDelete_Click);
                cell.Children.Add(imgDelete);

                // The add button becomes this cell's first child and shortcut icons follow it;
                // item_DeleteClick depends on that when it counts children.
                WrapPanel cell2 = new WrapPanel();
                cell2.Width = 320;
                row.Children.Add(cell2);

                ImageButton imgAdd = new ImageButton();
                imgAdd.Source = My.Image("addc");
                imgAdd.ToolTip = My.Res("HotKeyMag.AddShortcut");
                imgAdd.Tag = key;
                imgAdd.Width = 20;
                imgAdd.Height = 20;
                imgAdd.Margin = new Thickness(6, 10, 14, 10);
                imgAdd.Click += new RoutedEventHandler(imgAdd_Click);
                cell2.Children.Add(imgAdd);

                // Walks the whole collection again and adds an icon for every shortcut of each
                // entry whose key equals this row's key.
                foreach (var kvp in ht) {
                    if (kvp.Key.Equals(key)) {
                        foreach (var model in kvp.Value) {
                            AddShortcutIcon(cell2, model);
                        }
                    }
                }

                // The two cells take 160 + 320 = 480 of the row's 520, so this 520-wide separator
                // cannot fit beside them and wraps onto its own line under the row.
                Border line = new Border();
                line.BorderThickness = new System.Windows.Thickness(1);
                line.BorderBrush = bOut.BorderBrush;
                line.Width = row.Width;
                line.Height = 1;
                row.Children.Add(line);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void imgDelete_Click(object sender, RoutedEventArgs e)
        {
            var imgDelete = ((ImageButton)sender);
            var key = (string)imgDelete.Tag;
            // The confirmation text is a localized format string with the key filling its
            // placeholder.
            if (Msgbox.Confirm(string.Format(My.Res("HotKeyMag.SureToDelete2"), key))) {
                var ht = _data.AllHotkeyItems();
                foreach (var kvp in ht) {
                    if (kvp.Key.Equals(key)) {
                        foreach (var model in kvp.Value) {
                            // A shortcut the indexer finds only loses its hotkey and stays in the
                            // data; otherwise it is looked up with HotKeyItem and, if found,
                            // removed from HotKeyList entirely.
                            var csi = this._data[model.ID];
                            if (csi != null) {
                                csi.Hotkey = "";
                            } else {
                                csi = this._data.HotKeyItem(model.ID);
                                if (csi != null) {
                                    this._data.HotKeyList.Remove(csi);
                                }
                            }
                        }
                    }
                }
                // Saved once after the whole group is processed, before the UI is changed.
                this._data.Save();

                // The button sits in the first cell, whose parent is the row added to wpMain, so
                // that row is removed directly instead of reloading.
                WrapPanel cell = imgDelete.Parent as WrapPanel;
                WrapPanel row = cell.Parent as WrapPanel;
                this.wpMain.Children.Remove(row);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddShortcutIcon(WrapPanel row, Shortcut model)
        {
            XIcon item = new XIcon();
            item.AlwaysShowDelete = true;
            item.Source = IconHelper.GetShortCutIcon(model);
            item.ToolTip = model.Name;
            item.Tag = model;
            item.Click += new RoutedEventHandler(item_Click);
            item.DeleteClick += new RoutedEventHandler(item_DeleteClick);
            row.Children.Add(item);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void item_DeleteClick(object sender, RoutedEventArgs e)
        {
            var item = (XIcon)sender;
            var model = (Shortcut)item.Tag;
            if (Msgbox.Confirm(string.Format(My.Res("HotKeyMag.SureToDelete"), model.Name))) {
                // Same two-way rule as deleting a whole hotkey: clear the hotkey of a shortcut
                // found by the indexer, or drop an entry found only through HotKeyItem.
                var csi = this._data[model.ID];
                if (csi != null) {
                    csi.Hotkey = "";
                } else {
                    csi = this._data.HotKeyItem(model.ID);
                    if (csi != null) {
                        this._data.HotKeyList.Remove(csi);
                    }
                }

                this._data.Save();

                // Here the parent is the row's second cell, not the row itself.
                WrapPanel row = item.Parent as WrapPanel;
                row.Children.Remove(item);
                // The add button is the cell's first child, so a count of 1 means the last icon
                // just went and the enclosing row is removed. Example: add button plus two icons
                // is 3 children; after two deletes the count is 1 and the row disappears.
                if (row.Children.Count <= 1) {
                    WrapPanel wp = row.Parent as WrapPanel;
                    this.wpMain.Children.Remove(wp);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void txtHotkey_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A throwaway Shortcut only carries the hotkey text into the edit dialog's binding; it
            // is never stored.
            var model = new Shortcut();
            model.Hotkey = ((TextBlock)sender).Text;
            // Captured before the dialog, because the binding rewrites model.Hotkey and the old
            // value is needed to find the group.
            var oldHotkey = model.Hotkey;
            var win = new HotKeyEdit();
            win.DataContext = model;
            if (win.ShowDialog() == true) {
                model = (Shortcut)win.DataContext;
                // Assigns the edited text to each shortcut listed under the old key, moving the
                // whole group to the new hotkey.
                var ht = _data.AllHotkeyItems();
                foreach (var kvp in ht) {
                    if (kvp.Key.Equals(oldHotkey)) {
                        foreach (var item in kvp.Value) {
                            item.Hotkey = model.Hotkey;
                        }
                    }
                }

                this._data.Save();
                // A full reload is needed because the renamed key may sort elsewhere or merge with
                // an existing row.
                LoadHotkeys();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void imgAdd_Click(object sender, RoutedEventArgs e)
        {
            var btn = (ImageButton)sender;
            var key = (string)btn.Tag;

            // New shortcut with placeholder values takes this row's key as its hotkey; FixHotKey
            // is called on the edit window before it is shown.
            var model = new Shortcut(My.Res("Main.All.Shortcut"), "http://", "/url");
            model.Hotkey = key;
            var win = new SCEdit();
            win.DataContext = model;
            win.FixHotKey();
            if (win.ShowDialog() == true) {
                model = (Shortcut)win.DataContext;
                this._data.HotKeyList.Add(model);
                this._data.Save();
                // btn.Parent is the second cell, so the new icon lands after the existing ones in
                // the same row without a reload.
                WrapPanel row = btn.Parent as WrapPanel;
                AddShortcutIcon(row, model);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void item_Click(object sender, RoutedEventArgs e)
        {
            var item = (XIcon)sender;
            var model = (Shortcut)item.Tag;

            var win = new SCEdit();
            win.DataContext = model;
            // FixRunInfo is called only for shortcuts the indexer finds, while FixHotKey is called
            // for every one.
            if (this._data[model.ID] != null) {
                win.FixRunInfo();
            }
            win.FixHotKey();
            if (win.ShowDialog() == true) {
                model = (Shortcut)win.DataContext;
                var csi = this._data[model.ID];
                if (csi != null) {
                    csi = model;
                } else {
                    csi = this._data.HotKeyItem(model.ID);
                    if (csi != null) {
                        csi = model;
                    }
                }

                this._data.Save();
                // Icon and tooltip are refreshed from the model the dialog returns, after saving.
                item.Source = IconHelper.GetShortCutIcon(model);
                item.ToolTip = model.Name;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            var model = new Shortcut(My.Res("Main.All.Shortcut"), "http://", "/url");
            var win = new SCEdit();
            win.DataContext = model;
            // Unlike the per-row add, no hotkey is preset here: ReqHotKey is called instead of
            // FixHotKey.
            win.ReqHotKey();
            if (win.ShowDialog() == true) {
                model = (Shortcut)win.DataContext;
                this._data.HotKeyList.Add(model);
                this._data.Save();
                // Reloads everything because the new shortcut's hotkey may not have a row yet.
                LoadHotkeys();
            }
        }
    }
}
