/*
 * Makes an Image behave like a button with state images. ImageUrl names a base image loaded
 * through VStart.Common.My.Image. Mouse events swap in the "_on" variant on hover and release and
 * the "_down" variant while pressed, and fall back to the base image when loading a variant
 * throws. A Click routed event bubbles only when a left press is followed by a left release
 * without leaving the image in between.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using Point = System.Drawing.Point;

namespace VStart.UControl
{
    public class XImage : System.Windows.Controls.Image
    {
        public static readonly RoutedEvent ClickRoutedEvent =
                    EventManager.RegisterRoutedEvent(
                    "ClickRoutedEvent", RoutingStrategy.Bubble,
                    typeof(RoutedEventHandler), typeof(XImage));

        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickRoutedEvent, value); }
            remove { this.RemoveHandler(ClickRoutedEvent, value); }
        }
        /// <summary>
        /// Set by a left press and cleared on leave or by the release that raises Click, which ties
        /// a release to a press made on this image.
        /// </summary>
        private bool down = false;
        public XImage()
        {
            this.MouseEnter += new MouseEventHandler(XImage_MouseEnter);
            this.MouseUp += new MouseButtonEventHandler(XImage_MouseUp);
            this.MouseDown += new MouseButtonEventHandler(XImage_MouseDown);
            this.MouseLeave += new MouseEventHandler(XImage_MouseLeave);
        }

        
        private string _ImageUrl = "";
        public string ImageUrl
        {
            get { return _ImageUrl; }
            set
            {
                _ImageUrl = value;
                // Setting the name reloads the base image right away.
                this.Source = VStart.Common.My.Image(_ImageUrl);
            }
        }

        void XImage_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Source = VStart.Common.My.Image(_ImageUrl);
            // A press that leaves the image no longer arms a click.
            down = false;
        }

        void XImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Loads the name with "_down" appended, so "btn" becomes "btn_down". If that
                // throws, the base image is shown instead.
                this.Source = VStart.Common.My.Image(_ImageUrl + "_down");
            }
            catch { this.Source = VStart.Common.My.Image(_ImageUrl); }
            if (e.ChangedButton == MouseButton.Left)
            {
                down = true;
            }
        }

        void XImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Source = VStart.Common.My.Image(_ImageUrl + "_on");
            }
            catch { this.Source = VStart.Common.My.Image(_ImageUrl); }
            // A release whose press started elsewhere, or used another button, only changes the
            // image and raises nothing.
            if (e.ChangedButton == MouseButton.Left && down == true)
            {
                down = false;
                RoutedEventArgs args = new RoutedEventArgs(XImage.ClickRoutedEvent, this);
                this.RaiseEvent(args);
            }
        }

        void XImage_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                this.Source = VStart.Common.My.Image(_ImageUrl + "_on");
            }
            catch { this.Source = VStart.Common.My.Image(_ImageUrl); }
        }
    }
}
