/*
 * Shows shortcuts as a grid of icon items spread across horizontal pages, and covers the list with
 * a password panel when a shortcut is locked. Layout works out how many items fit per page and
 * places every item on one wide canvas, pMain, with page p starting one page-width to the right of
 * page p-1. GoPage then shifts pMain's left margin so that only the current page shows inside
 * pOut. Paging can be driven by page buttons, a mouse swipe, edge clicks, or by holding a drag
 * over the edge strips. Item clicks, edits and drops go out to the host as bubbling routed events.
 * A background worker turns each queued Shortcut into an icon bitmap once the Loaded handler has
 * set ready.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using VStart.Common;
using VStart.Model;
using VStart.Controller;

namespace VStart.UControl
{
    public partial class XList : System.Windows.Controls.UserControl
    {
        #region 事件定义

        /// <summary>
        /// 对控件定义路由事件
        /// </summary>
        public static readonly RoutedEvent ItemClickRoutedEvent = EventManager.RegisterRoutedEvent("ItemClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XList));

        /// <summary>
        /// CLR事件包装
        /// </summary>
        public event RoutedEventHandler ItemClick
        {
            // Only wraps the routed event, so handlers added here also receive ItemClick raised
            // from nested elements through bubbling.
            add { AddHandler(ItemClickRoutedEvent, value); }
            remove { RemoveHandler(ItemClickRoutedEvent, value); }
        }

        /// <summary>
        /// 对控件定义路由事件
        /// </summary>
        public static readonly RoutedEvent TextEditRoutedEvent = EventManager.RegisterRoutedEvent("TextEditRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XList));

        /// <summary>
        /// CLR事件包装
        /// </summary>
        public event RoutedEventHandler TextEdit
        {
            add { AddHandler(TextEditRoutedEvent, value); }
            remove { RemoveHandler(TextEditRoutedEvent, value); }
        }

        /// <summary>
        /// 对控件定义路由事件
        /// </summary>
        public static readonly RoutedEvent TextEditingRoutedEvent = EventManager.RegisterRoutedEvent("TextEditingRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XList));

        /// <summary>
        /// CLR事件包装
        /// </summary>
        public event RoutedEventHandler TextEditing
        {
            add { AddHandler(TextEditingRoutedEvent, value); }
            remove { RemoveHandler(TextEditingRoutedEvent, value); }
        }

        /// <summary>
        /// 对控件定义路由事件
        /// </summary>
        public static readonly RoutedEvent StartDropRoutedEvent = EventManager.RegisterRoutedEvent("StartDropRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XList));

        /// <summary>
        /// CLR事件包装
        /// </summary>
        public event RoutedEventHandler StartDrop
        {
            add { AddHandler(StartDropRoutedEvent, value); }
            remove { RemoveHandler(StartDropRoutedEvent, value); }
        }

        /// <summary>
        /// 对控件定义路由事件
        /// </summary>
        public static readonly RoutedEvent EndDropRoutedEvent = EventManager.RegisterRoutedEvent("EndDropRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XList));
        /// <summary>
        /// CLR事件包装
        /// </summary>
        public event RoutedEventHandler EndDrop
        {
            add { AddHandler(EndDropRoutedEvent, value); }
            remove { RemoveHandler(EndDropRoutedEvent, value); }
        }

        /// <summary>
        /// Raised by Item_IconClick and Item_IconDoubleClick; Item is the XListItem that sent the
        /// icon click, and DoubleClick tells the two apart.
        /// </summary>
        public class ItemClickRoutedEventArgs : RoutedEventArgs
        {
            public ItemClickRoutedEventArgs(RoutedEvent routedEvent, object source)
                : base(routedEvent, source) { }

            /// <summary>
            /// The item whose icon was clicked, taken from the sender of the item's IconClick or
            /// IconDoubleClick event.
            /// </summary>
            XListItem item;
            public XListItem Item
            {
                get { return item; }
                set { item = value; }
            }

            /// <summary>
            /// True only when raised from Item_IconDoubleClick.
            /// </summary>
            bool doubleClick;
            public bool DoubleClick
            {
                get { return doubleClick; }
                set { doubleClick = value; }
            }
        }

        /// <summary>
        /// Filled in by RaiseEditEvent with the edited item's position in Items and its new text.
        /// </summary>
        public class TextEditRoutedEventArgs : RoutedEventArgs
        {
            public TextEditRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source) { }

            int index;
            public int Index
            {
                get { return index; }
                set { index = value; }
            }

            string newText;
            public string NewText
            {
                get { return newText; }
                set { newText = value; }
            }
        }

        /// <summary>
        /// Handlers can set Cancel to true; this class never raises TextEditingRoutedEvent itself.
        /// </summary>
        public class TextEditingRoutedEventArgs : RoutedEventArgs
        {
            public TextEditingRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source) { }

            int index;
            public int Index
            {
                get { return index; }
                set { index = value; }
            }

            bool cancel;
            public bool Cancel
            {
                get { return cancel; }
                set { cancel = value; }
            }
        }

        /// <summary>
        /// Carries the dragged item indexes to the handlers, and a handler hands the drag payload
        /// back through Data, which RaiseStartDrop then returns.
        /// </summary>
        public class StartDropRoutedEventArgs : RoutedEventArgs
        {
            public StartDropRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source) { }

            /// <summary>
            /// Positions in Items of the items being dragged, exactly as the caller of
            /// RaiseStartDrop passed them.
            /// </summary>
            System.Collections.Generic.List<int> indexs;
            public System.Collections.Generic.List<int> Indexs
            {
                get { return indexs; }
                set { indexs = value; }
            }

            /// <summary>
            /// Stays null unless some handler assigns it during RaiseEvent.
            /// </summary>
            System.Windows.DataObject data;
            public System.Windows.DataObject Data
            {
                get { return data; }
                set { data = value; }
            }
        }

        /// <summary>
        /// Describes where a drop landed; the background drop handlers always send Index 0 with
        /// DropWhich.Back.
        /// </summary>
        public class EndDropRoutedEventArgs : RoutedEventArgs
        {
            public EndDropRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source) { }

            int index;
            public int Index
            {
                get { return index; }
                set { index = value; }
            }

            /// <summary>
            /// Which part of the target the drop hit, as reported by the caller; here it is only
            /// ever Back.
            /// </summary>
            XListItem.DropWhich which;
            public XListItem.DropWhich Which
            {
                get { return which; }
                set { which = value; }
            }

            /// <summary>
            /// The raw drag data from the DragEventArgs, passed on unchanged.
            /// </summary>
            System.Windows.IDataObject data;
            public System.Windows.IDataObject Data
            {
                get { return data; }
                set { data = value; }
            }
        }

        /// <summary>
        /// 触发TextEdit事件
        /// </summary>
        public void RaiseEditEvent(int Index, string Text)
        {
            // Builds and raises TextEdit synchronously, so every handler has run before this
            // method returns.
            TextEditRoutedEventArgs arg = new TextEditRoutedEventArgs(TextEditRoutedEvent, this);
            arg.Index = Index;
            arg.NewText = Text;
            RaiseEvent(arg);
        }

        /// <summary>
        /// 触发StartDrop事件
        /// </summary>
        public DataObject RaiseStartDrop(List<int> Indexs)
        {
            // RaiseEvent runs the handlers synchronously, so any Data a handler sets is already in
            // place when it is read below.
            StartDropRoutedEventArgs arg = new StartDropRoutedEventArgs(StartDropRoutedEvent, this);
            arg.Indexs = Indexs;
            RaiseEvent(arg);
            // Returns null when no handler supplied a DataObject.
            return arg.Data;
        }

        /// <summary>
        /// 触发EndDrop事件
        /// </summary>
        public void RaiseEndDrop(int Index, XListItem.DropWhich Which, IDataObject Data)
        {
            // Index, Which and Data are forwarded as given, with no range check against Items.
            EndDropRoutedEventArgs arg = new EndDropRoutedEventArgs(EndDropRoutedEvent, this);
            arg.Index = Index;
            arg.Which = Which;
            arg.Data = Data;
            RaiseEvent(arg);
        }

        /// <summary>
        /// XListItem图标单击，触发ItemClick事件
        /// </summary>
        private void Item_IconClick(object sender, RoutedEventArgs e)
        {
            // The sender is cast to XListItem, since only XListItems created by AddItem and
            // InsertItem subscribe this handler.
            ItemClickRoutedEventArgs arg = new ItemClickRoutedEventArgs(ItemClickRoutedEvent, this);
            arg.Item = (XListItem)sender;
            arg.DoubleClick = false;
            RaiseEvent(arg);
        }

        /// <summary>
        /// XListItem图标双击，触发ItemClick事件
        /// </summary>
        private void Item_IconDoubleClick(object sender, RoutedEventArgs e)
        {
            // Same as Item_IconClick apart from the DoubleClick flag, so one ItemClick handler
            // serves both gestures.
            ItemClickRoutedEventArgs arg = new ItemClickRoutedEventArgs(ItemClickRoutedEvent, this);
            arg.Item = (XListItem)sender;
            arg.DoubleClick = true;
            RaiseEvent(arg);
        }
        #endregion

        #region 属性

        /// <summary>
        /// 双击模式开关
        /// </summary>
        public bool DoubleClickMode { get; set; }

        /// <summary>
        /// 设置和获取图标大小
        /// </summary>
        public double IconSize { get; set; } = 48;

        /// <summary>
        /// 获取和设置BE和XListItem的布局模式，如果为true，BE被压缩到一行指定和图标高度，否则多行
        /// </summary>
        public bool SingleLineMode { get; set; }

        /// <summary>
        /// 获取XLiistItme的实际宽度
        /// </summary>
        public double ItemWidth
        {
            // In multi-column mode the width comes from the item metrics for IconSize; in
            // SingleLineMode each item spans the whole of pOut, so one column fits per row.
            get
            {
                if (!SingleLineMode)
                {
                    return XListItem.GetItemsMarginInfo(IconSize).Width;
                }
                else
                {
                    return pOut.ActualWidth;
                }
            }
        }

        /// <summary>
        /// 获取XListItem的实际高度
        /// </summary>
        public double ItemHeight
        {
            // SingleLineMode uses the compact single-row height from the same metrics, and the
            // normal mode uses the full icon-and-text height.
            get
            {
                if (SingleLineMode)
                {
                    return XListItem.GetItemsMarginInfo(IconSize).SingleHeight;
                }
                else
                {
                    return XListItem.GetItemsMarginInfo(IconSize).Height;
                }
            }
        }

        /// <summary>
        /// 获取容器的实际宽度
        /// </summary>
        public double ContainWidth
        {
            // Reports pOut's width, which ListSizeChanged trims by margin to exactly XCount item
            // widths.
            get
            {
                return pOut.ActualWidth;
            }
        }

        /// <summary>
        /// 记录上一操作过的项，主要为了批量选择是视觉上继承之前的操作而用
        /// </summary>
        public int LastSelectedIndex { get; set; } = -1;

        /// <summary>
        /// 不允许XItemBE文字编辑，主要为了多选时双击文字操作的冲突
        /// </summary>
        public bool NoTextEdit { get; set; }

        /// <summary>
        /// 开启或关闭拖动功能
        /// </summary>
        public bool AllowDropMe
        {
            // Reads from pOut only; the setter keeps pOut, pMain and both edge strips in step, and
            // AddPage copies this value onto each new page button.
            get
            {
                return pOut.AllowDrop;
            }
            set
            {
                // Every drop target is switched together so drags are accepted or refused across
                // the whole control.
                pOut.AllowDrop = value;
                pMain.AllowDrop = value;
                bLeft.AllowDrop = value;
                bRight.AllowDrop = value;
            }
        }

        /// <summary>
        /// 内部存放项
        /// </summary>
        public List<XListItem> Items { get; set; } = new List<XListItem>();

        /// <summary>
        /// 获取当前页，对象页，XList有分页功能
        /// </summary>
        public int PageIndex { get; private set; } = 1;

        /// <summary>
        /// 获取页面总数
        /// </summary>
        public int PageCount { get; private set; } = 1;

        /// <summary>
        /// Not read or written anywhere in this class; it is left for the items or the host to use.
        /// </summary>
        public int IconMenuOpenIndex { get; set; }

        /// <summary>
        /// Index of the highlighted item; Active and NoActive keep it current, and NoActive(int)
        /// sets it to -1.
        /// </summary>
        public int ActiveIndex { get; set; }

        #endregion

        #region 私有属性
        #endregion

        #region 实例

        /// <summary>
        /// Layout and GoPage both depend on pageInfo, which only exists once Layout has run; that
        /// happens in the Loaded handler through ListSizeChanged.
        /// </summary>
        public XList()
        {
            InitializeComponent();
            // Starts with an empty list and -1, meaning no earlier selection.
            Items = new List<XListItem>();
            LastSelectedIndex = -1;
        }
        #endregion

        #region 事件


        /// <summary>
        /// The result of one GetPageInfo pass: XCount columns by YCount rows, with PageSize =
        /// XCount * YCount items on each page.
        /// </summary>
        public class PageInfo
        {
            public int PageSize { get; set; }
            public int XCount { get; set; }
            public int YCount { get; set; }
        }

        /// <summary>
        /// Null until GetPageInfo first runs, so Active, GoPage and ListSizeChanged must not be
        /// called before the first Layout.
        /// </summary>
        PageInfo pageInfo;
        /// <summary>
        /// Fire every 500 ms while a drag stays over bLeft or bRight, turning one page per tick.
        /// </summary>
        DispatcherTimer mouseHoverLeft;
        DispatcherTimer mouseHoverRight;

        /// <summary>
        /// Set once in UserControl_Loaded; the icon worker waits for it and size changes are
        /// ignored until it is true.
        /// </summary>
        bool ready;
        /// <summary>
        /// 加载完成事件
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //初始化鼠标按住不动的翻页计时器
            mouseHoverLeft = new DispatcherTimer();
            // 500 ms is the delay between automatic page turns while a drag hovers on an edge.
            mouseHoverLeft.Interval = new TimeSpan(0, 0, 0, 0, 500);
            mouseHoverLeft.Tick += MouseHoverLeft_Tick;
            mouseHoverRight = new DispatcherTimer();
            mouseHoverRight.Interval = new TimeSpan(0, 0, 0, 0, 500);
            mouseHoverRight.Tick += MouseHoverRight_Tick;
            // Set before the first layout, so later SizeChanged events can re-layout and the icon
            // worker can begin converting.
            ready = true;
            // Runs the first layout now that the control has real ActualWidth and ActualHeight
            // values.
            ListSizeChanged();
        }

        /// <summary>
        /// True while the password panel gPW is visible, which SetPWMode and SetNoPWMode switch.
        /// </summary>
        public bool IsPWMode { get { return gPW.Visibility == Visibility.Visible; } }

        /// <summary>
        /// Holds the value that btPW_Click compares with My.MD5 of the typed text, so it must be in
        /// the same form as My.MD5's output.
        /// </summary>
        string Password;
        Shortcut pwShortcut;
        /// <summary>
        /// 设置PW
        /// </summary>
        /// <param name="pw"></param>
        public void SetPWMode(string pw, Shortcut sc)
        {
            // Covers the list with the password panel, hides any earlier error message, empties
            // the box, and focuses it after a delay handled by My.SetControlFocusDelay.
            Password = pw;
            pwShortcut = sc;
            gPW.Visibility = Visibility.Visible;
            gMain.Visibility = System.Windows.Visibility.Collapsed;
            lbPWMsg.Visibility = System.Windows.Visibility.Collapsed;
            pbPW.Password = "";
            // The focus is set with a delay, so the password box gets it after the control has had
            // time to appear.
            VStart.Common.My.SetControlFocusDelay(pbPW, 200);
        }

        /// <summary>
        /// Shows the list and hides the password panel without checking anything and without
        /// touching pwShortcut.
        /// </summary>
        public void SetNoPWMode()
        {
            gPW.Visibility = Visibility.Collapsed;
            gMain.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Created once by LoadIconSync and cancelled by UserControl_Unloaded.
        /// </summary>
        BackgroundWorker bkWorker;
        /// <summary>
        /// Starts the icon worker only on the first call; later calls do nothing, because the
        /// running loop already picks up any new IconBuf entries.
        /// </summary>
        public void LoadIconSync()
        {
            if (bkWorker == null) {
                bkWorker = new BackgroundWorker();
                bkWorker.WorkerSupportsCancellation = true;
                bkWorker.DoWork += BkWorker_DoWork;
                bkWorker.RunWorkerAsync();
            }                
        }

        /// <summary>
        /// Turns queued Shortcut icons into bitmaps off the UI thread in a loop, polling every 300
        /// ms until cancellation is requested.
        /// </summary>
        private void BkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Waits for UserControl_Loaded, checking every 300 ms, before it touches any item.
            while (!ready) {
                Thread.Sleep(300);
            }
            // Runs until UserControl_Unloaded cancels it.
            while (!bkWorker.CancellationPending)
            {
                // Any exception during a pass, for example from Items changing while the loop
                // walks it, is swallowed, and the whole pass runs again after the next 300 ms
                // sleep.
                try
                {
                    foreach (XListItem i in
                        Items)
                    {
                        // A non-null IconBuf marks an item whose icon is still pending; AddItem
                        // sets it only for shortcuts that are not folders.
                        if (i.IconBuf != null)
                        {
                            var bitmap = IconHelper.GetShortCutIcon(i.IconBuf);
                            // Freezing makes the bitmap read-only, so the UI thread can draw a
                            // bitmap that was built on this worker thread.
                            bitmap.Freeze();
                            // Cleared so the next pass does not convert the same item again.
                            i.IconBuf = null;
                            i.Icon = bitmap;
                            i.ReDrawIcon();
                            // A 25 ms pause between items spreads the icon work over time instead
                            // of doing it all at once.
                            Thread.Sleep(25);
                        }
                    }
                }
                catch
                {

                }
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Draws a folder item's composite icon; shortcuts that are not folders are ignored, and
        /// the result comes from a disk cache under My.DocDir("IconCache") where possible.
        /// </summary>
        public void LoadFolderSubIcons(XListItem item, Shortcut sc, bool rebuild)
        {
            if (sc.IsFolder)
            {
                string Path = "";
                BitmapSource bitmap = null;
                // All locked folders share one cached file named lock, so their child icons are
                // never shown.
                if (sc.Locked)
                {
                    // The lock image is built once and saved; after that it is read back from
                    // disk.
                    Path = System.IO.Path.Combine(VStart.Common.My.DocDir("IconCache"), "lock");
                    if (File.Exists(Path))
                    {
                        bitmap = IconHelper.GetPictureImage(Path);
                    }
                    else {
                        bitmap = GetLockImage();
                        VStart.Controller.IconHelper.SaveBitmapImage(bitmap, Path);
                    }
                        
                }
                else
                {
                    // Unlocked folders are cached per shortcut ID, and rebuild forces a fresh
                    // composite even when the cached file exists.
                    Path = System.IO.Path.Combine(VStart.Common.My.DocDir("IconCache"), sc.ID.ToString());
                    // The cache file is only read when it exists and rebuild is false.
                    if (File.Exists(Path)&&!rebuild)
                    {
                        bitmap = IconHelper.GetPictureImage(Path);
                    }
                    else
                    {
                        // Icons
                        var Icons = new System.Collections.Generic.List<BitmapImage>();
                        // Collects at most the first four child icons. The break comes after the
                        // add at Index 3, so indexes 0 to 3 are kept; with only two children, just
                        // two are used.
                        for (int Index = 0; Index < sc.Count; Index++)
                        {
                            Icons.Add(IconHelper.GetShortCutIcon(sc[Index]));
                            if (Index >= 3)
                            {
                                break;
                            }
                        }
                        // The combined image is saved under the shortcut ID so later calls without
                        // rebuild can read it from disk.
                        bitmap = CombinationICON(Icons);
                        VStart.Controller.IconHelper.SaveBitmapImage(bitmap, Path);
                    }
                }
                // Draws the bitmap straight onto the item; the item's stored icon is not changed.
                item.ReDrawIcon(bitmap);

            }
        }

        /// <summary>
        /// Draws the lock image over the centre of the base folder image, with an offset of one
        /// quarter of IconSize and a size of half of it.
        /// </summary>
        private BitmapSource GetLockImage() {
            // With IconSize 48, quarter is 12, so the lock goes at (12,12) and measures 24 by 24.
            var quarter = IconSize / 4;
            BitmapSource folder = My.Image("folder" + (Config.IconSize * 16 + 32).ToString());
            var lck = My.Image("lock");
            folder.Freeze();
            lck.Freeze();
            // JoinImage returns a new image, which replaces folder.
            folder = IconHelper.JoinImage(folder, lck, quarter, quarter, quarter * 2, quarter * 2);
            return folder;
        }

        /// <summary>
        /// 合并图片
        /// </summary>
        /// <param name="Icons"></param>
        /// <returns></returns>
        private BitmapSource CombinationICON(System.Collections.Generic.List<BitmapImage> Icons)
        {
            // Builds a 2 by 2 grid on the folder image. With IconSize 48, W1 is 24 and W2 is 18,
            // so the cells are 18 by 18 at (5,5), (25,5), (5,25) and (25,25).
            var W1 = IconSize / 2;
            var W2 = W1 - 6;
            // The base image name depends on the Config.IconSize setting, which is separate from
            // this control's IconSize property used for the grid.
            BitmapSource folder = My.Image("folder" + (Config.IconSize * 16 + 32).ToString());
            folder.Freeze();
            // Each slot is filled only when enough icons exist, so an empty folder returns the
            // bare folder image.
            if (Icons.Count > 0)
            {
                Icons[0].Freeze();
                folder = IconHelper.JoinImage(folder, Icons[0], 5, 5, W2, W2);
            }
            if (Icons.Count > 1)
            {
                Icons[1].Freeze();
                folder = IconHelper.JoinImage(folder, Icons[1], W1 + 1, 5, W2, W2);
            }
            if (Icons.Count > 2)
            {
                Icons[2].Freeze();
                folder = IconHelper.JoinImage(folder, Icons[2], 5, W1 + 1, W2, W2);
            }
            if (Icons.Count > 3)
            {
                Icons[3].Freeze();
                folder = IconHelper.JoinImage(folder, Icons[3], W1 + 1, W1 + 1, W2, W2);
            }
            return folder;
        }

        /// <summary>
        /// 列表大小改变事件
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // SizeChanged can fire before Loaded, while pageInfo and the timers do not exist yet,
            // so layout waits for ready.
            if (ready)
            {
                ListSizeChanged();
            }
        }

        /// <summary>
        /// 窗口控件关闭销毁
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the icon worker loop. If LoadIconSync never ran, bkWorker is null and the
            // exception that follows is swallowed.
            try {
                bkWorker.CancelAsync();
                bkWorker.Dispose();
            }
            catch {

            }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 所有项进入文字编辑
        /// </summary>
        public void GoEdit()
        {
            // Passes the edit request to every item; each XListItem decides for itself how to
            // enter edit mode.
            foreach (XListItem item in Items)
            {
                item.GoEdit();
            }
        }

        /// <summary>
        /// 设置背景右键菜单
        /// </summary>
        public void SetBackMenu(ContextMenu menu)
        {
            pOut2.ContextMenu = menu;
        }

        /// <summary>
        /// 获取背景右键菜单
        /// </summary>
        public ContextMenu GetBackMenu()
        {
            return pOut2.ContextMenu;
        }

        /// <summary>
        /// 清除所有项
        /// </summary>
        public void Clear()
        {
            // An empty list returns at once, skipping layout and the page reset.
            if (Items.Count == 0)
            {
                return;
            }
            // Both the list and the canvas children are emptied, so Items and pMain stay in step.
            Items.Clear();
            pMain.Children.Clear();
            Layout();
            // After clearing, PageCount is 1, so the view jumps to the first page without
            // animation.
            GoPage(1, false);
        }

        /// <summary>
        /// 移除指定项
        /// </summary>
        public void Remove(int index)
        {
            // The control is taken off the canvas before its list entry is dropped, while
            // Items[index] still points to it.
            pMain.Children.Remove(Items[index]);
            Items.RemoveAt(index);
            // Renumbers every item so that Index again equals the position in Items; the positions
            // on screen change only at the next Layout.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Index = i;
            }
        }

        /// <summary>
        /// 批量移除项
        /// </summary>
        public void Remove(List<int> indexs)
        {
            // Sorts the caller's list in place and then removes from the highest index down, so
            // earlier indexes stay valid: [5,2] becomes [2,5], and 5 is removed before 2.
            indexs.Sort();
            // Removing from the end backwards means each RemoveAt does not shift any index still
            // waiting to be removed.
            for (int i = indexs.Count - 1; i >= 0; i--)
            {
                pMain.Children.Remove(Items[indexs[i]]);
                Items.RemoveAt(indexs[i]);
            }
            // Afterwards Index is made contiguous again, from 0 to Count-1.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Index = i;
            }
        }

        /// <summary>
        /// 激活指定项，必要时翻到所在页
        /// </summary>
        public void Active(int Index)
        {
            // Deactivates the previously active item first, but only when ActiveIndex still falls
            // inside Items.
            if (ActiveIndex >= 0 && ActiveIndex < Items.Count)
            {
                NoActive(ActiveIndex);
            }
            ActiveIndex = Index;
            // Jumps forward when the target lies beyond the current page. With PageSize 8 on page
            // 1, Index 10 satisfies 10 >= 8 and goes to page 10/8+1 = 2.
            if (ActiveIndex >= pageInfo.PageSize * PageIndex && PageIndex < PageCount)
            {
                int page = ActiveIndex / pageInfo.PageSize + 1;
                GoPage(page, true);
            }
            // Jumps back when the target lies before the current page. With PageSize 8 on page 3,
            // Index 5 is below 16 and goes to page 5/8+1 = 1.
            if (ActiveIndex < pageInfo.PageSize * (PageIndex - 1) && PageIndex > 0)
            {
                int page = ActiveIndex / pageInfo.PageSize + 1;
                GoPage(page, true);
            }
            // Index must be a valid position in Items, since it is used here without a range
            // check.
            Items[Index].Active();
        }

        /// <summary>
        /// 取消当前激活项
        /// </summary>
        public void NoActive()
        {
            // Any exception from an out-of-range ActiveIndex, such as -1 after an earlier
            // deactivation, is swallowed.
            try
            {
                NoActive(ActiveIndex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 取消指定项的激活状态
        /// </summary>
        public void NoActive(int Index)
        {
            // ActiveIndex is reset before the item is told, so it reads -1 even if Items[Index]
            // throws.
            ActiveIndex = -1;
            Items[Index].NoActive();
        }

        /// <summary>
        /// 添加项并重新布局
        /// </summary>
        public XListItem AddItem(string text, Shortcut iconBuf, ContextMenu menu)
        {
            return AddItem(text, iconBuf, menu, true);
        }

        /// <summary>
        /// 添加项，layout为false时先隐藏，稍后统一布局
        /// </summary>
        public XListItem AddItem(string text, Shortcut iconBuf, ContextMenu menu, bool layout)
        {
            // Folder icons are built at once, while other shortcuts start with no icon and are
            // queued through IconBuf for the background worker.
            XListItem item = new XListItem(text, iconBuf.IsFolder ? IconHelper.GetShortCutIcon(iconBuf) : null, this);
            if (!iconBuf.IsFolder)
            {
                item.IconBuf = iconBuf;
            }
            // The new item goes at the end, so its index is the count before the add.
            int index = Items.Count;
            item.ParentList = this;
            item.Name = "XListItem" + index.ToString();
            item.Index = index;
            item.IconClick += Item_IconClick;
            item.IconDoubleClick += Item_IconDoubleClick;
            item.SetIconMenu(menu);
            Items.Add(item);
            pMain.Children.Add(item);
            // Pass false while adding many items, then call Layout once; Layout makes every item
            // visible again.
            if (layout)
            {
                Layout();
            }
            else
            {
                // Hidden until the next Layout gives it a position, so it does not flash at the
                // canvas origin.
                item.Visibility = Visibility.Collapsed;
            }
            return item;
        }

        /// <summary>
        /// 在指定项的左边或右边插入项
        /// </summary>
        public XListItem InsertItem(XListItem item, bool isRight, string text, BitmapImage icon, ContextMenu menu)
        {
            // If item is not found in Items, index stays 0 and the new item goes at position 0 or
            // 1.
            int index = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if (object.ReferenceEquals(Items[i], item))
                {
                    index = i;
                    break;
                }
            }
            // Unlike AddItem, the icon is given directly here and nothing is queued for the icon
            // worker.
            XListItem newItem = new XListItem(text, icon, this);
            newItem.ParentList = this;
            newItem.Name = "XListItem" + index.ToString();
            newItem.Index = index;
            newItem.IconClick += Item_IconClick;
            newItem.IconDoubleClick += Item_IconDoubleClick;
            newItem.SetIconMenu(menu);
            // Putting the item at index + 1 places it right after item, and index puts it in
            // item's old slot.
            Items.Insert(isRight ? index + 1 : index, newItem);
            // Order among canvas children does not matter, because Layout places each item by its
            // index in Items through Canvas.SetLeft and SetTop.
            pMain.Children.Add(newItem);
            // Every Index and Name after the insertion point has moved by one, so all are
            // renumbered.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Index = i;
                Items[i].Name = "XListItem" + i.ToString();
            }
            // Re-layout is needed because every item after the insertion point shifts one cell
            // over.
            Layout();
            return newItem;
        }

        /// <summary>
        /// 修改指定项的文字和图标
        /// </summary>
        public void EditItem(int index, string text, BitmapImage icon)
        {
            // index must be valid. The item redraws itself right away, and no layout is needed
            // since its size and cell stay the same.
            XListItem item = Items[index];
            item.Text = text;
            item.Icon = icon;
            item.ReDrawItem();
        }

        /// <summary>
        /// 窗口大小引起的XList大小改变
        /// </summary>
        public void ListSizeChanged()
        {
            // Layout first rebuilds pageInfo, which the margin math below needs.
            Layout();
            double pixesWidth = this.ActualWidth;
            // The width of the visible columns: XCount whole items side by side.
            double XWidth = pageInfo.XCount * ItemWidth;
            // Trims pOut to exactly XCount columns, starting 16 px in. With ActualWidth 450,
            // XCount 4 and ItemWidth 100, the right margin is 450-16-400 = 34.
            pOut.Margin = new Thickness(16, 0, pixesWidth - 16 - XWidth, 20);
            // In single-line mode each item is stretched to pOut's new width.
            if (SingleLineMode)
            {
                foreach (XListItem item in Items)
                {
                    item.Width = pOut.ActualWidth;
                }
            }
            // A resize can shrink PageCount below the current page; the view then returns to page
            // 1, and otherwise it re-aligns the current page to the new page width.
            if (PageIndex > PageCount)
            {
                GoPage(1, false);
            }
            else
            {
                GoPage(PageIndex, false);
            }
        }

        /// <summary>
        /// 重新计算页信息
        /// </summary>
        private void GetPageInfo()
        {
            // 视图所能支持的字段数目
            int Xcount = (int)Math.Floor((this.ActualWidth - 32) / ItemWidth);

            // 视图容纳的Y记录
            int Ycount = (int)Math.Floor(pOut.ActualHeight / ItemHeight);

            // At least one column and one row are always kept, so PageSize is never 0 and the
            // divisions in Layout stay safe.
            Xcount = (Xcount == 0) ? 1 : Xcount;
            Ycount = (Ycount == 0) ? 1 : Ycount;

            // For example, ActualWidth 450 with ItemWidth 100 gives floor(418/100) = 4 columns,
            // and pOut height 300 with ItemHeight 110 gives 2 rows, so p is 8.
            int p = Xcount * Ycount;

            // 记录集
            pageInfo = new PageInfo
            {
                PageSize = p,
                XCount = Xcount,
                YCount = Ycount,

            };
            // Ceiling division: 17 items on pages of 8 give floor(16/8)+1 = 3. With 0 items,
            // floor(-1/8) is -1, which gives 0, and the check below raises that to 1.
            PageCount = (int)Math.Floor((double)(Items.Count - 1) / (double)p) + 1;
            // Ensures there is always at least one page, even when the list is empty.
            if (PageCount <= 0)
            {
                PageCount = 1;
            }
        }

        /// <summary>
        /// 列表布局
        /// </summary>
        public void Layout()
        {
            // 重新计算分页信息
            GetPageInfo();

            // 绘制页码
            DrawPage();

            // 获取分页信息快捷引用
            var p = pageInfo;

            // 循环设置XListItem的大小、位置
            for (int Index = 0; Index <= Items.Count - 1; Index++)
            {
                // 引用当前XListItem
                XListItem item = Items[Index];

                //设置item为显示状态
                item.Visibility = System.Windows.Visibility.Visible;

                // 计算当前XListItem所在的页码
                int Page = (int)Math.Floor((double)(Index / p.PageSize));

                // 计算当前XListItem的坐标
                double Left = Page * p.XCount * ItemWidth;
                // Pages are laid side by side on the canvas. With PageSize 12, XCount 4 and
                // ItemWidth 100, Index 13 is on page 1 with Left 400 and slot 1, so x = 400 +
                // 1*100 = 500.
                double xsize = Left + ((Index - Page * p.PageSize) % p.XCount) * ItemWidth;
                // The row within the page comes from integer division of the slot by XCount; slot
                // 1 with XCount 4 is row 0, so y is 0.
                double ysize = (Index - Page * p.PageSize) / p.XCount * ItemHeight;

                // 设置当前XListItem
                Canvas.SetLeft(item, xsize);
                // Every item is placed again on each Layout, which is why AddItem and InsertItem
                // can leave canvas child order as it is.
                Canvas.SetTop(item, ysize);

            }

            // 重设当前页
            if (PageIndex > PageCount)
            {
                // When items were removed and the current page no longer exists, the view moves to
                // the last remaining page.
                GoPage(PageCount, false);
            }
        }

        /// <summary>
        /// Remember the page state drawn last, so DrawPage can skip rebuilding the buttons when
        /// neither number has changed.
        /// </summary>
        int drawnPageCount = -1, drawnPageIndex = -1;

        /// <summary>
        /// 绘制页码
        /// </summary>
        private void DrawPage()
        {
            // Skips the rebuild when neither PageCount nor PageIndex has changed since the last
            // draw.
            if (drawnPageCount == PageCount && drawnPageIndex == PageIndex)
            {
                return;
            }
            drawnPageCount = PageCount;
            drawnPageIndex = PageIndex;
            pPage.Children.Clear();
            // Up to 10 pages are all shown as buttons; more pages than that are shown in a
            // shortened form.
            if (PageCount <= 10)
            {
                for (int i = 1; i <= PageCount; i++)
                {
                    AddPage(i);
                }
            }
            else
            {
                // Always shows pages 1 to 5. With 20 pages on page 9, the strip is 1-5, more, 9,
                // more, 20; on page 3 it is 1-5, more, 20.
                for (int i = 1; i <= 5; i++)
                {
                    AddPage(i);
                }
                // A current page beyond 6 is cut off from the first five by a more marker.
                if (PageIndex > 6)
                {
                    AddMore();
                    AddPage(PageIndex);
                }
                // Page 6 directly follows page 5, so no marker is needed before it.
                if (PageIndex == 6)
                {
                    AddPage(PageIndex);
                }

                // A gap remains before the last page unless the current page is the last page or
                // the one just before it; on page 19 of 20 the strip is 1-5, more, 19, 20.
                if (PageIndex < PageCount - 1)
                {
                    AddMore();
                }
                // The last page button is added here unless the current page already added it.
                if (PageIndex < PageCount)
                {
                    AddPage(PageCount);
                }
            }
        }

        /// <summary>
        /// Adds the image that marks pages left out of the strip.
        /// </summary>
        private void AddMore()
        {
            var img = new System.Windows.Controls.Image()
            {
                Width = 24,
                Height = 16,
                Source = My.Image("more"),
            };
            pPage.Children.Add(img);
        }

        /// <summary>
        /// Adds one page button. The current page uses the page_select image and keeps the default
        /// cursor, and the other pages show a hand cursor.
        /// </summary>
        private void AddPage(int i)
        {
            var page = new XImage()
            {
                Width = 20,
                Height = 16,
                ImageUrl = PageIndex == i ? "page_select" : "page",
            };
            // Only pages other than the current one get the hand cursor.
            if (PageIndex != i)
            {
                page.Cursor = Cursors.Hand;
            }
            page.ToolTip = i.ToString();
            // Buttons take part in drag and drop only when the list does.
            page.AllowDrop = AllowDropMe;
            // DragEnter uses the same handler as Click, so dragging over a page number jumps to
            // that page during the drag.
            page.DragEnter += GoPageButton_Click;
            page.Click += GoPageButton_Click;
            // GoPageButton_Click reads the target page number back from Tag.
            page.Tag = i;
            pPage.Children.Add(page);
        }

        #endregion

        #region 批量选择

        /// <summary>
        /// 所有被选中的XListItem
        /// </summary>
        public List<XListItem> SelectedItems
        {
            // Builds a new list on each call, so callers may change selection while looping over
            // the result.
            get
            {
                var items = new List<XListItem>();
                foreach (XListItem item in Items)
                {
                    if (item.Selected)
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// 清除所选
        /// </summary>
        public void ClearAllSelected()
        {
            // Loops over a snapshot, so clearing Selected inside the loop does not disturb the
            // enumeration.
            foreach (XListItem item in SelectedItems)
            {
                item.Selected = false;
            }
            // -1 means there is no earlier item for the next batch selection to continue from.
            LastSelectedIndex = -1;
        }

        /// <summary>
        /// 选中所有
        /// </summary>
        public void SelectAll()
        {
            // LastSelectedIndex is left unchanged here.
            foreach (XListItem item in Items)
            {
                item.Selected = true;
            }
        }

        #endregion

        #region 分页

        /// <summary>
        /// 底部分页按钮点击事件
        /// </summary>
        private void GoPageButton_Click(object sender, RoutedEventArgs e)
        {
            // Used by both Click and DragEnter on the page buttons; the sender is expected to be
            // an XImage whose Tag holds the page number.
            XImage img = sender as XImage;
            GoPage((int)img.Tag, true);
        }

        /// <summary>
        /// XList翻页
        /// </summary>
        /// <param name="Index">目标页</param>
        /// <param name="animation">是否开启动画</param>
        public void GoPage(int Index, bool animation)
        {
            // PageIndex is set first, so DrawPage below highlights the new page.
            PageIndex = Index;
            // Page n shows when pMain moves left by n-1 page widths. With XCount 4 and ItemWidth
            // 100, page 3 gives a left margin of -800, which matches Layout's Left for page index
            // 2.
            Thickness to = new Thickness(-(PageIndex - 1) * (pageInfo.XCount * ItemWidth), 0, 0, 0);
            // The animated path passes 0.3 to My.GetThicknessAnimation, and the direct path sets
            // Margin at once.
            if (animation)
            {
                var a = My.GetThicknessAnimation(pMain.Margin, to, 0.3, pMain, new PropertyPath("Margin"));
                // On completion the animation is removed from Margin and the final value is set
                // directly, so later direct Margin changes are not held back by the finished
                // animation.
                a.Completed += (ss,ee)=>
                {
                    // Passing null to BeginAnimation removes the animation from the property.
                    pMain.BeginAnimation(Canvas.MarginProperty, null);
                    pMain.Margin = to;
                };
                a.Begin();
            }
            else
            {
                // Used for resizes and resets, where the page should appear in place at once.
                pMain.Margin = to;
            }
            // Rebuilds the page strip; DrawPage itself returns early when nothing has changed.
            DrawPage();
        }
        #endregion

        #region 鼠标拖拽移动

        /// <summary>
        /// 鼠标移动过程事件，拖动XList
        /// </summary>
        bool isMouseDown;
        /// <summary>
        /// The press position in gRoot coordinates and pMain's margin at that moment; together they
        /// turn pointer movement into a new margin.
        /// </summary>
        Point mouseDownPoint;
        Thickness mouseDownMargin;
        DateTime mouseDownTime;
        /// <summary>
        /// While the left button is held, pMain follows the pointer horizontally from where it was
        /// pressed, and a 0 is passed where GoPage passes 0.3.
        /// </summary>
        private void pOut_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                // The position is taken relative to gRoot, the same element used in
                // pOut_MouseDown, so the two points can be compared.
                var point = e.GetPosition(gRoot);
                // Only the left margin moves; the swipe never shifts the content vertically.
                var to = new Thickness(mouseDownMargin.Left + (point.X - mouseDownPoint.X), 0, 0, 0);
                var s = My.GetThicknessAnimation(pMain.Margin, to, 0, pMain, new PropertyPath("Margin"));
                s.Begin();
            }
        }

        /// <summary>
        /// XList容器鼠标按下事件
        /// </summary>
        private void pOut_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a swipe.
            if (e.ChangedButton == MouseButton.Left)
            {
                isMouseDown = true;
                mouseDownPoint = e.GetPosition(gRoot);
                // The margin at the moment of the press is the base the drag offset is added to.
                mouseDownMargin = pMain.Margin;
                mouseDownTime = DateTime.Now;
            }
        }

        /// <summary>
        /// XList容器鼠标释放事件
        /// </summary>
        private void pOut_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Turns the drag into a page change or snaps back, and in every case ends the drag
            // state.
            if (isMouseDown)
            {
                var point = e.GetPosition(gRoot);
                TimeSpan span = DateTime.Now - mouseDownTime;
                double offset = Math.Abs(point.X - mouseDownPoint.X);
                // A swipe counts when it moves at least half of pOut's width, or at least 10 px in
                // under 300 ms; && binds tighter than ||. On an 800 px pOut, a 400 px slow drag or
                // a 15 px flick in 200 ms both turn the page.
                if (offset >= pOut.ActualWidth / 2 || offset >= 10 && span.TotalMilliseconds < 300)
                {
                    // Moving right goes back a page and moving left goes forward, each stopped at
                    // the first or last page.
                    if (point.X - mouseDownPoint.X > 0 && PageIndex > 1)
                    {
                        PageIndex--;
                    }
                    if (point.X - mouseDownPoint.X < 0 && PageIndex < PageCount)
                    {
                        PageIndex++;
                    }
                }
                else
                {
                    // A short or slow move counts as a click on the background and clears the
                    // selection.
                    ClearAllSelected();
                }
                // Always animates to the chosen page, which also snaps pMain back when the page
                // did not change.
                GoPage(PageIndex, true);
                isMouseDown = false;
            }
        }

        /// <summary>
        /// 鼠标移出XList区域释放按下事件
        /// </summary>
        private void pOut_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving pOut with the button still down ends the drag and snaps back to the current
            // page without turning it.
            if (isMouseDown)
            {
                isMouseDown = false;
                GoPage(PageIndex, true);
            }
        }

        /// <summary>
        /// XList容器Drop事件，放到背景上
        /// </summary>
        private void pOut_Drop(object sender, DragEventArgs e)
        {
            // Handled stops the event bubbling further; the drop is reported as going to the
            // background, with Index 0.
            e.Handled = true;
            this.RaiseEndDrop(0, XListItem.DropWhich.Back, e.Data);
        }

        /// <summary>
        /// 外层容器DragEnter事件
        /// </summary>
        private void pOut2_DragEnter(object sender, DragEventArgs e)
        {
            // Marks DragEnter as handled on the outer container so it stops bubbling there.
            e.Handled = true;
        }
        #endregion

        #region MouseHover翻页
        /// <summary>
        /// Steps forward one page per timer tick while a drag stays on the right edge, and stops at
        /// the last page.
        /// </summary>
        private void MouseHoverRight_Tick(object sender, EventArgs e)
        {
            // The timer keeps running on the last page, but ticks do nothing once there is no next
            // page.
            if (PageIndex < PageCount) GoPage(PageIndex + 1, true);
        }

        /// <summary>
        /// Steps back one page per tick while a drag stays on the left edge, and stops at page 1.
        /// </summary>
        private void MouseHoverLeft_Tick(object sender, EventArgs e)
        {
            if (PageIndex > 1) GoPage(PageIndex - 1, true);
        }


        /// <summary>
        /// 鼠标左边边界Dragenter事件
        /// </summary>
        private void bLeft_DragEnter(object sender, DragEventArgs e)
        {
            // Lights the strip with translucent white and starts the repeating page turn;
            // DragLeave or Drop clears both.
            bLeft.Background = new SolidColorBrush(Color.FromArgb(0x32, 0xFF, 0xFF, 0xFF));
            // The first page turn comes one 500 ms interval after entering, not at once.
            mouseHoverLeft.Start();
        }

        /// <summary>
        /// 鼠标左边边界Dragleave事件
        /// </summary>
        private void bLeft_DragLeave(object sender, DragEventArgs e)
        {
            bLeft.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
            // Stopping the timer ends the automatic paging; the drop and leave handlers for the
            // same edge undo the highlight in the same way.
            mouseHoverLeft.Stop();
        }

        /// <summary>
        /// 鼠标左边边界Drop事件
        /// </summary>
        private void bLeft_Drop(object sender, DragEventArgs e)
        {
            bLeft.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
            mouseHoverLeft.Stop();
        }

        /// <summary>
        /// 鼠标右边边界Dragenter事件
        /// </summary>
        private void bRight_DragEnter(object sender, DragEventArgs e)
        {
            bRight.Background = new SolidColorBrush(Color.FromArgb(0x32, 0xFF, 0xFF, 0xFF));
            mouseHoverRight.Start();
        }

        /// <summary>
        /// 鼠标右边边界Dragleacve事件
        /// </summary>
        private void bRight_DragLeave(object sender, DragEventArgs e)
        {
            bRight.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
            mouseHoverRight.Stop();
        }

        /// <summary>
        /// 鼠标右边边界Drop事件
        /// </summary>
        private void bRight_Drop(object sender, DragEventArgs e)
        {
            bRight.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
            mouseHoverRight.Stop();
        }

        /// <summary>
        /// 鼠标左边边界MouseEnter事件
        /// </summary>
        private void bLeft_MouseEnter(object sender, MouseEventArgs e)
        {
            bLeft.Background = new SolidColorBrush(Color.FromArgb(0x32, 0xFF, 0xFF, 0xFF));
        }

        /// <summary>
        /// 鼠标左边边界MouseLeave事件
        /// </summary>
        private void bLeft_MouseLeave(object sender, MouseEventArgs e)
        {
            bLeft.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
        }

        /// <summary>
        /// 鼠标右边边界MouseEnter事件
        /// </summary>
        private void bRight_MouseEnter(object sender, MouseEventArgs e)
        {
            bRight.Background = new SolidColorBrush(Color.FromArgb(0x32, 0xFF, 0xFF, 0xFF));
        }

        /// <summary>
        /// 鼠标右边边界MouseLeave事件
        /// </summary>
        private void bRight_MouseLeave(object sender, MouseEventArgs e)
        {
            bRight.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
        }

        /// <summary>
        /// 鼠标左边边界鼠标按下事件
        /// </summary>
        private void bLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left click on an edge strip turns one page, and the page range is checked here.
            if (e.ChangedButton == MouseButton.Left && PageIndex > 1)
            {
                GoPage(PageIndex - 1, true);
            }
        }

        /// <summary>
        /// 鼠标右边边界鼠标按下事件
        /// </summary>
        private void bRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && PageIndex < PageCount)
            {
                GoPage(PageIndex + 1, true);
            }
        }
        #endregion

        #region 密码验证
        /// <summary>
        /// 隐藏警告栏
        /// </summary>
        private void pbPW_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Hides the error message as soon as the user starts typing again.
            lbPWMsg.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 验证按钮点击事件
        /// </summary>
        private void btPW_Click(object sender, RoutedEventArgs e)
        {
            // An empty box just focuses the input again, without showing an error.
            if (string.IsNullOrEmpty(pbPW.Password))
            {
                pbPW.Focus();
                return;
            }
            // Only the My.MD5 result of the typed text is compared, so Password must be stored in
            // the same form.
            string MD5PW = VStart.Common.My.MD5(pbPW.Password);
            // Equals is case-sensitive, so the hash case has to match the stored value exactly.
            if (MD5PW.Equals(Password))
            {
                gPW.Visibility = System.Windows.Visibility.Collapsed;
                gMain.Visibility = System.Windows.Visibility.Visible;
                // Records on the shortcut that it has been unlocked; pwShortcut is the one passed
                // to SetPWMode.
                pwShortcut.IsPWOpen = true;
            }
            else {
                // A wrong password clears the box, focuses it again and shows the message until
                // the next keystroke.
                pbPW.Password = "";
                pbPW.Focus();
                lbPWMsg.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 密码框命令绑定的CanExecute事件，禁用该命令
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Whatever command the markup binds here is always disabled, and Handled stops the
            // query going further.
            e.CanExecute = false;
            e.Handled = true;
        }

        /// <summary>
        /// Lets the host focus the password box at once, without the delay SetPWMode uses.
        /// </summary>
        public void SetPWFocus()
        {
            pbPW.Focus();
        }
        #endregion

       /// <summary>
       /// Reports a drop on pMain as a background drop with Index 0, like pOut_Drop, but leaves the
       /// event unhandled so it keeps bubbling.
       /// </summary>
       private void pM_Drop(object sender, DragEventArgs e)
        {
            this.RaiseEndDrop(0, XListItem.DropWhich.Back, e.Data);
        }
    }
}
