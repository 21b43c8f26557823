/*
 * Shows the system functions as tabs, one per group from SysFuncHelper.LoadSysFunc, and lists a
 * group's entries in lstMain when its tab is selected. Clicking an entry may first ask for an
 * argument (a folder, a process or a window), which is appended to the entry's Url after a space.
 * The chosen Shortcut is then handed back through DataContext with DialogResult true. The mouse
 * wheel pages through the list.
 */
using System.Windows.Controls;

using System.Windows;
using System.Windows.Input;

using VStart.Model;
using VStart.Common;
using VStart.Controller;
using VStart.UControl;

namespace VStart.View
{
	public partial class AddFunc : System.Windows.Window 
    {
        /// <summary>
        /// Each top-level item is a group Shortcut whose own children are the selectable functions,
        /// as the selection handler enumerates them.
        /// </summary>
        private SCData _DataList = new SCData();
        public AddFunc()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.xfMain.Title = My.Res("Main.Menu.AddFunc");
            LoadFunc(); 
            // Topmost only when Config.AlwaysTop is exactly 1; any other value leaves the window
            // normal.
            this.Topmost = Config.AlwaysTop==1;
        }

        #region 载入和切换功能
         
        private void LoadFunc()
        { 
            _DataList = SysFuncHelper.LoadSysFunc();

            // Cleared first so that loading again does not duplicate tabs.
            this.tabMain.Items.Clear();

            TabItem tab;
            foreach (Shortcut s in _DataList)
            { 
                tab = new TabItem();
                tab.Header = s.Name;
                // The group itself is kept in Tag, so the selection handler can enumerate its
                // children without a lookup.
                tab.Tag = s;  
                this.tabMain.Items.Add(tab);
            }

            if (this.tabMain.Items.Count > 0) 
            { 
                // Selecting the first tab runs tabMain_SelectionChanged, which fills the list;
                // with no groups there is no tab and the list stays empty.
                this.tabMain.SelectedIndex = 0; 
            } 
        }

        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tabMain_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        { 
            TabItem ti = (TabItem)e.AddedItems[0];
            Shortcut group = (Shortcut)ti.Tag;

            // Cleared so entries from the previously selected tab do not remain.
            lstMain.Clear();

            XListItem item;
            foreach (Shortcut s in group)
            { 
                item = lstMain.AddItem(s.Name, s, null, false); 
                item.Tag = s;
            }
            // Layout runs once after all items are added, and icons are loaded only after that.
            lstMain.Layout();
            lstMain.LoadIconSync();
        }

        #endregion

        #region 功能选择

        //选择某个功能
        private void lstMain_ItemClick(object sender, RoutedEventArgs e)
        {
            XList.ItemClickRoutedEventArgs args = (XList.ItemClickRoutedEventArgs)e;
            Shortcut func = (Shortcut)args.Item.Tag;

            //对不同的功能进行处理
            switch (func.Url)
            {
                // A function that needs an argument opens a picker first; on cancel it returns
                // early, so the window stays open and no DialogResult is set. Any other Url falls
                // through unchanged.
                case "#ClearFolder":
                    if (GetFolderFunc(func)==false) return;
                    break;
                case "#KillProgram":
                    if (GetProcessFunc(func)==false) return;
                    break;
                case "#SetProcessMemory":
                    if (GetProcessFunc(func)==false) return;
                    break;
                case "#ShowWindow":
                    if (GetWindowFunc(func)==false) return;
                    break;
            }  
            
            // func is the same instance held in _DataList via Tag, so its Url is changed in place,
            // e.g. "#ClearFolder" becomes "#ClearFolder C:\Temp".
            this.DataContext = func;
            this.DialogResult = true;
            this.Close(); 
        }

        private bool GetWindowFunc(Shortcut func)
        {
            // The picker's DataContext starts as an empty Shortcut, and after OK the chosen value
            // is read back from its Url.
            SelectProc win = new SelectProc(SystemHelper.GetWindowTexts());
            Shortcut result = new Shortcut();
            win.DataContext = result;

            if (win.ShowDialog()==true)
            {
                func.Url += " " + ((Shortcut)win.DataContext).Url;
                return true;
            }
            return false;
        }

        //选择进程
        private bool GetProcessFunc(Shortcut func)
        {
            // Same pattern as GetWindowFunc, but the picker is filled from
            // SystemHelper.GetProcesses; both #KillProgram and #SetProcessMemory use it.
            SelectProc win = new SelectProc(SystemHelper.GetProcesses());
            Shortcut result = new Shortcut();
            win.DataContext = result;

            if (win.ShowDialog() == true)
            {
                func.Url += " " + ((Shortcut)win.DataContext).Url;
                return true;
            }
            return false;
        }

        //选择目录
        private bool GetFolderFunc(Shortcut func)
        {
             string folderPath=My.OpenFolderDlg("");
             // A null or empty path means the folder dialog was cancelled, so false is returned
             // and nothing is appended.
             if (string.IsNullOrEmpty(folderPath)==false) 
             { 
                 func.Url += " " + folderPath;
                 return true;
             }
             return false;
        }
        #endregion

        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative Delta (wheel turned toward the user) moves to the next page.
            bool down = e.Delta < 0;
            XList list = this.lstMain;

            if (down)
            {
                // Pages run from 1 to PageCount, and both guards keep GoPage within that range.
                if (list.PageIndex < list.PageCount)
                {
                    list.GoPage(list.PageIndex + 1, true);
                }
            }
            else
            {
                if (list.PageIndex > 1)
                {
                    list.GoPage(list.PageIndex - 1, true);
                }
            }
        }
	}

}
