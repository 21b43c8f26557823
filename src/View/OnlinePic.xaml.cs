/*
 * Shows a window of online background pictures and lets the user download one and apply it as the
 * skin background. On load, the BgCollect worker fetches a JSON list from _url into Items. Its
 * progress report of 100 then builds one tile per usable item in gPics, or shows btRetry when
 * nothing was parsed. The BgThumb chain then fetches thumbnails, one item per worker run. Each
 * run's completion handler fills a tile and starts the next run until no item has a thumb left.
 * Clicking a loaded tile downloads the full picture on BgMain into the Background document folder,
 * with cancel and retry on failure, and passes its file name to XSkin.SetPicture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VStart.Common;
using VStart.Controller;
using VStart.UControl;

namespace VStart.View
{
    public partial class OnlinePic : Window
    {
        /// <summary>
        /// Endpoint for the picture list; BgCollect_DoWork parses its response as a JSON array of
        /// PicItem.
        /// </summary>
        private readonly string _url = "http://skins.example/Index/v6";

        BackgroundWorker BgCollect;
        /// <summary>
        /// Stays null until a list is parsed, and BgCollect_ProgressChanged treats null as failure.
        /// Collect and BgThumb_DoWork both iterate it, and BgThumb_DoWork changes each item's
        /// thumb.
        /// </summary>
        List<PicItem> Items;

        private XSkin xSkin;

        public OnlinePic(XSkin xs)
        {
            InitializeComponent();
            
            // Kept to apply a downloaded picture. SetPicture receives only the file name of a file
            // in the Background document folder, not its full path.
            xSkin = xs;
        }
        #region event handle

        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            xfMain.Title = Common.My.Res("OnlinePic.Title");
            this.Topmost = true;
            Start();
        }
        void Start()
        {
            // The loading label stays visible until BgCollect_ProgressChanged hides it.
            lbLoading.Visibility = System.Windows.Visibility.Visible;
            BgCollect = new BackgroundWorker();
            BgCollect.DoWork += BgCollect_DoWork;
            BgCollect.ProgressChanged += BgCollect_ProgressChanged;
            // Must be set before RunWorkerAsync: ReportProgress throws on a worker that does not
            // report progress, and the report of 100 is the only completion signal used here.
            BgCollect.WorkerReportsProgress = true;
            BgCollect.RunWorkerAsync();
        }
        /// <summary>
        /// Runs on the UI thread from BgCollect_ProgressChanged, so it can add tiles directly.
        /// </summary>
        void Collect()
        {
            try
            {
                foreach (PicItem pi in Items)
                {
                    // In English the alt text replaces the title even when alt is empty; the id
                    // then takes its place below. Example: alt empty and id 42 give the title 42.
                    if (My.IsEnglish)
                    {
                        pi.title = pi.alt;
                    }
                    if (string.IsNullOrEmpty(pi.title))
                    {
                        pi.title = pi.v6skin_id;
                    }
                    // The title becomes the full picture's file name in pic_MouseLeftButtonDown,
                    // so it passes through NoInvalidFileName first.
                    pi.title = My.NoInvalidFileName(pi.title);
                    var g = GetPicItem(pi);
                    if (g != null)
                    {
                        // Registered so BgThumb_ProgressChanged can find the tile by "g" plus id.
                        // Names must be unique in the name scope: a repeated v6skin_id throws
                        // here, and the catch ends the whole loop, so later tiles and the
                        // thumbnail chain are not started.
                        gPics.RegisterName("g" + pi.v6skin_id, g);
                        gPics.Children.Add(g);
                    }
                }
                svPics.ScrollToTop();
                // Thumbnails start only after all tiles exist, because each thumbnail result looks
                // up its tile by name.
                BeginAsyncDownload();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Returns null for items without a thumbnail or a full-picture link, so those get no tile.
        /// The child order is fixed because other handlers index it: 0 image, 1 status text, 2
        /// hover border, 3 white mask shown while loading.
        /// </summary>
        Grid GetPicItem(PicItem pi)
        {
            if (string.IsNullOrEmpty(pi.thumb) || string.IsNullOrEmpty(pi.link))
                return null;

            Grid g = new Grid();
            g.Width = 100;
            g.Height = 80;
            g.Tag = pi;

            Image img = new Image();
            img.Stretch = Stretch.UniformToFill;

            Border bMask = new Border();
            bMask.BorderBrush = new SolidColorBrush(Colors.White);
            bMask.BorderThickness = new Thickness(1, 1, 1, 1);
            bMask.ToolTip = pi.title;

            Border b = new Border();
            b.BorderBrush = new SolidColorBrush(Colors.White);
            b.BorderThickness = new Thickness(1, 1, 1, 1);
            // A fully transparent brush, unlike no brush, makes the whole border area hit-testable
            // for the mouse handlers.
            b.Background = new SolidColorBrush(Color.FromArgb(0x00, 0, 0, 0));
            b.Cursor = Cursors.Hand;
            b.ToolTip = pi.title;
            // Lets the mouse handlers reach the tile grid from the border that raised the event.
            b.Tag = g;
            b.MouseEnter += new MouseEventHandler(pic_MouseEnter);
            b.MouseLeave += new MouseEventHandler(pic_MouseLeave);
            b.MouseLeftButtonDown += new MouseButtonEventHandler(pic_MouseLeftButtonDown);
            // Hidden until the thumbnail arrives, so a tile can't be hovered or clicked while it
            // loads.
            b.Visibility = System.Windows.Visibility.Collapsed;

            TextBlock tbText = new TextBlock();
            tbText.Text = Common.My.Res("OnlinePic.Loading");
            tbText.TextAlignment = TextAlignment.Center;
            tbText.Width = 100;
            // A top margin of 32 in the 80-high tile places the text near its middle.
            tbText.Margin = new Thickness(0, 32, 0, 0);

            g.Children.Add(img);
            g.Children.Add(tbText);
            g.Children.Add(b);
            g.Children.Add(bMask);

            return g;
        }
        void pic_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid g = (sender as Border).Tag as Grid;
            g.Children[0].Opacity = 1;
            g.Children[1].Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Dims the thumbnail and shows the status text, which by then reads Download or Use.
        /// </summary>
        void pic_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid g = (sender as Border).Tag as Grid;
            g.Children[0].Opacity = 0.3;
            g.Children[1].Visibility = System.Windows.Visibility.Visible;
        }
        void pic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid g = (sender as Border).Tag as Grid;
            PicItem pi = g.Tag as PicItem;
            //检查本地
            string destDir = My.DocDir("Background");
            string destFile = Path.Combine(destDir, pi.title + ".png");
            try
            {
                TextBlock label = ((g.Children[1] as TextBlock));
                // Downloads unless the file exists and this tile already shows Use. A file left
                // from an earlier session is therefore fetched again on the first click, and only
                // a click after a completed download applies it at once.
                if (!File.Exists(destFile) || !label.Text.Equals(Common.My.Res("OnlinePic.Use")))
                {
                    Begin(label, destFile, pi.link);
                }
                else
                {
                    label.Text = Common.My.Res("OnlinePic.Use");
                    xSkin.SetPicture(Path.GetFileName(destFile));
                }
            }
            catch
            {
            }
        }

        #region downpic
        /// <summary>
        /// State of the current full-picture download. Begin sets it, and both the worker and its
        /// completion handler read it, so a retry reuses the same label, file and link.
        /// </summary>
        private TextBlock _downLabel;
        string _downFile;
        string _downUrl;

        void Begin(TextBlock lb, string file, string url)
        {
            this._downLabel = lb;
            this._downFile = file;
            this._downUrl = url;

            this.DownBegin();
        }
        void DownBegin()
        {
            // bOut and lbLoading cover the window while the download runs.
            bOut.Visibility = System.Windows.Visibility.Visible;
            lbLoading.Visibility = System.Windows.Visibility.Visible;
            lbLoading.Text = string.Format(Common.My.Res("OnlinePic.Downloading"), 0);
            // Each download gets a new worker, and btRetry2_Click reruns this same one.
            BgMain = new BackgroundWorker();
            BgMain.DoWork += BgMain_DoWork;
            BgMain.ProgressChanged += BgMain_ProgressChanged;
            BgMain.WorkerReportsProgress = true;
            BgMain.RunWorkerAsync();
        }
        void BgMain_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A report of 100 only means the worker finished; whether the file exists decides
            // between applying it and showing the failure panel.
            if (e.ProgressPercentage == 100)
            {
                if (!File.Exists(this._downFile))
                {
                    this.lbLoading.Visibility = Visibility.Collapsed;
                    lbFail2.Visibility = Visibility.Visible;
                    btCancelDown.Visibility = Visibility.Visible;
                    btRetry2.Visibility = Visibility.Visible;
                    return;
                }
                bOut.Visibility = System.Windows.Visibility.Collapsed;
                lbLoading.Visibility = Visibility.Collapsed;
                this._downLabel.Text = Common.My.Res("OnlinePic.Use");
                xSkin.SetPicture(Path.GetFileName(this._downFile));
                return;
            }
            // Any lower percentage just updates the loading text.
            this.lbLoading.Text = string.Format(Common.My.Res("OnlinePic.Downloading"), e.ProgressPercentage);
        }
        /// <summary>
        /// Deletes any existing file first. This makes File.Exists after the download the only
        /// success test in BgMain_ProgressChanged. Delete and download errors are swallowed, and
        /// progress 100 is still reported; a file that could not be deleted, e.g. one in use as
        /// the background, stays and is applied.
        /// </summary>
        void BgMain_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(100);
            try
            {
                if (File.Exists(this._downFile))
                {
                    File.Delete(this._downFile);
                }
                NetHelper.Download(this._downUrl, this._downFile, this.BgMain);
            }
            catch
            {
            }
            System.Threading.Thread.Sleep(100);
            BgMain.ReportProgress(100);
        }
        #endregion

        #region retry
        /// <summary>
        /// Hides the download overlay and the failure panel; the tile keeps its earlier text.
        /// </summary>
        private void btCancelDown_Click(object sender, RoutedEventArgs e)
        {
            this.bOut.Visibility = System.Windows.Visibility.Collapsed;
            lbLoading.Visibility = Visibility.Collapsed;
            lbFail2.Visibility = Visibility.Collapsed;
            btCancelDown.Visibility = Visibility.Collapsed;
            btRetry2.Visibility = Visibility.Collapsed;
        }

        private void btRetry2_Click(object sender, RoutedEventArgs e)
        {
            lbFail2.Visibility = Visibility.Collapsed;
            btCancelDown.Visibility = Visibility.Collapsed;
            btRetry2.Visibility = Visibility.Collapsed;
            lbLoading.Visibility = Visibility.Visible;

            // Reruns the last worker, which again reads the unchanged _downFile and _downUrl.
            this.BgMain.RunWorkerAsync();
        }
        #endregion

        #region thumb images
        /// <summary>
        /// Starts one thumbnail step, and BgThumb_ProgressChanged calls this again after each step.
        /// The chain stops when BgThumb_DoWork finds no item with a thumb and so reports nothing.
        /// </summary>
        void BeginAsyncDownload()
        {
            //item download
            BgThumb = new BackgroundWorker();
            BgThumb.DoWork += BgThumb_DoWork;
            BgThumb.ProgressChanged += BgThumb_ProgressChanged;
            BgThumb.WorkerReportsProgress = true;
            BgThumb.RunWorkerAsync();
        }

        void BgThumb_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {
                // The lookup uses ID and file as set by the worker that just finished.
                Grid g = gPics.FindName("g" + ID) as Grid;
                if (g != null)
                {
                    Image img = g.Children[0] as Image;
                    TextBlock tb = g.Children[1] as TextBlock;
                    // A missing file after the step marks the tile as failed. Its mask and hidden
                    // hover border stay as they are, so the tile can't be clicked.
                    if (File.Exists(file))
                    {
                        img.Source = IconHelper.GetPictureImage(file);
                            
                        tb.Text = Common.My.Res("OnlinePic.Download");
                        tb.Visibility = System.Windows.Visibility.Collapsed;
                        g.Children[2].Visibility = System.Windows.Visibility.Visible;
                        g.Children[3].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        tb.Text = Common.My.Res("OnlinePic.Fail3");
                    }
                }
                //继续下载
                System.Threading.Thread.Sleep(30);
                BeginAsyncDownload();
            }
        }
        string ID = "";
        string file = "";
        void BgThumb_DoWork(object sender, DoWorkEventArgs e)
        {
            string destDir = My.DocDir(@"Background\OnlineThumb");
            // Each run handles only the first item that still has a thumb, then breaks after
            // reporting.
            for (int i = 0; i < Items.Count; i++)
            {
                PicItem pi = Items[i];
                if (string.IsNullOrEmpty(pi.thumb))
                    continue;
                try
                {
                    string destFile = Path.Combine(destDir, pi.v6skin_id + ".png");
                    // Skips an id whose path would lead outside the thumbnail folder. Such an item
                    // keeps its thumb and is passed over on every run.
                    if (!IsInsideDir(destDir, destFile))
                        continue;
                    // ID and file are shared fields. They hand the finished item from this worker
                    // to BgThumb_ProgressChanged, which reads them on the UI thread. They are set
                    // before the download, so a failed one shows on its own tile.
                    ID = pi.v6skin_id;
                    file = destFile;
                    // A thumbnail cached from an earlier session is reused without a download.
                    if (!File.Exists(destFile))
                    {
                        NetHelper.Download(pi.thumb, destFile);
                    }
                    // Clearing thumb marks the item as done, so the next run skips it.
                    pi.thumb = String.Empty;
                }
                catch
                {
                    // A failed item is marked done too, so it is not tried again and again.
                    pi.thumb = String.Empty;
                }
                BgThumb.ReportProgress(100);

                break;
            }
        }
        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test. The appended separator keeps
        /// a sibling with a shared prefix from matching: for dir C:\a\b the root is C:\a\b\, so
        /// C:\a\bc\x.png fails while C:\a\b\x.png passes. The comparison ignores case, as Windows
        /// paths do.
        /// </summary>
        private static bool IsInsideDir(string dir, string path)
        {
            string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

        #region collect 
        BackgroundWorker BgThumb;
        void BgCollect_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 100)
            {
                // Null after a failed request or parse. The retry button reruns the same worker.
                if (Items == null)
                {
                    this.btRetry.Visibility = Visibility.Visible;
                }
                else
                {
                    Collect();
                }
                lbLoading.Visibility = Visibility.Hidden;
            }
        }
        void BgCollect_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string html = NetHelper.GetHtml(_url);
                System.Web.Script.Serialization.JavaScriptSerializer ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                Items = ser.Deserialize<List<PicItem>>(html);
            }
            catch(Exception ex)
            {
                Log.Error(ex.ToString());
            }
            // Reported after an error too, so the UI thread gets control back and can offer a
            // retry.
            BgCollect.ReportProgress(100);
        }
        BackgroundWorker BgMain;
        #endregion

        private void btRetry_Click(object sender, RoutedEventArgs e)
        {
            // Items is still null at this point, so a second failure shows the button again.
            this.btRetry.Visibility = System.Windows.Visibility.Hidden;
            lbLoading.Visibility = Visibility.Visible;
            BgCollect.RunWorkerAsync();
        }
        /// <summary>
        /// Shape of one list entry, with property names following the JSON keys. This window reads
        /// v6skin_id, title, alt, thumb and link, and empties thumb once that item's thumbnail step
        /// has run.
        /// </summary>
        [Serializable]
        public class PicItem
        {
            public string v6skin_id { get; set; }
            public string title { get; set; }

            public string thumb { get; set; }
            public string type { get; set; }

            public string link { get; set; }
            public string alt { get; set; }

            public string listorder { get; set; }
            public string status { get; set; }

            public string inputtime { get; set; }
            public string updatetime { get; set; }
        }
    }
}
