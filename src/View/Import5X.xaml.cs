/*
 * Dialog that imports data from a folder checked by VStartHelper.IsPathOf5X into the owning Main
 * window's data. On load it fills the path box with a default folder, and any edit to the path
 * enables OK only while the path passes that check. OK asks for confirmation, imports with the two
 * checkbox options and reports errors or success. On success it reloads the main window and
 * re-registers its hot keys before closing.
 */
using System.Windows;
using System.Windows.Controls;
using VStart.Common;
using VStart.UControl;
using VStart.Model;
using VStart.Controller;

namespace VStart.View
{
    /// <summary>
    /// 导入数据程序主对话框
    /// </summary>
    public partial class Import5X : Window
    {
        /// <summary>
        /// Owning window whose Data is the import target and which is refreshed after a successful
        /// import.
        /// </summary>
        Main MainForm;
        /*--------------------------------------------APIs-----------------------------*/

        #region 导入5X数据初始化(MainForm)
        /// <summary>
        /// 导入5X数据初始化
        /// </summary>
        public Import5X(Main MainForm)
        {
            InitializeComponent();
            this.MainForm = MainForm;
        }
        #endregion
        /*--------------------------------------------EVENTS-----------------------------*/

        #region 关闭(sender, e)
        /// <summary>
        ///  关闭
        /// </summary>
        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region 窗口加载(sender, e)
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            xfMain.Title = My.Res("Import5X.Title");
            this.Topmost = Config.AlwaysTop == 1;
            this.tbSelect.Text = VStartHelper.GetDefPathOf5X();
        }
        #endregion

        #region 导入(sender, e)
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            if (!Msgbox.Confirm(My.Res("Import5X.Sure"))) return;
            // A null (indeterminate) checkbox counts as checked for cbFolder and unchecked for
            // cbCover.
            string errInfo=VStartHelper.ImportDataOf5X(MainForm.Data,this.tbSelect.Text, this.cbFolder.IsChecked??true,this.cbCover.IsChecked??false);
            // A non-empty string signals failure, and the dialog stays open so the user can change
            // the path or options.
            if (!string.IsNullOrEmpty(errInfo))
            {
                Msgbox.Error(My.Res("Import5X.Error") + "\n\n" + errInfo);
                return;
            }
            Msgbox.Show(My.Res("Import5X.OK"));
            MainForm.LoadData();
            // Hot keys are unregistered and then registered again, after LoadData, so that they
            // come from the reloaded data.
            MainForm.UnRegHotKey();
            MainForm.RegHotKey();
            this.Close();
        }
        #endregion

        #region 改变路径(sender, e)
        private void btSelect_Click(object sender, RoutedEventArgs e)
        {
            string value = My.OpenFolderDlg(this.tbSelect.Text);
            // An empty result, such as from a cancelled picker, leaves the current path unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                if (!VStartHelper.IsPathOf5X(value))
                {
                    Msgbox.Show(My.Res("Import5X.SelectNot5X"));
                    return;
                }
                this.tbSelect.Text = value;
            }
        }
        private void tbSelect_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typed paths are checked the same way as picked ones, and OK stays disabled until the
            // path passes.
            this.btOK.IsEnabled = VStartHelper.IsPathOf5X(this.tbSelect.Text);
        }
        #endregion
    }
}
