/*
 * Makes an Image act as a button that raises its own Click routed event when a left-button press
 * that began over the image is released over it. The mouse handlers share the isLeftDown flag. It
 * is set on a left press and cleared when the pointer leaves or when Click fires. The handlers
 * also switch Opacity between MoveOpacity (when idle or pressed) and full opacity (when hovered or
 * released).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VStart.UControl
{
    public class ImageButton : Image
    {
        /// <summary>
        /// Bubbling routing lets ancestors of the image handle Click as well.
        /// </summary>
        public static readonly RoutedEvent ClickRoutedEvent = EventManager.RegisterRoutedEvent("ClickRoutedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageButton));

        public event RoutedEventHandler Click
        {
            add
            {
                this.AddHandler(ClickRoutedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ClickRoutedEvent, value);
            }
        }

        private bool isLeftDown = false;
        private double moveOpacity;
        public double MoveOpacity
        {
            get { return moveOpacity; }
            // The new value is applied at once, even while the pointer is over the image, and
            // stays until the next enter or release sets opacity to 1.
            set
            {
                moveOpacity = value;
                this.Opacity = moveOpacity;
            }
        }

        public ImageButton()
        {
            // The default opacity for the idle state.
            moveOpacity = 0.75;
            this.MouseEnter += new MouseEventHandler(ImageButton_MouseEnter);
            this.MouseUp += new MouseButtonEventHandler(ImageButton_MouseUp);
            this.MouseDown += new MouseButtonEventHandler(ImageButton_MouseDown);
            this.MouseLeave += new MouseEventHandler(ImageButton_MouseLeave);
            this.Opacity = moveOpacity;
            this.Cursor = Cursors.Hand;
        }

        void ImageButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Opacity = moveOpacity;
            // A press that leaves the image no longer counts as begun here.
            this.isLeftDown = false;
        }

        void ImageButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Opacity = moveOpacity;
            if (e.ChangedButton == MouseButton.Left)
            {
                this.isLeftDown = true;
            }
        }

        void ImageButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Opacity = 1;
            // A right or middle release, or a release whose press started elsewhere, only restores
            // opacity and raises nothing.
            if (e.ChangedButton == MouseButton.Left && this.isLeftDown == true)
            {
                this.isLeftDown = false;
                RoutedEventArgs args = new RoutedEventArgs(ClickRoutedEvent, this);
                this.RaiseEvent(args);
            }
        }

        void ImageButton_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Opacity = 1;
        }
    }
}
