using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VStart.Common;
using VStart.Controller;
using VStart.Model;
using VStart.UControl;


namespace VStart.View
{
    /// <summary>
    /// AddUrl.xaml 的交互逻辑
    /// </summary>
    public partial class AddUrl : System.Windows.Window
    {
        string favicon_url;
        string favicon_path;
        BackgroundWorker bgWorker;
        public AddUrl()
        {
            InitializeComponent();
            favicon_url = "";
            favicon_path = "";
            var shortcut = new Model.Shortcut(My.Res("All.Title"), "http://", "/url");
            this.DataContext = shortcut;
            this.Topmost = Config.AlwaysTop == 1;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            xfMain.Title = My.Res("Main.Menu.AddUrl");
            tbName.Focus();
            tbName.SelectAll();
            tbUrl.SelectionStart = tbUrl.Text.Length;
        }

        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Binding validation errors on either box keep the dialog open.
            if (Validation.GetHasError(tbName) || Validation.GetHasError(tbUrl))
            {
                return;
            }

            favicon_url = My.GetUrlFavicon(tbUrl.Text);
            if (!string.IsNullOrEmpty(favicon_url))
            {
                // The cache file name is the MD5 of the favicon URL, so the same icon URL always
                // maps to the same file.
                favicon_path = Path.Combine(My.DocDir("FaviconCache"), My.MD5(favicon_url) + ".ico");
                btOK.IsEnabled = false;
                lbGet.Visibility = System.Windows.Visibility.Visible;
                bgWorker = new BackgroundWorker();
                bgWorker.DoWork += (ss, ee) =>
                {
                    var item = new VStart.Model.Shortcut("", favicon_url, "/url");
                    IconHelper.GetShortCutIconNull(item);
                    int i = 0;
                    // Polls every 200 ms up to 15 times, about three seconds, then reports
                    // completion whether or not the file appeared.
                    do
                    {
                        Thread.Sleep(200);
                        i++;
                    }
                    while (!File.Exists(favicon_path) && i < 15);
                    bgWorker.ReportProgress(100);
                };
                bgWorker.ProgressChanged += (ss, ee) =>
                {
                    // ProgressChanged runs on the UI thread, where DialogResult and Close may be
                    // used.
                    if (ee.ProgressPercentage == 100)
                    {
                        this.DialogResult = true;
                        this.Close();
                    }
                };
                bgWorker.WorkerReportsProgress = true;
                bgWorker.RunWorkerAsync();
            }
            else
            {
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}
