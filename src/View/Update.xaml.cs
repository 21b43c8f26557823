/*
 * Checks for a new release and downloads it, using two BackgroundWorkers whose results reach the
 * UI only through ProgressChanged. On load, the first worker fetches update.txt, expected as
 * "version|notes". At 100% the result is shown, and if the version is newer btOK becomes visible.
 * Clicking it starts the second worker, which downloads update.zip and reports percentages on the
 * button, then sets IsUpdateReady and closes. _UpdateText and _NewVersionDownloadComplete are
 * written in DoWork and read in the matching ProgressChanged handler.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.IO;

using VStart.Common;
using VStart.Controller;

namespace VStart.View
{
    public partial class Update: System.Windows.Window
    { 
        /// <summary>
        /// Both are created on the UI thread, so their ProgressChanged handlers run there and may
        /// touch controls.
        /// </summary>
        private BackgroundWorker _CheckWork, _UpdateWork;
        public Update()
        {  
            _UpdateText = "";
            InitializeComponent();
        }

        /// <summary>
        /// Raw reply to the update check; it stays empty when the request throws.
        /// </summary>
        private string _UpdateText;
        private bool _NewVersionDownloadComplete;

        /// <summary>
        /// Read by the caller after the window closes; it becomes true only after a download that
        /// did not throw.
        /// </summary>
        public bool IsUpdateReady
        { 
            get{return _IsUpdateReady;} 
            set{_IsUpdateReady=value;}
        }
        private bool _IsUpdateReady;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            xfMain.Title = My.Res("Main.Menu.Update");
            this.Topmost = VStart.Model.Config.AlwaysTop == 1;

            _CheckWork= new BackgroundWorker(); 
            _CheckWork.DoWork += new DoWorkEventHandler(_CheckWork_DoWork);
            _CheckWork.ProgressChanged += new ProgressChangedEventHandler(_CheckWork_ProgressChanged);
            // Must be true before RunWorkerAsync, because ReportProgress throws
            // InvalidOperationException otherwise.
            _CheckWork.WorkerReportsProgress = true;
            _CheckWork.RunWorkerAsync();
        }
        
        //更新提示信息
        private void _CheckWork_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The check worker reports only 100, so this marks the end of the check.
            if (e.ProgressPercentage ==100)
            {
                //检查新更新
                if (_UpdateText.Contains("|") == false)
                {
                    // Text without '|' (including the empty text left by a failed fetch) counts as
                    // a failure. The label becomes a link whose Tag is later opened by
                    // lbInfo_MouseLeftButtonUp.
                    this.lbInfo.Text = string.Format(My.Res("Update.CheckFail"), My.HomeUrl);
                    this.lbInfo.Tag = My.HomeUrl;
                    this.lbInfo.TextDecorations = System.Windows.TextDecorations.Underline;
                    this.lbInfo.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    // For "1.2|Fixes", parts[0] is "1.2" and parts[1] is "Fixes"; anything after a
                    // second '|' is ignored.
                    string[] parts = _UpdateText.Split('|');
                    string latestVer = parts[0];

                    if (My.HaveNewVer(latestVer))
                    {
                        this.lbInfo.Text = My.Res("Update.HaveNew") + latestVer;
                        this.tbInfo.Text = parts[1];
                        // This is the only place btOK is made visible, so a download can start
                        // only after a newer version is found.
                        btOK.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.lbInfo.Text = My.Res("Update.NoNew");
                    } 
                }
            }
        }
        
        //检查更新
        private void _CheckWork_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reset so that a failed request leaves no text from an earlier check.
            _UpdateText = "";
            try
            {
                _UpdateText = NetHelper.GetHtml(My.UpdateUrl+ "update.txt");
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            // Reached on success and on failure alike, so the UI is always updated.
            _CheckWork.ReportProgress(100);
        }
        
        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //开始下载包
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            btOK.Content = My.Res("Update.Updateing");
            // Disabled so that a second click cannot start another download.
            btOK.IsEnabled = false;
            btOK.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue);

            _UpdateWork = new BackgroundWorker(); 
            _UpdateWork.DoWork += new DoWorkEventHandler(_UpdateWork_DoWork);
            _UpdateWork.ProgressChanged += new ProgressChangedEventHandler(_UpdateWork_ProgressChanged);
            _UpdateWork.WorkerReportsProgress = true;
            _UpdateWork.RunWorkerAsync();
        }
        
        //提示下载进度
        private void _UpdateWork_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // 100 is treated as completion; any other value is shown as progress on the button,
            // e.g. 42 becomes "42%".
            if (e.ProgressPercentage==100)
            {
                if (_NewVersionDownloadComplete )
                {
                     IsUpdateReady = true;
                    this.Close();
                }
                else
                {
                    Msgbox.Error(string.Format(My.Res("Update.DownloadFail"), My.HomeUrl));
                    this.Close();
                } 
            }
            else
            {
                btOK.Content = e.ProgressPercentage.ToString() +"%";
            }
        }
        
        //下载包
        private void _UpdateWork_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string destFile = My.DocPath("update.zip");
                // Any existing file is removed before downloading to the same path.
                if (File.Exists(destFile)) File.Delete(destFile);
                NetHelper.Download(My.UpdateUrl + "update.zip", destFile, _UpdateWork);
                // Reached only when Download returns without throwing.
                _NewVersionDownloadComplete = true;

            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                _NewVersionDownloadComplete = false;
            }

            _UpdateWork.ReportProgress(100);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        } 

        //打开主页
        private void lbInfo_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tag is set only in the failed-check branch, so clicking the label otherwise does
            // nothing.
            if (this.lbInfo.Tag!=null)
            {
                ShellHelper.Open(this.lbInfo.Tag.ToString());
                this.Close();
            }
        }
          
	}
}
