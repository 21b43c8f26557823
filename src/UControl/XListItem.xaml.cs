/*
 * Renders one entry of an XList as a WPF tile or, in the list's single-line mode, as a row with an
 * icon, a label and an optional grey second line. It turns mouse, drag and edit input on that
 * entry into events the parent list handles. Sizes and margins come from a static table keyed by
 * the list's icon size and are applied when the control loads. A translucent rounded mark
 * rectangle behind the image, created on first use, shows hover and selection by animating its
 * opacity. Moving more than 5 pixels after a press starts a drag, drops are classified by the part
 * of the item they land on, and a double-click on the text opens a lazily created box whose
 * committed value is reported back through the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using VStart.Common;
using VStart.Model;

namespace VStart.UControl
{
    /// <summary>
    /// XList
    /// </summary>
    public partial class XListItem : UserControl
    {
        /// <summary>
        /// Both events bubble, so one handler on the list or an ancestor receives clicks from every
        /// item, with the item itself as the source.
        /// </summary>
        public static readonly RoutedEvent IconClickRoutedEvent = EventManager.RegisterRoutedEvent("IconClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XListItem));
        public static readonly RoutedEvent IconDoubleClickRoutedEvent = EventManager.RegisterRoutedEvent("IconDoubleClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XListItem));

        /// <summary>
        /// Only sizes 32, 48 and 64 are filled in; any other list icon size makes the lookups in
        /// this class throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<double, MarginInfo> marginInfos;

        /// <summary>
        /// Image-relative press position. The value (0,0) means no press is pending, and
        /// Icon_MouseMove only starts a drag when one of its coordinates is positive.
        /// </summary>
        private Point mouseDownPoint = new Point(0, 0);
        /// <summary>
        /// Set by the last DragEnter and read by Drop; None keeps the drop from being handled here.
        /// </summary>
        private DropWhich dropWhich;
        /// <summary>
        /// True while this item's context menu is open, which stops NoActive from fading the mark
        /// when the pointer leaves for the menu.
        /// </summary>
        private bool menuOpened;
        /// <summary>
        /// Set by a double-click press so that, in the list's double-click mode, the release that
        /// follows does not also raise IconClick.
        /// </summary>
        private bool doubleClicked;
        private Rectangle markRect;
        private TextBox editBox;
        private bool selected;

        static XListItem()
        {
            marginInfos = new Dictionary<double, MarginInfo>();
            // For example, 48-pixel icons give a 120 by 102 tile. The image is inset 32 at each
            // side (32+48+32 = 120), and the text starts 72 from the top, below the image's bottom
            // edge at 18+48 = 66.
            marginInfos.Add(32, new MarginInfo { Width = 80, Height = 72, SingleHeight = 40, Image = new Thickness(24, 12, 24, 24), Text = new Thickness(0, 48, 0, 6), Mark = new Thickness(20, 8, 20, 20) });
            marginInfos.Add(48, new MarginInfo { Width = 120, Height = 102, SingleHeight = 60, Image = new Thickness(32, 18, 32, 32), Text = new Thickness(0, 72, 0, 10), Mark = new Thickness(30, 12, 30, 30) });
            marginInfos.Add(64, new MarginInfo { Width = 160, Height = 136, SingleHeight = 90, Image = new Thickness(48, 24, 48, 48), Text = new Thickness(0, 96, 0, 14), Mark = new Thickness(40, 16, 40, 40) });
        }

        public static MarginInfo GetItemsMarginInfo(double iconSize)
        {
            // Throws for any size other than 32, 48 or 64.
            return marginInfos[iconSize];
        }

        public XListItem(string text, BitmapImage icon, XList list)
        {
            InitializeComponent();
            Text = text;
            Icon = icon;
            ParentList = list;
            // Fills the image and labels at once; sizing waits for Loaded, when ParentList's
            // layout values are read.
            ReDrawItem();
        }

        public bool Selected
        {
            get { return selected; }
            // Selecting records this item as the list's last selected one and shows the mark at
            // once with a light fill. Deselecting gives a dark fill, hides the mark, and clears
            // LastSelectedIndex only if it still points here, so another item's record is kept.
            // Both fills use alpha 76 of 255, about 30 percent.
            set
            {
                selected = value;
                if (selected)
                {
                    ParentList.LastSelectedIndex = Index;
                    MarkRect.Fill = new SolidColorBrush(Color.FromArgb(76, 255, 255, 255));
                    My.GetDoubleAnimation(0, 1, 0, MarkRect, new PropertyPath("Opacity")).Begin();
                    return;
                }
                if (ParentList.LastSelectedIndex == Index)
                {
                    ParentList.LastSelectedIndex = -1;
                }
                MarkRect.Fill = new SolidColorBrush(Color.FromArgb(76, 0, 0, 0));
                My.GetDoubleAnimation(1, 0, 0, MarkRect, new PropertyPath("Opacity")).Begin();
            }
        }

        public Shortcut IconBuf { get; set; }

        public Image ImageControl
        {
            get { return iMain; }
        }

        public string Text { get; set; }

        public string Text2 { get; set; }

        public BitmapImage Icon { get; set; }

        public int Index { get; set; }

        public XList ParentList { get; set; }

        public event RoutedEventHandler IconClick
        {
            add { AddHandler(IconClickRoutedEvent, value); }
            remove { RemoveHandler(IconClickRoutedEvent, value); }
        }

        public event RoutedEventHandler IconDoubleClick
        {
            add { AddHandler(IconDoubleClickRoutedEvent, value); }
            remove { RemoveHandler(IconDoubleClickRoutedEvent, value); }
        }

        /// <summary>
        /// Created on first use and inserted as the grid's first child, so it is drawn beneath the
        /// image and text. Its margin is fixed at creation from the list's mode at that moment:
        /// IconSize/16 top and bottom in single-line mode (3 for 48-pixel icons), otherwise the
        /// table's Mark margin. It starts at opacity 0 and stays invisible until an opacity
        /// animation runs.
        /// </summary>
        private Rectangle MarkRect
        {
            get
            {
                if (markRect == null)
                {
                    markRect = new Rectangle();
                    markRect.Fill = new SolidColorBrush(Color.FromArgb(76, 0, 0, 0));
                    markRect.Stroke = new SolidColorBrush(Color.FromRgb(28, 190, 230));
                    markRect.RadiusY = 5;
                    markRect.RadiusX = 5;
                    markRect.StrokeThickness = 2;
                    markRect.Opacity = 0;
                    gMain.Children.Insert(0, markRect);
                    if (ParentList.SingleLineMode)
                    {
                        double gap = ParentList.IconSize / 16;
                        markRect.Margin = new Thickness(0, gap, 0, gap);
                    }
                    else
                    {
                        markRect.Margin = marginInfos[ParentList.IconSize].Mark;
                    }
                }
                return markRect;
            }
        }

        /// <summary>
        /// Created on first access, which Icon_MouseDown's CancelEdit call can trigger before any
        /// edit starts. It is added last so it overlays the label, copies the label's alignment as
        /// it is at that moment, and uses the table's Text margin.
        /// </summary>
        private TextBox EditBox
        {
            get
            {
                if (editBox == null)
                {
                    editBox = new TextBox();
                    editBox.Visibility = Visibility.Hidden;
                    editBox.TextAlignment = tMain.TextAlignment;
                    gMain.Children.Add(editBox);
                    editBox.HorizontalAlignment = tMain.HorizontalAlignment;
                    editBox.VerticalAlignment = tMain.VerticalAlignment;
                    MarginInfo info = marginInfos[ParentList.IconSize];
                    editBox.Margin = info.Text;
                }
                return editBox;
            }
        }

        /// <summary>
        /// Tile mode uses the table's tile size and makes each side drop strip as wide as the space
        /// beside the image. For example, if ItemWidth is 120 with 48-pixel icons, each strip is
        /// (120-48)/2 = 36 wide, and the strips are IconSize/8 shorter at top and bottom.
        /// Single-line mode takes the list's ContainWidth and SingleHeight, hides the strips, and
        /// lays the row out in units of IconSize/16.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            double iconSize = ParentList.IconSize;
            MarginInfo info = marginInfos[iconSize];
            Width = ParentList.SingleLineMode ? ParentList.ContainWidth : info.Width;
            Height = info.Height;
            iMain.Width = iconSize;
            iMain.Height = iconSize;
            if (!ParentList.SingleLineMode)
            {
                iMain.Margin = info.Image;
                tMain.Margin = info.Text;
                dropLeft.Width = (ParentList.ItemWidth - ParentList.IconSize) / 2;
                dropLeft.Height = ParentList.ItemHeight - 2 * (ParentList.IconSize / 8);
                dropRight.Width = dropLeft.Width;
                dropRight.Height = dropLeft.Height;
            }
            else
            {
                Height = info.SingleHeight;
                // With 48-pixel icons the unit is 3, so the image sits 6 from the left and the
                // text starts at 48+12 = 60.
                double unit = iconSize / 16;
                iMain.HorizontalAlignment = HorizontalAlignment.Left;
                iMain.VerticalAlignment = VerticalAlignment.Center;
                iMain.Margin = new Thickness(unit * 2, 0, 0, 0);
                tMain.HorizontalAlignment = HorizontalAlignment.Left;
                tMain.VerticalAlignment = VerticalAlignment.Center;
                tMain.Margin = new Thickness(iconSize + unit * 4, 0, 0, 0);
                tMain.TextAlignment = TextAlignment.Left;
                if (!string.IsNullOrEmpty(Text2))
                {
                    // With a second line, the label is pushed up and the grey line down by
                    // IconSize/2 - unit (21 for 48-pixel icons), so the two lines sit above and
                    // below the row's middle.
                    tMain.Margin = new Thickness(iconSize + unit * 4, 0, 0, iconSize / 2 - unit);
                    TextBlock subText = new TextBlock();
                    subText.TextWrapping = TextWrapping.NoWrap;
                    subText.TextTrimming = TextTrimming.CharacterEllipsis;
                    subText.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));
                    // A double-click on the grey line also starts editing, through Text_MouseDown.
                    subText.MouseDown += Text_MouseDown;
                    subText.HorizontalAlignment = HorizontalAlignment.Left;
                    subText.VerticalAlignment = VerticalAlignment.Center;
                    subText.Margin = new Thickness(iconSize + unit * 4, iconSize / 2 - unit, 0, 0);
                    subText.TextAlignment = TextAlignment.Left;
                    subText.Text = Text2;
                    gMain.Children.Add(subText);
                }
                dropLeft.Visibility = Visibility.Hidden;
                dropRight.Visibility = Visibility.Hidden;
                // In single-line mode the whole row reacts to the mouse, not just the image. A left
                // release on the image is marked handled in this mode, so the row does not click
                // again.
                gMain.MouseEnter += Icon_MouseEnter;
                gMain.MouseLeave += Icon_MouseLeave;
                gMain.MouseUp += Icon_MouseUp;
                gMain.MouseMove += Icon_MouseMove;
                gMain.MouseDown += Icon_MouseDown;
            }
            if (ParentList.IconSize == 32)
            {
                tMain.FontSize = 11;
            }
        }

        public void ReDrawIcon()
        {
            ReDrawIcon(Icon);
        }

        /// <summary>
        /// A null icon is ignored and the current image stays. Calls from another thread are re-run
        /// synchronously on the image's dispatcher before Source is set.
        /// </summary>
        public void ReDrawIcon(BitmapSource icon)
        {
            if (icon == null)
            {
                return;
            }
            if (!Dispatcher.CheckAccess())
            {
                iMain.Dispatcher.Invoke(new Action(() => ReDrawIcon(icon)), new object[0]);
                return;
            }
            iMain.Source = icon;
        }

        public void ReDrawItem()
        {
            ReDrawIcon();
            iMain.ToolTip = Text;
            tMain.Text = Text;
            tMain.ToolTip = Text;
        }

        /// <summary>
        /// The same menu and its opening and closing handlers go on the image and the label, and in
        /// single-line mode on the whole row. A null menu changes nothing.
        /// </summary>
        public void SetIconMenu(ContextMenu menu)
        {
            if (menu != null)
            {
                iMain.ContextMenu = menu;
                iMain.ContextMenuOpening += Menu_ContextMenuOpening;
                iMain.ContextMenuClosing += Menu_ContextMenuClosing;
                tMain.ContextMenu = menu;
                tMain.ContextMenuOpening += Menu_ContextMenuOpening;
                tMain.ContextMenuClosing += Menu_ContextMenuClosing;
                if (ParentList.SingleLineMode)
                {
                    gMain.ContextMenu = menu;
                    gMain.ContextMenuOpening += Menu_ContextMenuOpening;
                    gMain.ContextMenuClosing += Menu_ContextMenuClosing;
                }
            }
        }

        private void Menu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Clearing menuOpened first lets NoActiveNoAni hide the mark at once, unless the item
            // is selected.
            menuOpened = false;
            NoActiveNoAni();
        }

        /// <summary>
        /// Records this item's index as the list's open menu and drops every item's hover mark. It
        /// then shows this item's mark immediately, so only the menu's owner looks highlighted.
        /// Opening the menu on an unselected item clears the whole selection.
        /// </summary>
        private void Menu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            menuOpened = true;
            ParentList.IconMenuOpenIndex = Index;
            foreach (XListItem item in ParentList.Items)
            {
                item.NoActiveNoAni();
            }
            ActiveNoAni();
            if (!Selected)
            {
                ParentList.ClearAllSelected();
            }
        }

        private void Icon_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor is an arrow in double-click mode and a hand otherwise; in single-line
            // mode the row gets the same cursor as the image.
            if (ParentList.DoubleClickMode)
            {
                iMain.Cursor = Cursors.Arrow;
                if (ParentList.SingleLineMode)
                {
                    gMain.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                iMain.Cursor = Cursors.Hand;
                if (ParentList.SingleLineMode)
                {
                    gMain.Cursor = Cursors.Hand;
                }
            }
            Active();
        }

        /// <summary>
        /// Selected items already show the mark at full opacity, so the hover animations skip them.
        /// The plain variants fade over 0.3, while the NoAni variants jump with duration 0.
        /// </summary>
        public void Active()
        {
            if (Selected)
            {
                return;
            }
            My.GetDoubleAnimation(0, 1, 0.3, MarkRect, new PropertyPath("Opacity")).Begin();
        }

        public void ActiveNoAni()
        {
            if (Selected)
            {
                return;
            }
            My.GetDoubleAnimation(0, 1, 0, MarkRect, new PropertyPath("Opacity")).Begin();
        }

        private void Icon_MouseLeave(object sender, MouseEventArgs e)
        {
            NoActive();
        }

        /// <summary>
        /// The mark also stays while this item's menu is open; otherwise moving the pointer onto
        /// the menu would hide it.
        /// </summary>
        public void NoActive()
        {
            if (menuOpened || Selected)
            {
                return;
            }
            My.GetDoubleAnimation(1, 0, 0.3, MarkRect, new PropertyPath("Opacity")).Begin();
        }

        public void NoActiveNoAni()
        {
            if (Selected)
            {
                return;
            }
            My.GetDoubleAnimation(1, 0, 0, MarkRect, new PropertyPath("Opacity")).Begin();
        }

        /// <summary>
        /// Any open edit box is closed first. Only the left button records a press point, and it
        /// raises IconDoubleClick on the second press of a double-click. A press with any button is
        /// marked handled, so it goes no further up.
        /// </summary>
        private void Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CancelEdit();
            if (e.ChangedButton == MouseButton.Left)
            {
                mouseDownPoint = e.GetPosition(iMain);
                if (e.ClickCount == 2)
                {
                    doubleClicked = true;
                    RaiseEvent(new RoutedEventArgs(IconDoubleClickRoutedEvent, this));
                }
            }
            e.Handled = true;
        }

        private void Icon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // The image's release is not passed on to the row, which has this handler too.
                if (ParentList.SingleLineMode) e.Handled = true;
                // Clearing the press point stops later moves from starting a drag.
                mouseDownPoint = new Point(0, 0);
                // In double-click mode, the release that ends a double-click raises no IconClick;
                // the first click of the pair has already raised one.
                if (ParentList.DoubleClickMode && doubleClicked)
                {
                    doubleClicked = false;
                    return;
                }
                RaiseEvent(new RoutedEventArgs(IconClickRoutedEvent, this));
            }
        }

        private void Icon_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // Only a press recorded by Icon_MouseDown counts. A move of more than 5 pixels along
            // either axis starts the drag; for example, a press at (10,10) and a move to (16,10)
            // gives 6 > 5.
            if (mouseDownPoint.X > 0 || mouseDownPoint.Y > 0)
            {
                Point position = e.GetPosition(iMain);
                if (Math.Abs(position.X - mouseDownPoint.X) > 5 || Math.Abs(position.Y - mouseDownPoint.Y) > 5)
                {
                    List<int> indexes = new List<int>();
                    // An unselected item clears the list's selection and is dragged alone; a
                    // selected item drags the indexes of all selected items.
                    if (!Selected)
                    {
                        ParentList.ClearAllSelected();
                        indexes.Add(Index);
                    }
                    else
                    {
                        foreach (XListItem item in ParentList.SelectedItems)
                        {
                            indexes.Add(item.Index);
                        }
                    }
                    // The list builds the drag data, and a null result cancels the drag.
                    // DoDragDrop blocks until the drop finishes.
                    DataObject data = ParentList.RaiseStartDrop(indexes);
                    if (data != null)
                    {
                        DragDrop.DoDragDrop(iMain, data, DragDropEffects.Move);
                    }
                }
            }
        }

        /// <summary>
        /// Move is set as the effect only when the data contains an XListItem. The zone depends on
        /// the element the drag entered. The image means a drop onto the item, shown by the mark. A
        /// side strip, matched by name, gets a 2-pixel line on its outer edge. Anything else counts
        /// as the background.
        /// </summary>
        private void gMain_DragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
            if (e.Data.GetDataPresent(typeof(XListItem)))
            {
                e.Effects = DragDropEffects.Move;
            }
            dropWhich = DropWhich.Back;
            Image image = e.Source as Image;
            if (image != null)
            {
                dropWhich = DropWhich.Icon;
                ClearDropMark();
                ActiveNoAni();
                return;
            }
            NoActiveNoAni();
            Border border = e.Source as Border;
            if (border != null)
            {
                if (border.Name.Equals(dropLeft.Name))
                {
                    dropWhich = DropWhich.Left;
                    dropLeft.BorderThickness = new Thickness(2, 0, 0, 0);
                }
                if (border.Name.Equals(dropRight.Name))
                {
                    dropWhich = DropWhich.Right;
                    dropRight.BorderThickness = new Thickness(0, 0, 2, 0);
                }
            }
        }

        private void ClearDropMark()
        {
            if (dropLeft != null)
            {
                dropLeft.BorderThickness = new Thickness(0);
            }
            if (dropRight != null)
            {
                dropRight.BorderThickness = new Thickness(0);
            }
        }

        private void gMain_DragLeave(object sender, DragEventArgs e)
        {
            // After leaving, a drop no longer targets this item.
            dropWhich = DropWhich.None;
            NoActiveNoAni();
            ClearDropMark();
        }

        private void gMain_Drop(object sender, DragEventArgs e)
        {
            CancelEdit();
            NoActiveNoAni();
            ClearDropMark();
            // With the zone None the drop is left unhandled so it can bubble on; otherwise the
            // list receives this item's index, the zone and the data.
            if (dropWhich != DropWhich.None)
            {
                ParentList.RaiseEndDrop(Index, dropWhich, e.Data);
                e.Handled = true;
            }
        }

        private void Text_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Ignored when the list sets NoTextEdit. Marking the event handled keeps the
            // double-click from bubbling on to the row's press handler.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left && !ParentList.NoTextEdit)
            {
                e.Handled = true;
                StartEdit();
            }
        }

        public void StartEdit()
        {
            // Raises the list's cancellable TextEditing event with the list as its source; a
            // handler that sets Cancel keeps the box closed. Otherwise the box saves the item's
            // current index in Tag, is filled with the current text fully selected, and gets focus
            // after a delay of 200.
            XList.TextEditingRoutedEventArgs args = new XList.TextEditingRoutedEventArgs(XList.TextEditingRoutedEvent, ParentList);
            args.Index = Index;
            args.Cancel = false;
            RaiseEvent(args);
            if (args.Cancel)
            {
                return;
            }
            EditBox.Text = Text;
            EditBox.Tag = Index;
            EditBox.LostFocus += EditBox_LostFocus;
            EditBox.KeyDown += EditBox_KeyDown;
            EditBox.Visibility = Visibility.Visible;
            EditBox.SelectionStart = 0;
            EditBox.SelectionLength = EditBox.Text.Length;
            My.SetControlFocusDelay(EditBox, 200);
        }

        private void EditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                CancelEdit();
            }
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                GoEdit();
            }
        }

        /// <summary>
        /// The box text is trimmed, and an empty result discards the edit and keeps the old text.
        /// Otherwise the new text goes to the item and both tooltips, the box is closed, and the
        /// list is notified with the index saved by StartEdit.
        /// </summary>
        public void GoEdit()
        {
            string newText = EditBox.Text.Trim();
            if (!string.IsNullOrEmpty(newText))
            {
                int index = (int)EditBox.Tag;
                Text = newText;
                tMain.Text = newText;
                tMain.ToolTip = newText;
                iMain.ToolTip = newText;
                // The box is cleared before the event is raised, so any later GoEdit from
                // LostFocus finds empty text and reports nothing.
                CancelEdit();
                ParentList.RaiseEditEvent(index, newText);
                return;
            }
            CancelEdit();
        }

        /// <summary>
        /// Losing focus commits the edit, unless Escape has already cleared the box, in which case
        /// GoEdit finds nothing to apply.
        /// </summary>
        private void EditBox_LostFocus(object sender, RoutedEventArgs e)
        {
            GoEdit();
        }

        /// <summary>
        /// Clearing the text is what turns any later GoEdit into a no-op.
        /// </summary>
        public void CancelEdit()
        {
            EditBox.Text = "";
            EditBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Layout for one icon size. Width and Height are the tile size and SingleHeight is the row
        /// height in single-line mode. Image, Text and Mark are the tile-mode margins of the image,
        /// the label and the mark rectangle, and Text also places the edit box.
        /// </summary>
        public class MarginInfo
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public int SingleHeight { get; set; }
            public Thickness Image { get; set; }
            public Thickness Text { get; set; }
            public Thickness Mark { get; set; }
        }

        /// <summary>
        /// Back covers any part of the item other than the image and the side strips; None means no
        /// zone is active.
        /// </summary>
        public enum DropWhich
        {
            None = 0,
            Back = 1,
            Icon = 2,
            Left = 3,
            Right = 4,
        }
    }
}
