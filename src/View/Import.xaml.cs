/*
 * Builds a two-root checkbox tree, Desktop and Start Menu, from the .lnk shortcuts found in the
 * all-users and per-user folders, then lets the user tick entries and hands the ticked ones to the
 * main window as one Shortcut tree. The BackgroundWorker only pauses and reports 100. The scan
 * itself runs in the ProgressChanged handler, which BackgroundWorker raises on the UI thread that
 * created it. btOK_Click reads the roots back from the tree's ItemsSource by index, so the
 * Desktop-then-Start-Menu order set in ScanCurrentShortcut must stay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using VStart.Common;
using VStart.Controller;
using VStart.Model;
using VStart.UControl;

namespace VStart.View
{
    /// <summary>
    /// Interaction logic for Import.xaml
    /// </summary>
    public partial class Import : System.Windows.Window
    {
        BackgroundWorker bgWork;
        Main MainForm;
        /// <summary>
        /// Rebuilt on each scan and bound as the tree's ItemsSource; btOK_Click casts the
        /// ItemsSource back to this list type.
        /// </summary>
        List<XTreeNode> RootList;
        /// <summary>
        /// Counts new file nodes for the current root; it is reset before each root, so each root
        /// gets its own cap.
        /// </summary>
        int iFileCount;

        public Import( Main MainForm )
        {
            this.MainForm = MainForm;
            InitializeComponent();
        }

        // Form Loaded
        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            this.xfMain.Title = My.Res( "Main.Menu.Import" );
            this.Topmost = ( Config.AlwaysTop == 1 );

            // 생성 백그라운드
            bgWork = new BackgroundWorker();
            bgWork.DoWork += new DoWorkEventHandler( bgWork_DoWork );
            bgWork.ProgressChanged += new ProgressChangedEventHandler( bgWork_ProgressChanged );
            bgWork.WorkerReportsProgress = true;
            bgWork.RunWorkerAsync();
        }

        private void bgWork_ProgressChanged( object sender, ProgressChangedEventArgs e )
        {
            // The worker reports only 100, so this block runs once per load.
            if ( e.ProgressPercentage == 100 ) {
                try {
                    ScanCurrentShortcut();
                    this.tvMain.ItemsSource = RootList;
                } catch ( Exception ex ) {
                    Log.Error( ex.ToString() );
                }
                // The button is enabled even when the scan logged an error, because both roots are
                // added before anything can throw.
                this.btOK.IsEnabled = true;
                this.lbLoading.Content = My.Res( "Import.Select" );
            }
        }

        private void bgWork_DoWork( object sender, DoWorkEventArgs e )
        {
            // The worker does no scanning; it waits 200 ms and then reports 100.
            Thread.Sleep( 200 );
            bgWork.ReportProgress( 100 );
        }

        private void ScanCurrentShortcut()
        {
            RootList = new List<XTreeNode>();

            DirectoryInfo dirDesktopGlobal = new DirectoryInfo( SystemHelper.GetSystemPath( 25 ) );
            DirectoryInfo dirDesktop = new DirectoryInfo( SystemHelper.GetSystemPath( 0 ) );
            DirectoryInfo dirProgramsGlobal = new DirectoryInfo( SystemHelper.GetSystemPath( 23 ) );
            DirectoryInfo dirPrograms = new DirectoryInfo( SystemHelper.GetSystemPath( 2 ) );

            // The first argument is the checked state, which new children copy from their parent:
            // Desktop entries start ticked and Start Menu entries start unticked.
            XTreeNode xnDesktop = new XTreeNode( true, My.Image( "dir" ), My.Res( "Import.Desk" ), My.Res( "Import.Desk" ), null );
            RootList.Add( xnDesktop );

            XTreeNode xnStartMenu = new XTreeNode( false, My.Image( "dir" ), My.Res( "Import.StartMenu" ), My.Res( "Import.StartMenu" ), null );
            RootList.Add( xnStartMenu );

            try {
                // Desktop
                iFileCount = 0;
                // The global and per-user folders feed the same root. FindChild merges folders
                // with the same name and skips a repeated shortcut name, so a shortcut present in
                // both folders appears once, taken from the global folder scanned first.
                SearchDirectories( dirDesktopGlobal, xnDesktop );
                SearchDirectories( dirDesktop, xnDesktop );

                // Startedmenu
                iFileCount = 0;
                SearchDirectories( dirProgramsGlobal, xnStartMenu );
                SearchDirectories( dirPrograms, xnStartMenu );

                xnDesktop.RemoveSimpleParent();
                xnStartMenu.RemoveSimpleParent();

                xnDesktop.SortedChild();
                xnStartMenu.SortedChild();
            } catch ( Exception ex ) {
                Log.Error( ex.ToString() );
            }
        }

        private void SearchDirectories( DirectoryInfo dirCurrent, XTreeNode xnParent )
        {
            XTreeNode xnNew;

            // 하위폴더 검색
            foreach ( DirectoryInfo dir in dirCurrent.GetDirectories() ) {
                xnNew = xnParent.FindChild( dir.Name );
                bool bNew = ( xnNew == null );
                if ( bNew ) {
                    xnNew = new XTreeNode( xnParent.IsChecked, My.Image( "dir" ), dir.Name, dir.FullName, xnParent );
                    xnNew.SortedKey = "dir_" + dir.Name;
                }

                SearchDirectories( dir, xnNew );
                if ( xnNew.Children.Count > 0 && bNew ) {
                    xnParent.Children.Add( xnNew );
                }
            }

            // 파일정보
            foreach ( FileInfo file in dirCurrent.GetFiles() ) {
                // Only .lnk files are considered; the target path is then read from each link.
                if ( !file.Extension.ToLower().Equals( ".lnk" ) ) {
                    continue;
                }

                string strFileName = file.FullName;
                string url = ShellLinkHelper.GetShellLinkUrl( strFileName );

                // Targets under any drive's \windows\ folder are skipped, as are targets that are
                // not .exe files.
                if ( url.ToLower().Contains( ":\\windows\\" ) ) {
                    continue;
                }
                if ( !Path.GetExtension( url ).ToLower().Equals( ".exe" ) ) {
                    continue;
                }

                string strUrlName = Path.GetFileNameWithoutExtension( url ).ToLower();
                if ( strUrlName.Contains( "uninst" ) ) {
                    continue;
                }

                // Targets whose file name starts with "unins", such as unins000.exe, are skipped,
                // in addition to names containing "uninst".
                if ( strUrlName.Length >= 5 && strUrlName.Substring( 0, 5 ).Equals( "unins" ) ) {
                    continue;
                }

                string strName = Path.GetFileNameWithoutExtension( strFileName );
                string lowerName = strName.ToLower();
                // The shortcut's own name is also filtered by English and Chinese words for
                // uninstall, help and about.
                if ( lowerName.Contains( "卸载" ) || lowerName.Contains( "uninstall" ) || lowerName.Contains( "帮助" ) || lowerName.Contains( "help" )
                        || lowerName.Contains( "about" ) || lowerName.Contains( "关于" ) ) {
                    continue;
                }

                XTreeNode xnChild = xnParent.FindChild( strName );
                // A name already present under this parent is skipped without being counted.
                if ( xnChild == null ) {
                    iFileCount++;
                    // The count reaches 100 on the 100th new file, which returns before being
                    // added, so each root holds at most 99 files. The return only ends this folder
                    // level; any later new file increments the count again and returns at once.
                    if ( iFileCount >= 100 ) {
                        return;
                    }

                    xnChild = new XTreeNode( xnParent.IsChecked, IconHelper.GetFileIcon( strFileName ), strName, strFileName, xnParent );
                    xnChild.SortedKey = "file_" + strName;
                    xnParent.Children.Add( xnChild );
                    continue;
                }
            }
        }

        private void xfMain_CloseClick( object sender, RoutedEventArgs e )
        {
            this.Close();
        }

        private void btOK_Click( object sender, RoutedEventArgs e )
        {
            try {
                List<XTreeNode> roots = (List<XTreeNode>)this.tvMain.ItemsSource;
                XTreeNode xnDesktop = roots[ 0 ];
                XTreeNode xnStartMenu = roots[ 1 ];

                // Only a state equal to false counts as unselected, so any other state of either
                // root lets the import go ahead.
                if ( xnDesktop.IsChecked == false && xnStartMenu.IsChecked == false ) {
                    Msgbox.Info( My.Res( "Import.PSelect" ) );
                    return;
                }

                bool bKeepFolders = this.cbDir.IsChecked ?? false;

                // A fresh container whose Root comes from the main window collects both roots'
                // selections before AddShortcuts receives it in one call.
                Shortcut nshortcut = new Shortcut();
                nshortcut.Root = MainForm.GetSCDataRoot();
                XTreeNodeToSCData( xnDesktop, nshortcut, bKeepFolders );
                XTreeNodeToSCData( xnStartMenu, nshortcut, bKeepFolders );

                MainForm.AddShortcuts( nshortcut );
            } catch ( Exception ex ) {
                Log.Error( ex.ToString() );
            }

            // The window closes whether or not the import succeeded; errors are only logged.
            this.Close();
        }

        /// <summary>
        /// Copies checked nodes into sc. A node with no children is a file, and its ToolTip holds
        /// the .lnk path. With bKeepFolders false, folder contents are flattened into sc.
        /// </summary>
        private void XTreeNodeToSCData( XTreeNode xnNode, Shortcut sc, bool bKeepFolders )
        {
            Shortcut nsc;
            foreach ( XTreeNode xnChild in xnNode.Children ) {
                // Any state other than false is walked, so a folder that is only partly ticked
                // still contributes its ticked children.
                if ( xnChild.IsChecked != false ) {
                    if ( xnChild.Children.Count == 0 ) {
                        // File is Selected
                        nsc = ShellLinkHelper.GetShellLinkInfo( xnChild.ToolTip );
                        sc.Add( nsc );
                    } else {
                        // For example, with bKeepFolders false, a ticked file inside Desktop\Tools
                        // is added directly to sc with no Tools folder entry.
                        if ( bKeepFolders ) {
                            // Keep the folder structure
                            nsc = new Shortcut( xnChild.Name, "", "" );
                            nsc.IsFolder = true;
                            sc.Add( nsc );
                            XTreeNodeToSCData( xnChild, nsc, bKeepFolders );
                        } else {
                            XTreeNodeToSCData( xnChild, sc, bKeepFolders );
                        }
                    }
                }
            }
        }
    }
}
