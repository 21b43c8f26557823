/*
 * Lets the user choose a skin as either a solid color or a background picture, and set two opacity
 * values. A color comes from a hue strip plus a saturation/brightness square, or from a preset
 * swatch. A picture comes from the documents "Background" folder, shown as clickable thumbnails.
 * Every choice writes the public properties Kind, SkinColor, SkinPicture, SkinOpacity and
 * SkinOpacity2, then raises the bubbling SkinSelect event so the host can read them. SetSkin fills
 * the controls from those properties. One shared checkmark image is moved between thumbnails, and
 * its Tag records which thumbnail currently holds it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing.Imaging;
using VStart.Common;

using VStart.Controller;

namespace VStart.UControl
{
    /// <summary>
    /// XSkin.xaml 的交互逻辑
    /// </summary>
    public partial class XSkin : UserControl
    {
        /// <summary>
        /// Hue chosen on the strip, stored by selectColor and read by selectBColor. It stays 0
        /// until selectColor has run.
        /// </summary>
        double HSBH;

        /// <summary>
        /// The single checkmark shown on the selected thumbnail; its Tag holds the Grid that
        /// currently contains it.
        /// </summary>
        Image imgSelect = new Image();
        /// <summary>
        /// Thumbnail border whose context menu opened most recently; mi_Click uses it to know which
        /// picture to delete.
        /// </summary>
        Border bMenu;
        /// <summary>
        /// Raised after every change to the skin properties; it bubbles, so any ancestor element
        /// can handle it.
        /// </summary>
        public static readonly RoutedEvent SkinSelectRoutedEvent =
            EventManager.RegisterRoutedEvent("SkinSelectRoutedEvent", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(XSkin));

        public XSkin()
        {
            // Default color until the host assigns SkinColor.
            SkinColor = System.Windows.Media.Colors.Blue;
            InitializeComponent();
        }

        public enum SkinKind { Color, Picture };

        void XSkin_Loaded(object sender, RoutedEventArgs e)
        {
            // The checkmark is 16x16, pinned to the bottom-right corner of a thumbnail, 10 pixels
            // in from each edge.
            imgSelect.Width = 16;
            imgSelect.Height = 16;
            imgSelect.Source = My.Image("select");
            imgSelect.HorizontalAlignment = HorizontalAlignment.Right;
            imgSelect.VerticalAlignment = VerticalAlignment.Bottom;
            imgSelect.Margin = new Thickness(0, 0, 10, 10);
        }

        /// <summary>
        /// 皮肤类型
        /// </summary>
        public SkinKind Kind { get; set; }

        /// <summary>
        /// 皮肤颜色
        /// </summary>
        public Color SkinColor { get; set; }

        /// <summary>
        /// 皮肤图片
        /// </summary>
        public string SkinPicture { get; set; }

        /// <summary>
        /// 皮肤透明度
        /// </summary>
        public int SkinOpacity { get; set; }

        /// <summary>
        /// Second opacity value, fed by the sOpacity2 slider.
        /// </summary>
        public int SkinOpacity2 { get; set; }

        /// <summary>
        /// 当前窗体指针
        /// </summary>
        public Popup PopupWindow { get; set; }

        /// <summary>
        /// CLR wrapper so handlers can be attached with ordinary event syntax.
        /// </summary>
        public event RoutedEventHandler SkinSelect
        {
            add { this.AddHandler(SkinSelectRoutedEvent, value); }
            remove { this.RemoveHandler(SkinSelectRoutedEvent, value); }
        }

        /// <summary>
        /// 显示皮肤设计
        /// </summary>
        public void SetSkin(SkinKind kind)
        {
            if (kind == SkinKind.Color)
            {
                rbColor.IsChecked = true;
                bCustom.Background = new SolidColorBrush(SkinColor);
                double hue, saturation, brightness;
                ColorHelper.RGB2HSB(SkinColor.R, SkinColor.G, SkinColor.B, out hue, out saturation, out brightness);
                // Inverse of the mapping in selectColor (hue = (240 - y) * 1.5). For example, hue
                // 90 gives y = 180, and selectColor turns 180 back into 90. Only the hue is
                // restored: selectColor hides the saturation/brightness marker.
                double iy = (360 - hue) / 1.5;
                iSlider.Margin = new Thickness(0, iy - 4, iSlider.Margin.Right, 0);
                selectColor(iy);
            }
            else
            {
                rbPicture.IsChecked = true;
                selectPicture();
            }
            // A Slider raises ValueChanged only when its value actually changes, so this sends
            // SkinSelect only when the stored opacity differs from the slider's current value.
            sOpacity.Value = SkinOpacity;
            sOpacity2.Value = SkinOpacity2;
        }

        public void ClearPictures()
        {
            try 
            {
                gPics.Children.Clear();
                // Forces a collection right after the thumbnails are dropped; any exception is
                // swallowed.
                GC.Collect();
            }
            catch{}
        }

        /// <summary>
        /// Number of thumbnails built by the last selectPicture call; it is 0 while a rebuild runs
        /// or after one fails.
        /// </summary>
        int fileCount = 0;
        /// <summary>
        /// Rebuilds the thumbnail list. The current picture goes first and carries the checkmark,
        /// then every other image in the folder follows. Any exception is logged, leaving whatever
        /// thumbnails were added before it.
        /// </summary>
        void selectPicture()
        {
            try
            {
                gPics.Children.Clear();
                fileCount = 0;
                int count = 0;
                FileInfo f = My.DocFile("Background\\" + SkinPicture);
                if (f.Exists)
                {
                    // imgSelect is a single shared element and can only have one parent. It must be
                    // taken out of the old thumbnail before it is added to another, or WPF throws.
                    if (imgSelect.Tag != null)
                    {
                        Grid oldGrid = imgSelect.Tag as Grid;
                        if (oldGrid != null)
                        {
                            oldGrid.Children.Remove(imgSelect);
                        }
                    }
                    Grid g = getThumb(f);
                    g.Children.Add(imgSelect);
                    imgSelect.Tag = g;
                    gPics.Children.Add(g);
                    count++;
                }
                DirectoryInfo dir = new DirectoryInfo(My.DocDir("Background"));
                var files = dir.GetFiles("*.*");
                foreach (var file in files)
                {
                    // The trailing bar stops a partial extension from matching. For example,
                    // ".jp|" is not found in the list, while ".jp" alone would match inside
                    // ".jpg".
                    string ext = file.Extension + "|";
                    if (".jpg|.jpeg|.png|.gif|.bmp|".Contains(ext.ToLower()))
                    {
                        // The current picture was already added first; this exact-name check keeps
                        // it from appearing twice.
                        if (!file.Name.Equals(SkinPicture))
                        {
                            Grid g = getThumb(file);
                            gPics.Children.Add(g);
                            count++;
                        }
                    }
                }
                fileCount = count;
                svPics.ScrollToTop();
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Copies the chosen image into the Background folder, unless it already lives there, and
        /// makes it the current picture. A same-named file already in the folder is overwritten.
        /// </summary>
        void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filename = My.OpenFileDlg("*.jpg;*.jpeg;*.png;*.gif;*.bmp|*.jpg;*.jpeg;*.png;*.gif;*.bmp");
                if (!string.IsNullOrEmpty(filename))
                {
                    // Same extension filter as selectPicture, so a picked file outside the list is
                    // ignored.
                    string ext = new FileInfo(filename).Extension + "|";
                    if (!".jpg|.jpeg|.png|.gif|.bmp|".Contains(ext.ToLower()))
                    {
                        return;
                    }
                    FileInfo f = new FileInfo(filename);
                    if (f.Exists)
                    {
                        DirectoryInfo dir = new DirectoryInfo(My.DocDir("Background"));
                        if (!dir.Exists)
                        {
                            dir.Create();
                        }
                        // Case-insensitive path comparison, so picking a file already inside the
                        // Background folder does not copy it onto itself.
                        if (string.Compare(f.Directory.FullName, dir.FullName, true) != 0)
                        {
                            f.CopyTo(My.DocPath("Background\\" + f.Name), true);
                            // A thumbnail cached for an earlier picture of this name is dropped,
                            // so getThumb makes one from the new picture.
                            File.Delete(Path.Combine(My.DocDir(@"Background\Thumb"), f.Name));
                        }
                        Kind = SkinKind.Picture;
                        SkinPicture = f.Name;
                        // The host is notified before the thumbnail list is rebuilt.
                        this.RaiseEvent(new RoutedEventArgs(XSkin.SkinSelectRoutedEvent, this));
                        selectPicture();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            // Reopens the host popup after the dialog, whether the user picked a file, cancelled,
            // or an error was logged.
            PopupWindow.IsOpen = true;
        }

        /// <summary>
        /// Only sets the picture name and notifies the host; it does not copy a file or rebuild the
        /// thumbnails.
        /// </summary>
        public void SetPicture(string fileName)
        {
            Kind = SkinKind.Picture;
            SkinPicture = fileName;
            this.RaiseEvent(new RoutedEventArgs(XSkin.SkinSelectRoutedEvent, this));
        }

        /// <summary>
        /// Builds one 100x80 thumbnail: an image with a bordered overlay on top that takes clicks
        /// and holds the context menu. Scaled copies are cached under Background\Thumb with the
        /// same file name. If no cached file exists after generation, the full-size picture is
        /// loaded instead.
        /// </summary>
        Grid getThumb(FileInfo f)
        {
            Grid g = new Grid();
            g.Width = 100;
            g.Height = 80;
            Image img = new Image();
            img.Stretch = Stretch.UniformToFill;
            string tdir = My.DocDir(@"Background\Thumb");
            string xfilename = Path.Combine(tdir, f.Name);
            if (!File.Exists(xfilename))
            {
                My.GetThumbnail(f.FullName, xfilename, ImageFormat.Png, 100, true);
            }
            if (!File.Exists(xfilename))
            {
                xfilename = f.FullName;
            }
            img.Source = IconHelper.GetPictureImage(xfilename);

            Border b = new Border();

            b.BorderBrush = new SolidColorBrush(Colors.White);
            b.BorderThickness = new Thickness(1, 1, 1, 1);
            // A fully transparent brush, unlike a null one, makes the whole border area respond to
            // mouse hits over the image.
            b.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            b.Cursor = System.Windows.Input.Cursors.Hand;
            // The file name in the tooltip doubles as the thumbnail's identity; the click and
            // delete handlers read it back.
            b.ToolTip = f.Name;
            // Lets the click handler find the Grid that the checkmark must be added to.
            b.Tag = g;
            b.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(b_MouseLeftButtonUp);

            b.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(b_ContextMenuOpening);
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem() { Header = My.Res("Skin.Delete") };
            mi.Click += new RoutedEventHandler(mi_Click);
            cm.Items.Add(mi);
            b.ContextMenu = cm;
            
            g.Children.Add(img);
            g.Children.Add(b);

            return g;
        }

        void b_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bMenu = (Border)sender;
        }

        void mi_Click(object sender, RoutedEventArgs e)
        {
            if(bMenu!=null)
            {
                // Keeps the popup open while the confirm box has focus, so clicking in the box
                // does not close it; the flag is reset after the question is answered.
                PopupWindow.StaysOpen=true;
                if (Msgbox.Confirm(My.Res("Main.Msg.DeletePicture")))
                {
                    try
                    {
                        string filename = bMenu.ToolTip.ToString();
                        // Only the picture file is deleted; its cached thumbnail under
                        // Background\Thumb is left in place.
                        File.Delete(My.DocPath(@"Background\" + filename));
                        selectPicture();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                    }
                }
                PopupWindow.StaysOpen = false;
            }
        }

        void b_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Detaches the checkmark from its previous thumbnail first, because an element can
            // have only one parent.
            if (imgSelect.Tag != null)
            {
                Grid oldGrid = imgSelect.Tag as Grid;
                if (oldGrid != null)
                {
                    oldGrid.Children.Remove(imgSelect);
                }
            }
            Border b = (Border)sender;
            Grid g = (Grid)b.Tag;
            g.Children.Add(imgSelect);
            imgSelect.Tag = g;
            

            Kind = SkinKind.Picture;
            SkinPicture = b.ToolTip.ToString();
            RaiseEvent(new RoutedEventArgs(SkinSelectRoutedEvent, this));
        }


        void iSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                // Position is measured against iLine, so y runs along the hue strip.
                Point p = e.GetPosition(iLine);
                selectColor(p.Y);
            }
        }

        void iSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(iLine);
                selectColor(p.Y);
            }
        }

        /// <summary>
        /// 结束拖动时的设置
        /// </summary>
        void selectColor(double py)
        {
            // Moves the slider 4 pixels above the pointer; the same offset is used in SetSkin.
            iSlider.Margin = new Thickness(0, py - 4, iSlider.Margin.Right, 0);
            bSelect.Visibility = Visibility.Hidden;
            // y 0 gives 360, clamped to 359; y 100 gives 210; y 240 gives 0.
            double hue = (240 - py) * 1.5;
            if (hue >= 360) hue = 359;
            HSBH = hue;
            // Paints the saturation/brightness square as one 1-pixel-high row per unit of
            // bColor.Width. Each row fades from saturation 0 to 1 at a fixed brightness. With a
            // width of 240, row 0 has brightness 1 and row 120 has brightness 0.5. SkinColor is
            // not changed here; it changes only when the square is clicked.
            double w = bColor.Width;
            sColor.Children.Clear();
            for (int i = 0; i < w; i++)
            {
                Border xb = new Border();
                xb.Width = w;
                xb.Height = 1;
                LinearGradientBrush lgb = new LinearGradientBrush();
                lgb.StartPoint = new Point(0,0);
                lgb.EndPoint = new Point(1,0);
                double Luminance = 1 - (double)i / w;
                Color c1 = ColorHelper.HSB2RGB(hue, 0, Luminance);
                Color c2 = ColorHelper.HSB2RGB(hue, 1, Luminance);

                lgb.GradientStops.Add(new GradientStop(c1, 0));
                lgb.GradientStops.Add(new GradientStop(c2, 1));
                xb.Background = lgb;
                sColor.Children.Add(xb);
            }
        }

        void bColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                Point p = e.GetPosition(bColor);
                selectBColor(p);
            }
        }
        void bColor_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(bColor);
                selectBColor(p);
            }
        }

        void selectBColor(Point p)
        {
            bSelect.Visibility = Visibility.Visible;
            // Offsets the marker by 6 pixels so it is placed around the pointer.
            bSelect.Margin = new Thickness(p.X - 6, p.Y - 6, 0, 0);
            double hue = HSBH;
            // The divisor is fixed at 240 rather than taken from bColor.Width. For example, point
            // (120, 60) gives saturation 0.5 and brightness 0.75.
            double saturation = p.X / 240;
            double Luminance = 1 - p.Y / 240;
            Kind = SkinKind.Color;
            SkinColor = ColorHelper.HSB2RGB(hue, saturation, Luminance);
            bCustom.Background = new SolidColorBrush(SkinColor);
            this.RaiseEvent(new RoutedEventArgs(XSkin.SkinSelectRoutedEvent, this));
        }

        private void sOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SkinOpacity = (int)sOpacity.Value;
            // Shows the value as a percentage of 256, truncated; for example, 128 shows 50%.
            sOpacity.ToolTip = My.Res("Skin.Opacity") + ((int)(SkinOpacity / 256.0 * 100)) + "%";
            this.RaiseEvent(new RoutedEventArgs(XSkin.SkinSelectRoutedEvent, this));
        }

        private void sOpacity2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SkinOpacity2 = (int)sOpacity2.Value;
            sOpacity2.ToolTip = My.Res("Skin.Opacity") + ((int)(SkinOpacity2 / 256.0 * 100)) + "%";
            this.RaiseEvent(new RoutedEventArgs(XSkin.SkinSelectRoutedEvent, this));
        }

        private void rect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border rect = (Border)sender;
            // Preset swatches must have a SolidColorBrush background, or this cast throws.
            SolidColorBrush b = (SolidColorBrush)rect.Background;
            Kind = SkinKind.Color;
            SkinColor = b.Color;
            this.RaiseEvent(new RoutedEventArgs(XSkin.SkinSelectRoutedEvent, this));
        }

        private void rbSkin_Checked(object sender, RoutedEventArgs e)
        {
            // The three radio buttons each show one of the skin, color and picture panels and hide
            // the other two.
            gSkin.Visibility = Visibility.Visible;
            gColor.Visibility = Visibility.Hidden;
            gPicture.Visibility = Visibility.Hidden;
        }

        private void rbColor_Checked(object sender, RoutedEventArgs e)
        {
            gColor.Visibility = Visibility.Visible;
            gSkin.Visibility = Visibility.Hidden;
            gPicture.Visibility = Visibility.Hidden;
            // The controls are refilled only while the popup is open.
            if (PopupWindow != null && PopupWindow.IsOpen)
            {
                SetSkin(SkinKind.Color);
            }
        }

        private void rbPicture_Checked(object sender, RoutedEventArgs e)
        {
            gColor.Visibility = Visibility.Hidden;
            gSkin.Visibility = Visibility.Hidden;
            gPicture.Visibility = Visibility.Visible;
            if (PopupWindow != null && PopupWindow.IsOpen)
            {
                SetSkin(SkinKind.Picture);
            }
        }

        private void ButtonOnLine_Click(object sender, RoutedEventArgs e)
        {
            // Opens a modal dialog and passes it this control.
            var win = new View.OnlinePic(this);
            win.ShowDialog();
        }
    }
}
