/*
 * Runs a two-step first-run wizard for the main window. The first OK click switches to the import
 * options and, if VStartHelper finds a default 5X path, offers to close and open Import5X instead.
 * The second click scans the checked locations (desktops and start menus, global then per-user)
 * for .lnk files and filters them. It then passes the survivors to the main window in one
 * AddShortcuts call. A Hashtable of link targets, shared across the whole scan, keeps duplicates
 * out.
 */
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
        /// <summary>
        /// The main window is kept for AddShortcuts, GetSCDataRoot and for handing to Import5X.
        /// </summary>
        public Welcome(Main MainForm)
        {
            _ParentForm = MainForm;
            InitializeComponent();
        }
        private Main _ParentForm;
        /// <summary>
        /// Counts OK clicks: 0 shows step two, and any later click runs the import.
        /// </summary>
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

                // A null or empty path means nothing was found, so no import prompt is shown.
                string path5X = VStartHelper.GetDefPathOf5X();
                if (string.IsNullOrEmpty(path5X)==false)
                {
                    if (Msgbox.Confirm(My.Res("Import5X.Find"))==true )
                    { 
                        // This window closes before Import5X is shown modally; _Step is still
                        // incremented after that dialog returns.
                        this.Close();
                        Import5X import5XForm = new Import5X(_ParentForm);
                        import5XForm.ShowDialog();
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
                // Keyed by resolved link target across all scanned folders, so a program linked
                // from both desktop and start menu is added only once.
                Hashtable done = new Hashtable();
                // Used as a container; AddShortcuts is called only when it holds at least one
                // entry.
                Shortcut result = new Shortcut();

                //第一项导入       
                if (this.cbImport1.IsChecked==true)
                {   
                    DirectoryInfo desktopGlobal = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.DesktopGlobal));
                    DirectoryInfo desktop = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.Desktop));
                    // The global folder is scanned before the user folder, so for a shared target
                    // the global link is the one kept.
                    AddLnkToShortcut(desktopGlobal, result, done);
                    AddLnkToShortcut(desktop, result, done);
                }
                //第二项导入
                if (this.cbImport2.IsChecked==true)
                { 
                    DirectoryInfo startMenuGlobal = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.StartMenuGlobal));
                    DirectoryInfo startMenu = new DirectoryInfo(SystemHelper.GetSystemPath(SystemHelper.PathType.StartMenu));
                    AddLnkToShortcut(startMenuGlobal, result, done);
                    AddLnkToShortcut(startMenu, result, done); 
                } 
                if (result.Count>0)
                {
                   _ParentForm.AddShortcuts(result);
                }  
            }
            catch (Exception ex)
            {
                // Any exception here abandons the whole import, so nothing collected so far is
                // added; it is only logged.
                Log.Error(ex.ToString());
            }
        }

        #region 扫描快捷方式

        private void AddLnkToShortcut(DirectoryInfo root, Shortcut list, Hashtable done)
        {
            // Subfolders are scanned before this folder's own files, so links in deeper folders
            // claim a target first.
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

            string lnkFile, url, exeName, name,lowerName;
            Shortcut shortcut;
            foreach (FileInfo f in root.GetFiles())
            {
                // The extension check ignores case, e.g. ".LNK" also matches.
                if (f.Extension.ToLower().Equals(".lnk"))
                {
                    lnkFile = f.FullName;
                    url = ShellLinkHelper.GetShellLinkUrl(lnkFile);

                    // The target is recorded before the filters run, so a rejected target also
                    // blocks later links to it.
                    if (done.ContainsKey(url) == false)
                    {
                        done.Add(url, url);
                        // Skips targets inside a windows folder on any drive, with case ignored.
                        if (url.ToLower().Contains(":\\windows\\")==false)
                        {
                            // Only links whose target is an .exe are kept.
                            if (Path.GetExtension(url).ToLower().Equals(".exe"))
                            {
                                exeName = Path.GetFileNameWithoutExtension(url).ToLower();
                                if (exeName.Contains("uninst")==false)
                                {
                                    // The length check guards Substring: "unins000" starts with
                                    // "unins" and is skipped, while "app" (length 3) passes.
                                    if (exeName.Length<5 ||  exeName.Substring(0,5).Equals("unins")==false)
                                    {
                                        // These filters look at the link's file name, not its
                                        // target, e.g. "Foo Help.lnk" gives "foo help" and is
                                        // dropped.
                                        name = Path.GetFileNameWithoutExtension(lnkFile);
                                        lowerName = name.ToLower();
                                        if ( 
                                            lowerName.Contains("卸载")==false &&
                                            lowerName.Contains("uninstall")==false &&

                                            lowerName.Contains("帮助")==false &&
                                            lowerName.Contains("help")==false &&
                                            lowerName.Contains("about")==false &&
                                            lowerName.Contains("关于")==false
                                            )
                                        {
                                            // The .lnk path, not the resolved target, is passed
                                            // for both path arguments.
                                            shortcut = new Shortcut(name,lnkFile,lnkFile);
                                            shortcut.Root=_ParentForm.GetSCDataRoot();
                                            list.Add(shortcut);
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
