/*
 * Draws a horizontal strip of tabs on the pMain canvas from the Tabs list, and turns mouse,
 * keyboard and drag input into routed events for the host. Layout is the central step: it discards
 * every child element and rebuilds, for each tab, a text block, an optional icon and a background
 * border, each named and tagged with its list index. It then appends the add button and records
 * the total width in fw. Selection lives in curindex, and clicks, drag hovering and the Select
 * methods change it and rebuild. When fw exceeds the control's width, the strip scrolls by
 * shifting pMain's left margin through the arrow buttons, their repeat timers or DisplayCurTab.
 */
namespace VStart.UControl{//页签控件
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Windows.Ink;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Animation;
    using VStart.Common;
    public partial class XTab:UserControl{
        /// <summary>
        /// 页签实体类
        /// </summary>
        public class TabItem{
            private string text;
            /// <summary>
            /// 用于显示的标题
            /// </summary>
            public string Text{
                get{
                    return this.text;
                }
                set{
                    this.text=value;
                }
            }
            /// <summary>
            /// Layout treats an empty value, or one starting with a backslash, as no icon. Any
            /// other value is a base name loaded from Icon\Class under the app path, using the _S
            /// file variant for the selected tab.
            /// </summary>
            private string icon;
            /// <summary>
            /// 图标文件路径
            /// </summary>
            public string Icon{
                get{
                    return this.icon;
                }
                set{
                    this.icon=value;
                }
            }
            /// <summary>
            /// Layout gives a hidden title zero width and hides its text block, so the tab is only
            /// padding plus icon.
            /// </summary>
            private bool hideText;
            /// <summary>
            /// 是否隐藏标题文字，由于兼容性问题，请尽量使用本属性隐藏标题
            /// </summary>
            public bool HideText{
                get{
                    return hideText;
                }
                set{
                    this.hideText=value;
                }
            }
            /// <summary>
            /// Nothing in this control reads this value; it only travels with the tab for the host.
            /// </summary>
            private object tag;
            /// <summary>
            /// 自定义的数据对象
            /// </summary>
            public object Tag{
                get{
                    return tag;
                }
                set{
                    this.tag=value;
                }
            }
            /// <summary>
            /// 生成空的页签
            /// </summary>
            public TabItem(){
            }
            /// <summary>
            /// 生成页签
            /// </summary>
            /// <param name="Text">显示出的标题</param>
            /// <param name="Icon">图标文件路径</param>
            public TabItem(string Text, string Icon){
                this.Text=Text;
                this.Icon=Icon;
            }
        }
        /// <summary>
        /// Added on both sides of each tab's content, so a tab is 32 pixels wider than its text and
        /// icon.
        /// </summary>
        private readonly double padding=16;//横
        private readonly double IconSize=18;//竖
        /// <summary>
        /// Titles measured wider than this are fixed at this width with a trailing ellipsis.
        /// </summary>
        private readonly double maxw=100;//最大宽度
        /// <summary>
        /// Selected tab index, with -1 meaning none; Layout compares each tab's index against it to
        /// pick the selected styling.
        /// </summary>
        private int curindex=-1;
        /// <summary>
        /// Raised after a completed click, by the SelectedIndex setter and by Select; SelectNoEvent
        /// does not raise it.
        /// </summary>
        public static readonly RoutedEvent TabClickRoutedEvent=
            EventManager.RegisterRoutedEvent(
                "TabClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XTab));
        /// <summary>
        /// 当点击页签时发生的路由事件
        /// </summary>
        public event RoutedEventHandler TabClick{
            add{AddHandler(TabClickRoutedEvent,value);}
            remove{RemoveHandler(TabClickRoutedEvent,value);}
        }
        /// <summary>
        /// Raised by OnAdd when the add button placed after the last tab is clicked.
        /// </summary>
        public static readonly RoutedEvent AddClickRoutedEvent=
            EventManager.RegisterRoutedEvent(
                "AddClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XTab));
        /// <summary>
        /// 当新建按钮被点击时发生的路由事件
        /// </summary>
        public event RoutedEventHandler AddClick{
            add{AddHandler(AddClickRoutedEvent,value);}
            remove{RemoveHandler(AddClickRoutedEvent,value);}
        }
        /// <summary>
        /// Raised by OkEdit only after a non-empty trimmed title has been stored in Tabs.
        /// </summary>
        public static readonly RoutedEvent TextEditRoutedEvent=
            EventManager.RegisterRoutedEvent(
                "TextEditRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XTab));
        /// <summary>
        /// Carries the index of the edited tab and the trimmed title that was stored for it.
        /// </summary>
        public class TextEditRoutedEventArgs:RoutedEventArgs{
            public TextEditRoutedEventArgs(RoutedEvent routedEvent,object source):
                base(routedEvent,source){
            }
            private int index;
            public int Index{
                get{
                    return this.index;
                }
                set{
                    this.index=value;
                }
            }
            private string newtext;
            public string NewText{
                get{
                    return newtext;
                }
                set{
                    newtext=value;
                }
            }
        }
        /// <summary>
        /// 当编辑控件确定的时候发生的事件，主要用在更新数据库
        /// </summary>
        public event RoutedEventHandler TextEdit{
            add{AddHandler(TextEditRoutedEvent,value);}
            remove{RemoveHandler(TextEditRoutedEvent,value);}
        }
        /// <summary>
        /// Raised on a double left click on a title, before the editor opens.
        /// </summary>
        public static readonly RoutedEvent TextEditingRoutedEvent=
            EventManager.RegisterRoutedEvent(
                "TextEditingRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XTab));
        /// <summary>
        /// A handler that sets Cancel to true keeps tb_MouseDown from calling StartEdit; the
        /// control resets it to false before raising.
        /// </summary>
        public class TextEditingRoutedEventArgs:RoutedEventArgs{
            public TextEditingRoutedEventArgs(RoutedEvent routedEvent,object source):
                base(routedEvent,source){
            }
            private int index;
            public int Index{
                get{
                    return this.index;
                }
                set{
                    this.index=value;
                }
            }
            private bool cancel;
            public bool Cancel{
                get{
                    return cancel;
                }
                set{
                    this.cancel=value;
                }
            }
        }
        /// <summary>
        /// 开始编辑一个页签
        /// </summary>
        public event RoutedEventHandler TextEditing{
            add{AddHandler(TextEditingRoutedEvent,value);}
            remove{RemoveHandler(TextEditingRoutedEvent,value);}
        }
        /// <summary>
        /// Raised by bOut_Drop when one tab is dropped on a different tab.
        /// </summary>
        public static readonly RoutedEvent MoveTabRoutedEvent=
            EventManager.RegisterRoutedEvent(
                "MoveTabRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XTab));
        /// <summary>
        /// OldIndex is the dragged tab, NewIndex the tab it was dropped on, and IsRight says
        /// whether it landed on that tab's right half. The control itself does not reorder Tabs in
        /// response.
        /// </summary>
        public class MoveTabRoutedEventArgs:RoutedEventArgs{
            public MoveTabRoutedEventArgs(RoutedEvent routedEvent,object source):
                base(routedEvent,source){
            }
            private int oldindex;
            /// <summary>
            /// 移动前的索引
            /// </summary>
            public int OldIndex{
                get{
                    return oldindex;
                }
                set{
                    oldindex=value;
                }
            }
            private int newindex;
            /// <summary>
            /// 移动后的索引
            /// </summary>
            public int NewIndex{
                get{
                    return newindex;
                }
                set{
                    this.newindex=value;
                }
            }
            private bool isright;
            /// <summary>
            /// 目标对象在拖入位置的右边
            /// </summary>
            public bool IsRight{
                get{
                    return isright;
                }
                set{
                    this.isright=value;
                }
            }
        }
        /// <summary>
        /// 拖动页签改变顺序
        /// </summary>
        public event RoutedEventHandler MoveTab{
            add{AddHandler(MoveTabRoutedEvent,value);}
            remove{RemoveHandler(MoveTabRoutedEvent,value);}
        }
        /// <summary>
        /// Tabs starts empty, and nothing is drawn until Layout runs, at the latest on Loaded.
        /// </summary>
        public XTab(){
            this.Tabs=new List<TabItem>();

            InitializeComponent();
        }
        /// <summary>
        /// Creates the three timers that the scroll and drag handlers start and stop, so those
        /// handlers depend on Loaded having run. It then draws the strip once pMain has a real
        /// height, since Layout centers elements vertically from pMain.ActualHeight.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e){
            {
                leftScrollTimer=new DispatcherTimer();
                leftScrollTimer.Interval=new TimeSpan(0,0,0,0,500);
                leftScrollTimer.Tick += leftScrollTimer_Tick;
            }
            {
                rightScrollTimer=new DispatcherTimer();
                // The 30 ms set here is replaced by 500 ms whenever a press or a drag-enter starts
                // this timer.
                rightScrollTimer.Interval=new TimeSpan(0,0,0,0,30);
                rightScrollTimer.Tick += rightScrollTimer_Tick;
            }
            {
                // Ticks every 600 ms while running; the check in hoverSelectTimer_Tick keeps
                // repeat ticks from selecting the same tab again.
                hoverSelectTimer=new DispatcherTimer();
                hoverSelectTimer.Interval=new TimeSpan(0,0,0,0,600);
                hoverSelectTimer.Tick+=new EventHandler(hoverSelectTimer_Tick);
            }
            this.Layout();
        }
        /// <summary>
        /// A position in this list is the index used by every named element, every Tag, curindex
        /// and every event argument.
        /// </summary>
        private List<TabItem> tabs;
        /// <summary>
        /// 获取页签列表，请勿直接修改底层数据
        /// </summary>
        public List<TabItem> Tabs{
            get{
                return this.tabs;
            }
            set{
                this.tabs=value;
            }
        }
        /// <summary>
        /// 页签被点击后设置的索引
        /// </summary>
        public int SelectedIndex{
            // Only a changed value does anything: it stores the index, rebuilds only when the
            // index is below Tabs.Count, and raises TabClick. It does not call DisplayCurTab, so a
            // tab outside the visible area stays scrolled away.
            get{
                return this.curindex;
            }
            set{
                if(this.curindex!=value){
                    this.curindex=value;
                    if(this.Tabs.Count>this.curindex){
                        this.Layout();//根据选择的索引重新构建页签
                    }
                    //触发页签被点击事件
                    this.RaiseEvent(new RoutedEventArgs(XTab.TabClickRoutedEvent,this));
                }
            }
        }
        /// <summary>
        /// 选择指定索引的页签，不触发页签被点击事件
        /// </summary>
        /// <param name="Index">页签索引</param>
        public void SelectNoEvent(int Index){
            //显示指定的页签
            this.curindex=Index;
            // Layout must run first, because DisplayCurTab looks up the new TabBack border and its
            // position, which exist only after the rebuild.
            this.Layout();//根据选择的索引重新构建页签
            this.DisplayCurTab();
        }
        /// <summary>
        /// 选择指定索引的页签，并且触发页签被点击事件
        /// </summary>
        /// <param name="Index">页签索引</param>
        public void Select(int Index){
            //显示指定的页签
            this.SelectNoEvent(Index);
            //触发页签被点击事件
            this.RaiseEvent(new RoutedEventArgs(XTab.TabClickRoutedEvent,this));
        }
        /// <summary>
        /// One instance is shared by every tab's text block and border; Layout detaches it from the
        /// old elements before discarding them.
        /// </summary>
        private ContextMenu cm;
        /// <summary>
        /// 页签列表的右键菜单
        /// </summary>
        public ContextMenu ItemMenu{
            get{
                return this.cm;
            }
            set{
                this.cm=value;
            }
        }
        /// <summary>
        /// Set by tb_ContextMenuOpening to the Tag of the element whose menu is opening, so menu
        /// handlers can tell which tab was right-clicked. It keeps that value after the menu
        /// closes.
        /// </summary>
        private int itemMenuOpenIndex=-1;
        public int ItemMenuOpenIndex{
            get{
                return itemMenuOpenIndex;
            }
            set{
                itemMenuOpenIndex=value;
            }
        }
        /// <summary>
        /// 添加一个元素
        /// </summary>
        /// <param name="item">页签元素</param>
        public void AddTab(TabItem item){
            // Every AddTab and AddTabs overload appends at the end and redraws, leaving curindex
            // unchanged.
            this.Tabs.Add(item);
            Layout();
        }
        /// <summary>
        /// 添加一个元素，指定文字
        /// </summary>
        /// <param name="Text">标题</param>
        public void AddTab(string Text){
            // An empty icon name makes Layout draw the tab without an icon.
            this.Tabs.Add(new TabItem(Text,""));
            Layout();
        }
        /// <summary>
        /// 添加一个元素，指定文字、默认图标
        /// </summary>
        /// <param name="Text">标题</param>
        public void AddTab(string Text, string Icon){
            this.Tabs.Add(new TabItem(Text,Icon));
            Layout();
        }
        /// <summary>
        /// 批量添加元素
        /// </summary>
        /// <param name="Texts">添加的文本列表</param>
        public void AddTabs(List<string> Texts){//添加，Texs包含文本的列表
            // All items are appended before a single Layout, rather than one rebuild per item.
            foreach(string s in Texts){
                this.Tabs.Add(new TabItem(s,""));
            }
            Layout();
        }
        /// <summary>
        /// 批量添加元素
        /// </summary>
        /// <param name="Items">添加的页签列表</param>
        public void AddTabs(List<TabItem> Items){
            foreach(TabItem i in Items){
                this.Tabs.Add(i);
            }
            Layout();
        }
        /// <summary>
        /// 批量添加元素，包括标题和图标
        /// </summary>
        /// <param name="Texts">添加的文本列表</param>
        /// <param name="Icons">添加的图标列表</param>
        public void AddTabs(List<string> Texts, List<string> Icons){//添加，Texts和Icons分别包含文本和图标(WPF图片)的列表
            // Icons is indexed in step with Texts, so it needs at least Texts.Count entries or the
            // list indexer throws partway, after some tabs were already added.
            for(int i=0;i<Texts.Count;i++){
                this.Tabs.Add(new TabItem(Texts[i],Icons[i]));
            }
            Layout();
        }
        /// <summary>
        /// 改变页签的索引
        /// </summary>
        /// <param name="OldIndex">原始索引</param>
        /// <param name="NewIndex">目标索引</param>
        public void Move(int OldIndex, int NewIndex){
            // NewIndex is an insertion position in the list as it was before the move, so a tab
            // moved right ends at NewIndex-1. NewIndex may equal Tabs.Count to move a tab to the
            // end.
            if(OldIndex==NewIndex)return;
            TabItem item=this.Tabs[OldIndex];
            // Inserting first shifts everything from NewIndex on by one, so when moving left the
            // original entry now sits at OldIndex+1. Example with A B C D and Move(3,1): the
            // insert gives A D B C D, and removing index 4 leaves A D B C.
            if(OldIndex>NewIndex){
                this.Tabs.Insert(NewIndex,item);
                this.Tabs.RemoveAt(OldIndex+1);
            }
            else
            {
                // Moving right, the insert lands after OldIndex, which stays in place. Example
                // with A B C D and Move(0,3): the insert gives A B C A D, and removing index 0
                // leaves B C A D, so A sits at 2.
                this.Tabs.Insert(NewIndex,item);
                this.Tabs.RemoveAt(OldIndex);
            }
            // The selection follows the same tab. With B selected at 1 in A B C D, Move(3,1) puts
            // D before it and curindex rises to 2. With C selected at 2, Move(0,3) takes A from
            // before it and curindex drops to 1.
            if(OldIndex==curindex){//如果OldIndex是当前索引，那么当前索引跟随移动
                curindex=OldIndex>NewIndex?NewIndex:NewIndex-1;
            }
            else if(OldIndex>curindex && NewIndex<=curindex){//如果OldIndex大于curindex，同时NewIndex小于等于index，那么当前索引增加
                curindex++;
            }
            else if(OldIndex<=curindex && NewIndex>curindex){//如果OldIndex小于等于curindex，同时NewIndex大于curindex，那么当前索引减少
                curindex--;
            }

            Layout();
        }
        /// <summary>
        /// 移除指定索引的元素
        /// </summary>
        /// <param name="Index">移除元素的索引</param>
        public void RemoveTab(int Index){
            // Whether the selected tab is being removed must be captured now, because the index
            // adjustment after RemoveAt changes curindex.
            bool removedSelected=this.curindex==Index;
            this.Tabs.RemoveAt(Index);
            // A tab removed left of the selected one moves the selection's index down with it.
            if(Index<this.curindex) this.curindex--;
            Layout();
            // curindex goes to -1 first so the SelectedIndex setter always sees a change, even
            // when the removed tab was at 0. The setter then selects the first tab, rebuilds if
            // any tab is left, and raises TabClick even when the list is now empty.
            if(removedSelected){
                this.curindex=-1;
                this.SelectedIndex=0;
            }
        }
        /// <summary>
        /// 编辑指定索引的元素标题
        /// </summary>
        /// <param name="Index">指定索引</param>
        /// <param name="NewText">新的标题文字</param>
        public void EditTab(int Index,string NewText){//编辑指定元素的文本
            // Changes only the stored title and redraws; unlike OkEdit it raises no TextEdit.
            this.Tabs[Index].Text=NewText;
            Layout();
        }
        /// <summary>
        /// 清除所有的页签
        /// </summary>
        public void ClearTabs(){
            // Empties the list but leaves curindex as it was.
            this.Tabs.Clear();
            Layout();
        }

        /// <summary>
        /// 根据索引和数据构建元素
        /// </summary>
        public void Layout(){
            // Every named child is unregistered from pMain's name scope before the children are
            // cleared. RegisterName below reuses the same names and throws if a name is still
            // registered.
            for(int i=0;i<pMain.Children.Count;i++){
                FrameworkElement f=(FrameworkElement)pMain.Children[i];
                if(!string.IsNullOrEmpty(f.Name)){
                    pMain.UnregisterName(f.Name);
                }

                // Detaches the shared ItemMenu from the elements about to be discarded.
                if(f.ContextMenu!=null){
                    f.ContextMenu=null;
                }
            }
            pMain.Children.Clear();
            // all is the running left edge for the next tab; fw ends as the width of the whole
            // strip, including the add button.
            double all=0;
            fw=0;
            for(int i=0;i<Tabs.Count;i++){
                string text=Tabs[i].Text;
                string icon=Tabs[i].Icon;
                // An icon name starting with a backslash is dropped, so the tab is laid out as if
                // it had no icon.
                if(!string.IsNullOrEmpty(icon) && icon.Substring(0,1).Equals(@"\")){
                    icon="";
                }
                bool hideText=Tabs[i].HideText;
                TextBlock tb=new TextBlock();
                // Name and Tag both carry the list index. FindName lookups and every handler's
                // (int)Tag cast depend on them.
                tb.Name="Tab"+i.ToString();
                tb.Tag=i;
                tb.Foreground=new SolidColorBrush(Colors.White);
                tb.Text=text;
                tb.ToolTip=text;
                DropShadowEffect dse=new DropShadowEffect();
                dse.ShadowDepth=1;
                tb.Effect=dse;
                tb.MouseDown+=new MouseButtonEventHandler(tb_MouseDown);
                tb.MouseMove+=new MouseEventHandler(tb_MouseMove);
                tb.ContextMenu=this.ItemMenu;
                tb.ContextMenuOpening+=new ContextMenuEventHandler(tb_ContextMenuOpening);
                //刷新UI状态
                tb.Arrange(new System.Windows.Rect());
                // A title measured wider than maxw is fixed at 100 pixels with an ellipsis and
                // arranged again, so the ActualWidth used for w is the clipped width.
                if(tb.ActualWidth>maxw){
                    tb.Width=maxw;
                    tb.TextTrimming=TextTrimming.CharacterEllipsis;
                    //刷新UI状态
                    tb.Arrange(new System.Windows.Rect());
                }
                double ico=0;
                if(!string.IsNullOrEmpty(icon)){
                    // 22 is the 18-pixel icon plus the gap before the text.
                    ico=22;
                }
                // Example: a 60-pixel title with an icon gives w = 60 + 32 + 22 = 114, with the
                // icon starting at all+16 and the text at all+38. A hidden title with an icon
                // gives 54.
                double w=(hideText?0:tb.ActualWidth)+padding*2+ico;
                double h=tb.ActualHeight;
                tb.Visibility=hideText?System.Windows.Visibility.Hidden:System.Windows.Visibility.Visible;
                Canvas.SetLeft(tb,all+padding+ico);
                // Vertical centering uses pMain.ActualHeight, which stays 0 until pMain has been
                // laid out.
                Canvas.SetTop(tb,(pMain.ActualHeight-h)/2);

                Image iconImage=null;
                if(!string.IsNullOrEmpty(icon)){
                    iconImage=new Image();
                    iconImage.Height=IconSize;
                    iconImage.Width=IconSize;
                    iconImage.Name="Icon"+i.ToString();
                    iconImage.Stretch=Stretch.Fill;
                    iconImage.ToolTip=text;
                    pMain.RegisterName(iconImage.Name,iconImage);
                    // The icon is added before its border, so the border drawn above it receives
                    // the mouse events over the icon area.
                    pMain.Children.Add(iconImage);
                    Canvas.SetLeft(iconImage,all+padding);
                    Canvas.SetTop(iconImage,(pMain.ActualHeight-IconSize)/2);


                }
                Border border=new Border();
                border.ToolTip=text;
                border.Name="TabBack"+i.ToString();
                // The selected tab gets the highlight colours and the _S icon file, but no hover,
                // release or border press handlers, so clicking it again raises no TabClick.
                if(i==curindex){
                    tb.Foreground=new SolidColorBrush(Color.FromRgb(28,190,230));
                    border.Background=new SolidColorBrush(Color.FromArgb(38,0,0,0));
                    if(iconImage!=null){
                        iconImage.Source=Controller.IconHelper.GetPictureImage(My.AppPath("Icon\\Class\\"+icon+"_S.png"));
                    }
                }
                else
                {
                    tb.Cursor=Cursors.Hand;
                    tb.MouseEnter+=new MouseEventHandler(onEnterTab);
                    tb.MouseLeave+=new MouseEventHandler(onLeaveTab);
                    tb.MouseUp+=new MouseButtonEventHandler(onRelease);
                    // Alpha 1 keeps the otherwise invisible border hit-testable, so it gets mouse
                    // and drag events across the whole tab. onEnterTab and onLeaveTab switch
                    // between this fill and alpha 38.
                    border.Background=new SolidColorBrush(Color.FromArgb(1,255,255,255));
                    border.Cursor=Cursors.Hand;
                    if(iconImage!=null){
                        iconImage.Source=Controller.IconHelper.GetPictureImage(My.AppPath("Icon\\Class\\"+icon+".png"));
                        iconImage.Cursor=Cursors.Hand;
                    }
                    border.MouseEnter+=new MouseEventHandler(onEnterTab);
                    border.MouseLeave+=new MouseEventHandler(onLeaveTab);
                    border.MouseUp+=new MouseButtonEventHandler(onRelease);
                    border.MouseDown+=new MouseButtonEventHandler(tb_MouseDown);
                }
                // Borders span the full tab width and pMain's height, and they are the elements
                // bOut_DragOver and bOut_Drop accept as drop targets.
                border.Height=this.pMain.ActualHeight;
                border.Width=w;
                border.Tag=i;
                border.ContextMenu=this.ItemMenu;
                border.ContextMenuOpening+=new ContextMenuEventHandler(tb_ContextMenuOpening);
                border.MouseMove+=new MouseEventHandler(tb_MouseMove);
                pMain.RegisterName(border.Name,border);
                pMain.Children.Add(border);

                Canvas.SetLeft(border,all);
                Canvas.SetTop(border,0);
                pMain.RegisterName(tb.Name,tb);
                pMain.Children.Add(tb);

                // fw is refreshed on every pass, so it always equals the strip width built so far.
                all+=w;
                fw=all;
            }
            {
                //添加新建按钮
                XImage b=new XImage();
                // The add button sits 5 pixels after the last tab and adds 25 pixels to fw, so
                // RightFunc can scroll far enough to reveal it.
                b.ImageUrl="addc";
                b.Stretch=Stretch.None;
                b.ToolTip=My.Res("XTab.Add");
                b.Cursor=Cursors.Hand;
                b.Click+=new RoutedEventHandler(OnAdd);
                pMain.Children.Add(b);
                Canvas.SetLeft(b,all+5);
                Canvas.SetTop(b,(pMain.ActualHeight-20)/2);
                fw+=25;
            }
            // Rechecks overflow against the new fw to show or hide the scroll arrows.
            ContentChanged();
        }
        /// <summary>
        /// Records which tab's element opened the shared menu before the menu shows.
        /// </summary>
        private void tb_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            FrameworkElement fe=(FrameworkElement)sender;
            ItemMenuOpenIndex=(int)fe.Tag;
        }
        /// <summary>
        /// Tag of the tab that got the last single left press; onRelease only selects a tab when
        /// the release happens on that same tab.
        /// </summary>
        private int pressIndex=-1;
        private void tb_MouseDown(object sender, MouseButtonEventArgs e){
            // Only a double left click on a text block starts editing; a double click on a border
            // falls through. On a double click, pressIndex is not updated.
            if(e.ClickCount==2 && e.ChangedButton==System.Windows.Input.MouseButton.Left){
                TextBlock block=sender as TextBlock;
                if(block!=null){
                    e.Handled=true;
                    TextEditingRoutedEventArgs args=new TextEditingRoutedEventArgs(XTab.TextEditingRoutedEvent,this);
                    args.Index=(int)block.Tag;
                    args.Cancel=false;
                    RaiseEvent(args);
                    if(!args.Cancel){
                        StartEdit((int)block.Tag);
                    }
                }
            }
            if(e.ClickCount==1 && e.ChangedButton==MouseButton.Left){
                FrameworkElement fe=(FrameworkElement)sender;
                pressIndex=(int)fe.Tag;
            }
        }
        /// <summary>
        /// Drag tracking: dragIndex is the tab whose element first saw a move with the left button
        /// down, and dragStart is the pointer position relative to bOut at that moment.
        /// </summary>
        private Point dragStart;
        private int dragIndex=-1;
        private int hoverIndex=-1;
        /// <summary>
        /// A drag starts only after moving more than 10 pixels horizontally from where it was first
        /// seen over the same tab; vertical movement never starts one. Moving without the button
        /// resets tracking.
        /// </summary>
        private void tb_MouseMove(object sender, MouseEventArgs e){
            if(e.LeftButton==MouseButtonState.Pressed){
                FrameworkElement fe=(FrameworkElement)sender;
                int id=(int)fe.Tag;
                if(dragIndex==id){
                    Point p1=e.GetPosition(bOut);
                    double x=p1.X-dragStart.X;
                    if(Math.Abs(x)>10){
                        var border=(Border)pMain.FindName("TabBack"+id);
                        if(border!=null){
                            // The data is the tab's TabBack border even when the drag began on its
                            // text, so every internal drag carries a Border. DoDragDrop blocks
                            // until the drop completes or is cancelled.
                            DragDrop.DoDragDrop(fe,new DataObject(typeof(Border),border),DragDropEffects.Move);
                        }
                    }
                }
                else
                {
                    // Crossing onto another tab with the button held restarts tracking there
                    // instead of dragging.
                    dragIndex=id;
                    dragStart=e.GetPosition(bOut);
                }
            }
            else
            {
                dragIndex=-1;
                dragStart=new Point();
            }
        }
        /// <summary>
        /// Only internal tab drags, recognised by their Border data, get the edge highlight, and
        /// only while the element under the pointer is a border rather than a text block.
        /// </summary>
        private void bOut_DragOver(object sender, DragEventArgs e) {
            var src=e.Data.GetData(typeof(Border));
            if(src!=null && src is Border){
                var target=e.Source as Border;
                if(target!=null){
                    var pos=e.GetPosition(target);
                    target.BorderBrush=new SolidColorBrush(Color.FromArgb(255,28,190,230));
                    // The left or right edge highlight shows on which side of the target the
                    // dragged tab would go, split at the target's midpoint.
                    if(pos.X<target.ActualWidth/2){
                        target.BorderThickness=new Thickness(2,0,0,0);
                    }
                    else
                    {
                        target.BorderThickness=new Thickness(0,0,2,0);
                    }
                }
            }
        }
        private void bOut_DragEnter(object sender, DragEventArgs e) {
            var src=e.Data.GetData(typeof(Border));
            // This handles data dragged in from outside, which carries no Border. Hovering it over
            // a tab starts hoverSelectTimer, so the tab under the pointer becomes selected after 600 ms.
            // Elements whose Tag is not an int are ignored by the empty catch.
            if(src==null){
                try{
                    Border b=e.Source as Border;
                    TextBlock b2=e.Source as TextBlock;
                    int i=-1;
                    if(b!=null){
                        i = (int)b.Tag;
                    }
                    if(b2!=null) {
                        i = (int)b2.Tag;
                    }
                    if(i >= 0) {
                        hoverIndex=i;
                        hoverSelectTimer.Start();

                    }
                }
                catch{
                }
            }
        }
        /// <summary>
        /// Clears the highlight from the border being left and cancels any pending hover selection.
        /// </summary>
        private void bOut_DragLeave(object sender, DragEventArgs e) {
            var src=e.Data.GetData(typeof(Border));
            if(src!=null && src is Border){
                var target=e.Source as Border;
                if(target!=null){
                    target.BorderThickness=new Thickness(0,0,0,0);
                }
            }
            hoverIndex=-1;
            hoverSelectTimer.Stop();
        }
        /// <summary>
        /// Dropping a tab onto itself raises nothing. Example: dropping tab 0 on the right half of
        /// tab 3 raises OldIndex 0, NewIndex 3 and IsRight true, and turning that into a Move call
        /// is left to the handler.
        /// </summary>
        private void bOut_Drop(object sender, DragEventArgs e) {
            hoverSelectTimer.Stop();
            var src=e.Data.GetData(typeof(Border));
            if(src!=null && src is Border){
                var source=(Border)src;
                var s=e.Source;
                if(s!=null && s is Border){
                    var target=(Border)e.Source;
                    target.BorderThickness=new Thickness(0,0,0,0);
                    var pos=e.GetPosition(target);
                    MoveTabRoutedEventArgs args=new MoveTabRoutedEventArgs(XTab.MoveTabRoutedEvent,this);
                    args.OldIndex=(int)source.Tag;
                    args.NewIndex=(int)target.Tag;
                    if(args.OldIndex!=args.NewIndex){
                        args.IsRight=pos.X>=target.ActualWidth/2;
                        RaiseEvent(args);
                    }
                }
            }

        }
        /// <summary>
        /// A click counts only if press and release were on the same tab. It then selects the tab,
        /// rebuilds, scrolls it into view and raises TabClick, in the same order as Select.
        /// </summary>
        private void onRelease(object sender, MouseButtonEventArgs e){
            if(e.ChangedButton==MouseButton.Left){
                FrameworkElement f=(FrameworkElement)sender;
                if((int)f.Tag==pressIndex){
                    pressIndex=-1;
                    int i=(int)f.Tag;
                    this.curindex=i;
                    Layout();
                    DisplayCurTab();

                    RaiseEvent(new RoutedEventArgs(XTab.TabClickRoutedEvent,this));
                }
            }
        }
        private void tbEdit_KeyDown(object sender, KeyEventArgs e){
            // Escape and Enter close the editor themselves. LostFocus is unhooked first, so the
            // focus loss that hiding the editor raises commits nothing afterwards.
            if(e.Key==Key.Escape){
                e.Handled=true;
                tbEdit.LostFocus-=new RoutedEventHandler(tbEdit_LostFocus);
                CancelEdit();
            }
            if(e.Key==Key.Return){
                e.Handled=true;
                tbEdit.LostFocus-=new RoutedEventHandler(tbEdit_LostFocus);
                OkEdit();
            }
        }
        /// <summary>
        /// Stores the trimmed title, hides the editor, redraws, then raises TextEdit with the index
        /// saved in tbEdit.Tag. A blank or whitespace-only title only hides the editor, keeping the
        /// old title and raising nothing.
        /// </summary>
        private void OkEdit(){
            string s=tbEdit.Text.Trim();
            if(!string.IsNullOrEmpty(s)){
                int i=(int)tbEdit.Tag;
                this.Tabs[i].Text=s;
                CancelEdit();

                Layout();
                TextEditRoutedEventArgs args=new TextEditRoutedEventArgs(XTab.TextEditRoutedEvent,this);
                args.Index=i;
                args.NewText=s;
                RaiseEvent(args);
            }
            else
            {
                CancelEdit();
            }
        }
        /// <summary>
        /// Losing focus commits the edit the same way Enter does. StartEdit hooks this again each
        /// time, after Escape or Enter unhooked it.
        /// </summary>
        private void tbEdit_LostFocus(object sender, RoutedEventArgs e){
            OkEdit();
        }
        /// <summary>
        /// Overlays tbEdit on the title text block, placed 6 pixels left of the text and 12 pixels
        /// wider, and shifted by pMain's scroll margin so it lines up when scrolled. Handlers are
        /// removed before being added, so repeated edits never stack them. Index must name a
        /// laid-out tab, because the Tab-named text block is read directly. The whole title is
        /// selected so typing replaces it.
        /// </summary>
        public void StartEdit(int Index){
            var tb=(TextBlock)pMain.FindName("Tab"+Index.ToString());
            var left=Canvas.GetLeft(tb);
            tbEdit.Width=tb.ActualWidth+12;
            tbEdit.Margin=new Thickness(left+pMain.Margin.Left-6,0,0,0);
            tbEdit.Text=tb.Text;
            tbEdit.Tag=tb.Tag;
            tbEdit.LostFocus-=new RoutedEventHandler(tbEdit_LostFocus);
            tbEdit.KeyDown-=new KeyEventHandler(tbEdit_KeyDown);
            tbEdit.LostFocus+=new RoutedEventHandler(tbEdit_LostFocus);
            tbEdit.KeyDown+=new KeyEventHandler(tbEdit_KeyDown);
            tbEdit.Visibility=System.Windows.Visibility.Visible;
            tbEdit.Focus();
            tbEdit.SelectionStart=0;
            tbEdit.SelectionLength=tbEdit.Text.Length;
        }
        /// <summary>
        /// Only hides the box; Tabs keeps its old title and no event is raised.
        /// </summary>
        public void CancelEdit(){
            tbEdit.Visibility=System.Windows.Visibility.Hidden;
        }
        private void OnAdd(object sender, RoutedEventArgs e){
            RaiseEvent(new RoutedEventArgs(XTab.AddClickRoutedEvent,this));
        }
        /// <summary>
        /// Scrolls only when the strip overflows, keeping the selected border inside a 20-pixel
        /// inset on each side. Example: width 300, tab at 400 with width 100 and margin 0 gives a
        /// right edge of 500, past 280, so the margin becomes 300-400-100-20 = -220 and the tab
        /// ends at 280. Without overflow the margin returns to 0.
        /// </summary>
        public void DisplayCurTab(){
            if(this.curindex>=0){
                bool overflow=this.fw>this.ActualWidth;//全部的宽度大于当前的宽度意味着要滚动
                if(overflow){
                    var tabBack=(Border)pMain.FindName("TabBack"+this.curindex.ToString());
                    var l=Canvas.GetLeft(tabBack);
                    if(l+tabBack.Width+pMain.Margin.Left>this.ActualWidth-20){
                        this.pMain.Margin=new Thickness(this.ActualWidth-l-tabBack.Width-20,0,0,0);
                    }
                    if(l+pMain.Margin.Left<20){
                        this.pMain.Margin=new Thickness(20-l,0,0,0);

                    }
                }
                else
                {
                    this.pMain.Margin=new Thickness(0,0,0,0);
                }
            }
        }
        /// <summary>
        /// Restores the alpha-1 fill of an unselected tab; the selected tab keeps its own fill.
        /// </summary>
        private void onLeaveTab(object sender, MouseEventArgs e){
            var f=(FrameworkElement)sender;
            int i=(int)f.Tag;
            if(i!=curindex){
                var tabBack=this.pMain.FindName("TabBack"+i.ToString()) as Border;
                if(tabBack!=null){
                    tabBack.Background=new SolidColorBrush(Color.FromArgb(1,255,255,255));
                }
            }
        }
        /// <summary>
        /// Brightens an unselected tab's border to alpha 38 while the pointer is over its text or
        /// border.
        /// </summary>
        private void onEnterTab(object sender, MouseEventArgs e){
            var f=(FrameworkElement)sender;
            int i=(int)f.Tag;
            if(i!=curindex){
                var tabBack=this.pMain.FindName("TabBack"+i.ToString()) as Border;
                if(tabBack!=null){
                    tabBack.Background=new SolidColorBrush(Color.FromArgb(38,255,255,255));
                }
            }
        }
        /// <summary>
        /// Written by Layout and read by the overflow checks and by RightFunc's scroll limit.
        /// </summary>
        private double fw;//总宽度

        #region "拖动控件"
        private void Control_SizeChanged(object sender, SizeChangedEventArgs e){
            ContentChanged();
        }
        /// <summary>
        /// The arrows show only on overflow. The left arrow uses left while the margin is below 20
        /// and left_down at 20, where LeftFunc stops. The right arrow uses right while content
        /// extends past ActualWidth + 20 minus the margin, and right_down otherwise. Without
        /// overflow the scroll margin is reset.
        /// </summary>
        private void ContentChanged(){
            bool overflow=this.fw>this.ActualWidth;//全部的宽度大于当前的宽度意味着要滚动
            iLeft.Visibility=overflow?System.Windows.Visibility.Visible:System.Windows.Visibility.Hidden;
            iRight.Visibility=overflow?System.Windows.Visibility.Visible:System.Windows.Visibility.Hidden;
            if(overflow){
                iLeft.ImageUrl=pMain.Margin.Left<20?"left":"left_down";
                iRight.ImageUrl=this.ActualWidth-pMain.Margin.Left+20<this.fw?"right":"right_down";
            }
            else
            {
                this.pMain.Margin=new Thickness(0,0,0,0);
            }
        }
        private void iLeft_MouseDown(object sender, MouseButtonEventArgs e){
            // The first press scrolls 30 pixels at once. leftScrollTimer then waits 500 ms before repeating
            // every 20 ms while the button is held.
            leftScrollTimer.Interval=new TimeSpan(0,0,0,0,500);
            leftScrollTimer.Start();
            LeftFunc();
        }
        /// <summary>
        /// Scrolls 30 pixels toward the start, clamping the margin at 20 and stopping the repeat
        /// timer there. Example from -50: -20, then 10, then 40 clamped to 20.
        /// </summary>
        private void LeftFunc(){
            double left=this.pMain.Margin.Left+30;
            if(left>20){
                left=20;
                leftScrollTimer.Stop();
            }
            this.pMain.Margin=new Thickness(left,0,0,0);
            ContentChanged();
        }
        /// <summary>
        /// After the first 500 ms tick, the interval drops to 20 ms for the rest of the hold.
        /// </summary>
        private void leftScrollTimer_Tick(object sender, EventArgs e){
            leftScrollTimer.Interval=new TimeSpan(0,0,0,0,20);
            LeftFunc();
        }
        /// <summary>
        /// Marked handled so the release does not bubble further up the tree.
        /// </summary>
        private void iLeft_MouseUp(object sender, MouseButtonEventArgs e){
            e.Handled=true;
            leftScrollTimer.Stop();
        }
        /// <summary>
        /// Leaving the arrow stops scrolling the same way releasing it does.
        /// </summary>
        private void iLeft_MouseLeave(object sender, MouseEventArgs e){
            leftScrollTimer.Stop();
        }
        private void iRight_MouseDown(object sender, MouseButtonEventArgs e){
            rightScrollTimer.Interval=new TimeSpan(0,0,0,0,500);
            rightScrollTimer.Start();
            RightFunc();
        }
        /// <summary>
        /// Scrolls 30 pixels per call the other way. Once ActualWidth minus the margin plus 20
        /// exceeds fw, the margin is set to ActualWidth - fw - 20 and the repeat timer stops.
        /// </summary>
        private void RightFunc(){
            double left=this.pMain.Margin.Left-30;
            if(this.ActualWidth-left+20>fw){
                left=this.ActualWidth-fw-20;
                rightScrollTimer.Stop();
            }
            this.pMain.Margin=new Thickness(left,0,0,0);
            ContentChanged();
        }
        private void rightScrollTimer_Tick(object sender, EventArgs e){
            rightScrollTimer.Interval=new TimeSpan(0,0,0,0,20);
            RightFunc();
        }
        private void iRight_MouseUp(object sender, MouseButtonEventArgs e){
            e.Handled=true;
            rightScrollTimer.Stop();
        }
        private void iRight_MouseLeave(object sender, MouseEventArgs e){
            rightScrollTimer.Stop();
        }
        /// <summary>
        /// Goes through the SelectedIndex setter, so it rebuilds and raises TabClick. The timer
        /// keeps running until DragLeave or Drop stops it.
        /// </summary>
        private void hoverSelectTimer_Tick(object sender, EventArgs e){
            if(hoverIndex>=0 && this.SelectedIndex!=hoverIndex){
                SelectedIndex=hoverIndex;
            }
        }
        /// <summary>
        /// Holding a drag over the left arrow scrolls on the same 500 ms then 20 ms schedule as
        /// holding the mouse, but without the immediate first step.
        /// </summary>
        private void iLeft_DragEnter(object sender, DragEventArgs e) {
            leftScrollTimer.Interval=new TimeSpan(0,0,0,0,500);
            leftScrollTimer.Start();

        }
        private void iLeft_DragLeave(object sender, DragEventArgs e) {
            leftScrollTimer.Stop();
        }
        private void iLeft_Drop(object sender, DragEventArgs e) {
            leftScrollTimer.Stop();
        }
        /// <summary>
        /// Same delayed repeat scrolling as iLeft_DragEnter, toward the end of the strip.
        /// </summary>
        private void iRight_DragEnter(object sender, DragEventArgs e) {
            rightScrollTimer.Interval=new TimeSpan(0,0,0,0,500);
            rightScrollTimer.Start();
        }
        private void iRight_DragLeave(object sender, DragEventArgs e) {
            rightScrollTimer.Stop();
        }
        private void iRight_Drop(object sender, DragEventArgs e) {
            rightScrollTimer.Stop();
        }
        /// <summary>
        /// All three timers are created in Control_Loaded and stay null before it runs.
        /// </summary>
        private DispatcherTimer leftScrollTimer;
        private DispatcherTimer rightScrollTimer;
        private DispatcherTimer hoverSelectTimer;
        #endregion
    }
}
