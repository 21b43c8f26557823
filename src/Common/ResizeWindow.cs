/*
 * Provides a WPF window base that does its own resize hit-testing and can switch the minimize and
 * maximize boxes on and off through Win32 calls. Once the native handle exists,
 * OnSourceInitialized hooks WndProc into the window's messages. WndProc answers hit-test requests
 * near the border with a corner or edge code, so the system resizes the window. All other points
 * go to default handling. The two Disable methods rewrite the window style bits and then force a
 * frame redraw, so they also need the handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using System.Runtime.InteropServices;
namespace VStart.Common
{
    public class ResizeWindow : Window
    {

        /// <summary>
        /// These are the hit-test codes WndProc returns. Some names share a value, such as
        /// HTGROWBOX and HTSIZE.
        /// </summary>
        public enum HitTest
        {
            HTERROR = -2,
            HTTRANSPARENT = -1,
            HTNOWHERE = 0,
            HTCLIENT = 1,
            HTCAPTION = 2,
            HTSYSMENU = 3,
            HTGROWBOX = 4,
            HTSIZE = 4,
            HTMENU = 5,
            HTHSCROLL = 6,
            HTVSCROLL = 7,
            HTMINBUTTON = 8,
            HTMAXBUTTON = 9,
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOP = 12,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
            HTBOTTOM = 15,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            HTBORDER = 18,
            HTREDUCE = HTMINBUTTON,
            HTZOOM = HTMAXBUTTON,
            HTSIZEFIRST = HTLEFT,
            HTSIZELAST = HTBOTTOMRIGHT,
            HTOBJECT = 19,
            HTCLOSE = 20,
            HTHELP = 21
        }
        /// <summary>
        /// Width of the band at each corner, measured in the same units as Left and Top. Corners
        /// are tested before edges.
        /// </summary>
        private readonly int InnerBorderWH = 12;
        /// <summary>
        /// Width of the thinner band along each straight edge, used only when no corner matched.
        /// </summary>
        private readonly int OuterBorderWH = 4;



        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr hwnd,int nIndex);
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hMenu,int nIndex,int dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern int SetWindowPos(IntPtr hWnd,IntPtr hWndInsertAfter,int X,int Y,int cx,int cy,int uFlags);
        private Point m_MousePos = new Point();
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so it is called only in that case.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook can only be added from here on, because the HwndSource exists only once the
            // native window has been created.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null) source.AddHook(WndProc);
        }
        /// <summary>
        /// Reads the style, clears or sets the minimize-box bit and writes it back. It then calls
        /// SetWindowPos with the no-size, no-move and frame-changed flags, which redraws the frame
        /// without moving it. Before the native window exists, Handle is IntPtr.Zero.
        /// </summary>
        public void DisableMinimizeBox(bool isDisable) 
        {
            uint SWP_FRAMECHANGED = 0x0020;
            uint SWP_NOSIZE = 0x0001;
            uint SWP_NOMOVE = 0x0002;
            //获取 Window 的句柄
            IntPtr hwnd = new WindowInteropHelper(this).Handle ;
            int i = 0;
            i = GetWindowLong(hwnd, GWL_STYLE);
            if (isDisable)
                i = i & ~WS_MINIMIZEBOX;
            else
                i = i | WS_MINIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, i);
            SetWindowPos(hwnd, (System.IntPtr)0, 0, 0, 0, 0, (int)(SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED));
        }
        /// <summary>
        /// Does the same steps as DisableMinimizeBox, but on the maximize-box bit.
        /// </summary>
        public void DisableMaximizeBox(bool isDisable)
        {
            uint SWP_FRAMECHANGED = 0x0020;
            uint SWP_NOSIZE = 0x0001;
            uint SWP_NOMOVE = 0x0002;
            //获取 Window 的句柄
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int i = 0;
            i = GetWindowLong(hwnd, GWL_STYLE);
            if (isDisable)
                i = i & ~WS_MAXIMIZEBOX;
            else
                i = i | WS_MAXIMIZEBOX;
            SetWindowLong(hwnd, GWL_STYLE, i);
            SetWindowPos(hwnd, (System.IntPtr)0, 0, 0, 0, 0, (int)(SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED));
        }
        protected IntPtr WndProc(IntPtr hwnd,int msg,IntPtr wParam,IntPtr lParam,ref bool handled)
        {
            // 0x0084 is WM_NCHITTEST. lParam holds the cursor's screen x in the low word and y in
            // the high word. Each is cast to short so that negative coordinates stay negative.
            if (msg == 0x0084)
            {
                // The coordinates are divided by My.DPIX() and My.DPIY() before being compared
                // with Left, Top and the actual size.
                m_MousePos.X = (short)(lParam.ToInt64() & 0xffff) / My.DPIX();
                m_MousePos.Y = (short)((lParam.ToInt64() >> 16) & 0xffff) / My.DPIY();
                handled = true;

                double rightx = this.ActualWidth + Left;
                double bottomy = this.ActualHeight + Top;

                // Corners come first and use the wider band, so a point near two edges gets a
                // diagonal code. For example, with Left 100 and Top 50, a cursor at (105, 58) is
                // within 12 of both and returns HTTOPLEFT.
                if (m_MousePos.Y - Top <= InnerBorderWH && m_MousePos.X - Left <= InnerBorderWH)
                {
                    return new IntPtr((int)HitTest.HTTOPLEFT);
                }
                else if (bottomy - m_MousePos.Y <= InnerBorderWH && m_MousePos.X - Left <= InnerBorderWH)
                {
                    return new IntPtr((int)HitTest.HTBOTTOMLEFT);
                }
                else if (m_MousePos.Y - Top <= InnerBorderWH && rightx - m_MousePos.X <= InnerBorderWH)
                {
                    return new IntPtr((int)HitTest.HTTOPRIGHT);
                }
                else if (rightx - m_MousePos.X <= InnerBorderWH && bottomy - m_MousePos.Y <= InnerBorderWH)
                {
                    return new IntPtr((int)HitTest.HTBOTTOMRIGHT);
                }
                else if (m_MousePos.X - Left <= OuterBorderWH)
                    return new IntPtr((int)HitTest.HTLEFT);
                else if (rightx - m_MousePos.X <= OuterBorderWH)
                    return new IntPtr((int)HitTest.HTRIGHT);
                else if (m_MousePos.Y - Top <= OuterBorderWH)
                    return new IntPtr((int)HitTest.HTTOP);
                else if (bottomy - m_MousePos.Y <= OuterBorderWH)
                    return new IntPtr((int)HitTest.HTBOTTOM);
                else
                    handled = false;
            }
            // A point outside every band sets handled to false, so default processing decides and
            // this zero is not used. For example, with Left 100 and width 400, x 495 is 5 from the
            // right edge, wider than the band of 4, so it falls through.
            return IntPtr.Zero;
        }
    }
}
