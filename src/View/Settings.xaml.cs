/*
 * Shows and changes the application settings held in Config and applies them to the main window.
 * Window_Loaded copies each Config value into a check box or a combo index. btOK_Click writes them
 * back, saves, then updates the main form, restarting the program when the language changed. The
 * other buttons back up or restore data through VStartHelper, with a restore also restarting, or
 * close this window and open the cleanup or import dialog with the same main form.
 */
using System;
using System.Collections.Generic;
using VStart.Common;
using System.Windows;
using VStart.Model;

namespace VStart.View
{
    /// <summary>
    /// Settings.xaml 的交互逻辑
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// The main window passed in by the caller; it receives the changes after saving and is
        /// exited on restart.
        /// </summary>
        Main MainForm;

        //构建
        public Settings(Main MainForm)
        {
            this.MainForm = MainForm;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Config flags map to check boxes as 1 for checked, while the wheel, icon size,
            // language and tile values are used directly as combo indices, so they must lie within
            // each combo's item count.
            this.xfMain.Title = My.Res("Main.Menu.Settings");
            //开始菜单
            this.cbStartMenu.IsChecked = Config.StartMenu == 1;
            //开机启动
            this.cbStartUp.IsChecked = Config.StartUp == 1;
            //置顶
            this.cbAlwaysTop.IsChecked = Config.AlwaysTop == 1;
            //启动隐藏
            this.cbStartHide.IsChecked = Config.StartHide == 1;
            //托盘显示
            this.cbShowAtTray.IsChecked = Config.ShowAtTray == 1;
            //运行隐藏
            this.cbRunHide.IsChecked = Config.RunHide == 1;
            //自动隐藏
            this.cbAutoHide.IsChecked = Config.AutoHide == 1;
            //屏幕居中
            this.cbShowAtMiddle.IsChecked = Config.ShowAtMiddle == 1;
            //双击模式
            this.cbDoubleClickMode.IsChecked = Config.DoubleClickMode == 1;
            //无动画效果
            this.cbNoAni.IsChecked = Config.NoAni == 1;
            //滚轮模式
            this.cboMouseWheel.SelectedIndex = Config.MouseWheel;
            //图标尺寸
            this.cboIconSize.SelectedIndex = Config.IconSize;
            //语言
            this.cboLang.SelectedIndex = Config.Language;
            //磁贴效果
            this.cboPerMode.SelectedIndex = Config.PerMode;
            // The show/hide hot key is held as plain text and stored back unchanged.
            this.hkShowHide.Text = Config.SHHotKey;
            this.Topmost = Config.AlwaysTop == 1;
        }

        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            bool isChangeLang, isChangeSize;

            // IsChecked is nullable; GetValueOrDefault turns an unset state into 0.
            Config.StartMenu = cbStartMenu.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.ShowAtTray = cbShowAtTray.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.StartUp = cbStartUp.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.AlwaysTop = cbAlwaysTop.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.StartHide = cbStartHide.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.RunHide = cbRunHide.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.AutoHide = cbAutoHide.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.DoubleClickMode = cbDoubleClickMode.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.ShowAtMiddle = cbShowAtMiddle.IsChecked.GetValueOrDefault() ? 1 : 0;
            Config.NoAni = cbNoAni.IsChecked.GetValueOrDefault() ? 1 : 0;
            // SelectedIndex is stored as is, which is -1 when no item is selected.
            Config.MouseWheel = cboMouseWheel.SelectedIndex;

            // Compared before Config.Language is overwritten; comparing afterwards would always
            // give false.
            isChangeLang = Config.Language != cboLang.SelectedIndex;
            Config.Language = cboLang.SelectedIndex;
            Config.PerMode = cboPerMode.SelectedIndex;
            Config.SHHotKey = hkShowHide.Text;

            // Same order as the language check: compare first, then assign.
            isChangeSize = Config.IconSize != cboIconSize.SelectedIndex;
            Config.IconSize = cboIconSize.SelectedIndex;

            // Saved before any change is applied to the main form and before a restart.
            Config.SaveConfig();

            this.MainForm.Topmost = Config.AlwaysTop == 1;
            if (isChangeSize)
            {
                // A new icon size makes cached icons stale, so the cache is cleared and the data
                // reloaded.
                Controller.IconHelper.ClearIconCache();
                this.MainForm.LoadData();
            }

            if (Config.StartMenu == 1)
            {
                this.MainForm.LoadStartMenu();
            }
            else
            {
                this.MainForm.UnloadStartMenu();
            }

            if (Config.ShowAtTray == 1)
            {
                // With the tray turned on, it is unloaded and loaded again whether or not it was
                // already showing.
                this.MainForm.UnLoadTray();
                this.MainForm.LoadTray();
            }
            else
            {
                this.MainForm.UnLoadTray();
            }

            // Runs on every save, whether or not the click mode changed.
            this.MainForm.SetListClickMode();

            Close();

            // On a language change this window is already closed; a new process is started with
            // the "restart" argument and the current one exits.
            if (isChangeLang)
            {
                Controller.ShellHelper.Open(My.AppPath("VStart6.exe"), "restart", "");
                this.MainForm.Exit();
            }
        }

        private void btBackup_Click(object sender, RoutedEventArgs e)
        {
            // The suggested name is the current date in yyyyMMdd form with the .vbk6 extension; an
            // empty or null path does nothing.
            string vbkFile = My.SaveFileDlg(DateTime.Now.ToString("yyyyMMdd") + ".vbk6", "*.vbk6|*.vbk6");
            if (!string.IsNullOrEmpty(vbkFile))
            {
                if (Controller.VStartHelper.BackupVS6(vbkFile))
                {
                    Common.Msgbox.Info(string.Format(VStart.Common.My.Res("Settings.BackupOK"), vbkFile));
                }
                else
                {
                    Common.Msgbox.Error(My.Res("Settings.BackupFail"));
                }
            }
        }

        private void btRecovery_Click(object sender, RoutedEventArgs e)
        {
            string vbkFile = My.OpenFileDlg("*.vbk6|*.vbk6");
            if (!string.IsNullOrEmpty(vbkFile))
            {
                if (Controller.VStartHelper.RecoveryVS6(vbkFile))
                {
                    // A successful restore restarts the program the same way as a language change.
                    Controller.ShellHelper.Open(My.AppPath("VStart6.exe"), "restart", "");
                    this.MainForm.Exit();
                }
                else
                {
                    Common.Msgbox.Error(My.Res("Settings.RecoveryFail"));
                }
            }
        }

        private void btClearInvalid_Click(object sender, RoutedEventArgs e)
        {
            // This window closes before the modal dialog opens, so the two are never shown
            // together.
            this.Close();
            ClearInvalid ClearInvalidForm = new ClearInvalid(this.MainForm);
            ClearInvalidForm.ShowDialog();
        }

        private void btImport5X_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Import5X Import5XForm = new Import5X(this.MainForm);
            Import5XForm.ShowDialog();
        }
    }
}
