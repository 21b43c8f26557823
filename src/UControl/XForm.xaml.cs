/*
 * Builds a window frame from a control template loaded at run time, with a title bar, close
 * button, blurred background and bottom area. Properties read and write the template parts through
 * fields filled in the constructor. A close-button click is raised again as CloseClick. A left
 * press in the top strip, left of the close button, drags the host window and then raises
 * DragMove. On Loaded, the Title text is copied to the host window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace VStart.UControl
{
    /// <summary>
    /// XForm.xaml 的交互逻辑
    /// </summary>
    public partial class XForm : UserControl
    {
        public static readonly RoutedEvent CloseClickRoutedEvent = EventManager.RegisterRoutedEvent("CloseClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XForm));
        public static readonly RoutedEvent DragMoveRoutedEvent = EventManager.RegisterRoutedEvent("DragMoveRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XForm));

        public Visibility BottomVisible
        {
            get { return gBottom.Visibility; }
            set { gBottom.Visibility = value; }
        }
        public Visibility CloseVisible
        {
            get { return btClose.Visibility; }
            set { btClose.Visibility = value; }
        }
        public System.Windows.Media.Brush FormBackground
        {
            get { return this.gBack.Background; }
            set { gBack.Background = value; }
        }
        /// <summary>
        /// When true, presses in the title area neither drag the window nor raise DragMove.
        /// </summary>
        private bool noMove = false;
        public bool NoMove
        {
            get { return noMove; }
            set { noMove = value; }
        }
        public string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }
        public event RoutedEventHandler CloseClick
        {
            add
            {
                this.AddHandler(CloseClickRoutedEvent, value);
            }
            remove
            {
                this.RemoveHandler(CloseClickRoutedEvent, value);
            }
        }
        public event RoutedEventHandler DragMove
        {
            add
            {
                this.AddHandler(DragMoveRoutedEvent, value);
            }
            remove
            {
                this.RemoveHandler(DragMoveRoutedEvent, value);
            }
        }
        /// <summary>
        /// Template parts looked up once by name in the constructor.
        /// </summary>
        private Grid gMain, gBack, gBottom;
        private XImage btClose;
        private TextBlock tbTitle;
        private RectangleGeometry rgClip;
        private BlurBitmapEffect beBack;

        public XForm()
        {
            // The form's look is a template, so the content nested in <uc:XForm> keeps its own
            // names and shows between the background and the title bar.
            this.Template = (ControlTemplate)Application.LoadComponent(new System.Uri("/VStart6;component/UControl/XForm.xaml", System.UriKind.Relative));
            // Builds the template's visual tree now; without it FindName below has no instantiated
            // parts to find.
            this.ApplyTemplate();
            gMain = (Grid)Template.FindName("gMain", this);
            gBack = (Grid)Template.FindName("gBack", this);
            gBottom = (Grid)Template.FindName("gBottom", this);
            btClose = (XImage)Template.FindName("btClose", this);
            tbTitle = (TextBlock)Template.FindName("tbTitle", this);
            // The clip and the blur change later, and a template would freeze them.
            ((Border)Template.FindName("bLayoutRoot", this)).Clip = rgClip = new RectangleGeometry();
            gBack.BitmapEffect = beBack = new BlurBitmapEffect { Radius = 0 };
            btClose.Click += btClose_Click;
            SizeChanged += XForm_SizeChanged;
            MouseDown += XForm_MouseDown;
            Loaded += XForm_Loaded;
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(XForm.CloseClickRoutedEvent, this);
            this.RaiseEvent(args);
        }

        private void XForm_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the clip matched to the control's size, so a 400 by 300 control clips its
            // border to Rect(0, 0, 400, 300).
            rgClip.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        }
        public void SetBackEffect(double radius)
        {
            // A radius of 0, as set in the constructor, means no visible blur.
            this.beBack.Radius = radius;
        }
        private void XForm_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (noMove == false && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pos = e.GetPosition(this.gMain);
                // Only presses within the top 35 units of gMain can start a drag.
                if (pos.Y <= 35)
                {
                    //因为点击可能是在关闭按钮上
                    if (pos.X < btClose.TranslatePoint(new Point(0, 0), this.gMain).X)
                    {
                        Window win = System.Windows.Window.GetWindow(this);
                        // DragMove returns only after the mouse button is released, so DragMove is
                        // raised once the move has ended.
                        win.DragMove();
                        //触发自定义事件
                        RoutedEventArgs args = new RoutedEventArgs(XForm.DragMoveRoutedEvent, this);
                        this.RaiseEvent(args);
                    }
                }
            }
        }
        private void XForm_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow gives null when the control is not hosted in a Window; Title is copied
            // only at load, so later changes do not reach the window.
            Window win = System.Windows.Window.GetWindow(this);
            if (win != null)
                win.Title = this.Title;
        }
    }
}
