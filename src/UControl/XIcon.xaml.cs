/*
 * Combines a main image (imgMain) and a delete image (imgDelete) into one icon. Clicks on them are
 * raised again as this control's own bubbling Click and DeleteClick routed events, with the XIcon
 * as source. The delete image shows on hover and hides on leave unless HideDeleteButton or
 * AlwaysShowDelete is set. AlwaysShowDelete instead keeps it visible. The control takes its size
 * once, on Loaded, from IconWidth and IconHeight.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Drawing.Point;

namespace VStart.UControl
{
    /// <summary>
    /// XIcon.xaml 的交互逻辑
    /// </summary>
    public partial class XIcon : UserControl
    {
        public static readonly RoutedEvent ClickRoutedEvent = EventManager.RegisterRoutedEvent(
                    "ClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XIcon));


        public static readonly RoutedEvent DeleteClickRoutedEvent = EventManager.RegisterRoutedEvent(
                    "DeleteClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XIcon));


        private int _iconWidth = 32;
        private int _iconHeight = 32;
        private int _deleteIconWidth = 20;
        private int _deleteIconHeight = 20;
        private bool _AlwaysShowDelete = false;
        public XIcon()
        {
            InitializeComponent();
            // Sizing waits for Loaded, so IconWidth and IconHeight set before loading take effect,
            // and later changes do not resize the control.
            this.Loaded += new RoutedEventHandler(XIcon_Loaded);
        }

        void XIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds 8 to each dimension as room around the image, so the default 32 gives a 40 by
            // 40 control.
            this.Width = _iconWidth + 8;
            this.Height = _iconHeight + 8;
        }

        public int IconWidth
        {
            get { return _iconWidth; }
            set { _iconWidth = value; }
        }
        public int IconHeight
        {
            get { return _iconHeight; }
            set { _iconHeight = value ; }
        }

        public int DeleteIconWidth
        {
            get { return _deleteIconWidth; }
            set { _deleteIconWidth = value ; }
        }
        public int DeleteIconHeight
        {
            get { return _deleteIconHeight; }
            set { _deleteIconHeight = value ; }
        }
        public bool AlwaysShowDelete
        {
            get { return _AlwaysShowDelete; }
            set { _AlwaysShowDelete = value;
            // Hidden keeps the delete image's layout space, so toggling it does not shift the main
            // image. Setting false hides it at once, even while the pointer is over the icon.
            imgDelete.Visibility = _AlwaysShowDelete ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public object Tooltip
        {
            get { return this.imgMain.ToolTip; }
            set { this.imgMain.ToolTip = value; }
        }

        public ImageSource Source
        {
            get { return imgMain.Source; }
            set { imgMain.Source = value; }
        }

        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickRoutedEvent, value); }
            remove { this.RemoveHandler(ClickRoutedEvent, value); }
        }

        public event RoutedEventHandler DeleteClick
        {
            add { this.AddHandler(DeleteClickRoutedEvent, value); }
            remove { this.RemoveHandler(DeleteClickRoutedEvent, value); }
        }
        /// <summary>
        /// Only turns off hover toggling and does not change whether the delete image is visible
        /// right now.
        /// </summary>
        private bool _HideDeleteButton = false;
        public bool HideDeleteButton
        {
            get { return _HideDeleteButton; }
            set { _HideDeleteButton = value; }
        }

        private void imgMain_Click(object sender, RoutedEventArgs e)
        {
            // New args are raised from this control, so handlers see the XIcon, not the inner
            // image, as the source.
            RoutedEventArgs args = new RoutedEventArgs(XIcon.ClickRoutedEvent, this);
            this.RaiseEvent(args);
        }

        private void imgMain_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // When either flag is set, visibility is left alone: kept visible by AlwaysShowDelete,
            // or not managed by hover when HideDeleteButton is set.
            if (!HideDeleteButton && !this.AlwaysShowDelete)
                imgDelete.Visibility = Visibility.Visible;
        }

        private void imgMain_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!HideDeleteButton && !this.AlwaysShowDelete)
                imgDelete.Visibility = Visibility.Hidden;
        }

        private void imgDelete_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(XIcon.DeleteClickRoutedEvent, this);
            this.RaiseEvent(args);
        }
    }
}
