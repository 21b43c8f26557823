using System;

using System.Windows;
using System.IO;
using System.Collections;

using VStart.Model;
using VStart.Common;
using VStart.Controller;

namespace VStart.View
{
    /// <summary>
    /// Welcome.xaml 的交互逻辑
    /// </summary>
    public partial class Welcome : System.Windows.Window
    { 
        public Welcome(Main MainForm)
        {
            _ParentForm = MainForm;
            InitializeComponent();
        }
        private Main _ParentForm;
        private int _Step;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        { 
            this.Title = My.Res("Welcome.Welcome");
            this.Topmost = true;
        }

        

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //第一步
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            if (_Step == 0)
            {
                lbTitle1.Content = My.Res("Welcome.FirstRun1");
                lbTitle2.Content = My.Res("Welcome.FirstRun2");
                btOK.Content = My.Res("Welcome.Finish");
                gStep1.Visibility = Visibility.Collapsed;
                gStep2.Visibility = Visibility.Visible;

                string aa = VStartHelper.GetDefPathOf5X();
                if (string.IsNullOrEmpty(aa)==false)
                {
                    if (Msgbox.Confirm(My.Res("Import5X.Find"))==true )
                    { 
                        this.Close();
                        Import5X i = new Import5X(_ParentForm);
                        i.ShowDialog();
                    }  
                }
            }
            else
            {
                ImportFromSystem();
                this.Close();
            }
            _Step += 1;
        }

        private void ImportFromSystem()
        { 
            try
            {
                Hashtable t = new Hashtable();
                Shortcut result = new Shortcut();

                //第一项导入       
                if (this.cbImport1.IsChecked==true)
                {   
                    DirectoryInfo desktop2 = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.DesktopGlobal));
                    DirectoryInfo desktope = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.Desktop));
                    AddLnkToShortcut(desktop2, result, t);
                    AddLnkToShortcut(desktope, result, t);
                }
                //第二项导入
                if (this.cbImport2.IsChecked==true)
                { 
                    DirectoryInfo startMenu2 = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.StartMenuGlobal));
                    DirectoryInfo startMenu = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.StartMenu));
                    AddLnkToShortcut(startMenu2, result, t);
                    AddLnkToShortcut(startMenu, result, t); 
                } 
                if (result.Count>0)
                {
                   _ParentForm.AddShortcuts(result);
                }  
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        #region 扫描快捷方式

        private void AddLnkToShortcut(DirectoryInfo root, Shortcut list, Hashtable done)
        {
            foreach (DirectoryInfo d in root.GetDirectories())
            {
                // A subfolder that cannot be read is skipped, so the rest of the scan still counts.
                try
                {
                    AddLnkToShortcut(d, list, done);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                }
            }

            string s, ss, ss1, s2,s3;
            Shortcut xx;
            foreach (FileInfo f in root.GetFiles())
            {
                if (f.Extension.ToLower().Equals(".lnk"))
                {
                    s = f.FullName;
                    ss = ShellLinkHelper.GetShellLinkUrl(s);

                    if (done.ContainsKey(ss) == false)
                    {
                        done.Add(ss, ss);
                        if (ss.ToLower().Contains(":\\windows\\")==false)
                        {
                            if (Path.GetExtension(ss).ToLower().Equals(".exe"))
                            {
                                ss1 = Path.GetFileNameWithoutExtension(ss).ToLower();
                                if (ss1.Contains("uninst")==false)
                                {
                                    if (ss1.Length<5 ||  ss1.Substring(0,5).Equals("unins")==false)
                                    {
                                        s2 = Path.GetFileNameWithoutExtension(s);
                                        s3 = s2.ToLower();
                                        if ( 
                                            s3.Contains("卸载")==false &&
                                            s3.Contains("uninstall")==false &&

                                            s3.Contains("帮助")==false &&
                                            s3.Contains("help")==false &&
                                            s3.Contains("about")==false &&
                                            s3.Contains("关于")==false
                                            )
                                        {
                                            xx = new Shortcut(s2,s,s);
                                            xx.Root=_ParentForm.GetSCDataRoot();
                                            list.Add(xx);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }  
        }
        #endregion
    }
}
