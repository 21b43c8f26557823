/*
 * Scans every shortcut in the main window's data. Those whose URL ShellHelper.IsInvalid reports
 * are shown as a checkable tree that mirrors their folders, and the checked ones are deleted. The
 * scan starts only after a 200 ms background delay: Init then runs on the UI thread from
 * ProgressChanged, so the window appears first. Folders with no invalid entries are left out, and
 * each folder's Tag holds its count of invalid entries, shown through Name2. On OK, Delete walks
 * the checked and partly checked branches and removes each leaf's Shortcut by ID from all of the
 * data, then saves and reloads the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using VStart.Common;
using VStart.Controller;
using VStart.Model;
using VStart.UControl;

namespace VStart.View
{
    /// <summary>
    /// ClearInvalid.xaml 的交互逻辑
    /// </summary>
    public partial class ClearInvalid : System.Windows.Window
    {
        BackgroundWorker bgWorker;
        Main MainForm;
        List<XTreeNode> root;
        public ClearInvalid(Main MainForm)
        {
            InitializeComponent();
            this.MainForm = MainForm;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            xfMain.Title = My.Res("Settings.ClearInvalid");
            this.Topmost = Model.Config.AlwaysTop == 1;
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (ss, ee) =>
             {
                 Thread.Sleep(200);
                 bgWorker.ReportProgress(100);
             };
            bgWorker.ProgressChanged += (ss, ee) =>
            {
                if (ee.ProgressPercentage == 100)
                {
                    try
                    {
                        Init();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.ToString());
                    }
                    // root is assigned at the start of Init, so it exists here even if the scan
                    // failed. An empty first level means nothing invalid was found, and OK is
                    // enabled only in the other branch.
                    if (root[0].Children.Count == 0)
                    {
                        lbLoading.Content = My.Res("ClearInvalid.No");
                    }
                    else
                    {
                        tvMain.ItemsSource = root;
                        btOK.IsEnabled = true;
                        lbLoading.Content = My.Res("ClearInvalid.Select");
                    }
                }
            };
            bgWorker.WorkerReportsProgress = true;
            bgWorker.RunWorkerAsync();
        }

        private void Init()
        {
            root = new List<XTreeNode>();
            // The root starts checked, and every node copies its parent's state through the
            // constructor, which does not propagate, so the whole tree starts checked.
            var rootNode = new XTreeNode(
                 true, My.Image("dir"), My.Res("All.All"), My.Res("All.All"), null);
            root.Add(rootNode);
            try
            {
                foreach (var s in MainForm.Data)
                {
                    var node = new XTreeNode(
                        rootNode.IsChecked, My.Image("dir"), s.Name, s.Name, rootNode);
                    LoadData(s, node);
                    // Top-level entries with no invalid descendants are dropped.
                    if (node.Children.Count > 0)
                    {
                        SetCount(node);
                        rootNode.Children.Add(node);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            SetCount(rootNode);
            rootNode.IsExpanded = true;
        }
        /// <summary>
        /// Counts invalid leaves below a node: a leaf adds 1, and a folder adds its own Tag, which
        /// must already be set, so folders are counted bottom-up before being added. Example: two
        /// leaves and a subfolder with Tag 3 give 5 and Name2 " (5)".
        /// </summary>
        void SetCount(XTreeNode node)
        {
            int n = 0;
            foreach (var item in node.Children)
            {
                if (item.Children.Count > 0)
                {
                    n += (int)item.Tag;
                }
                else
                {
                    n++;
                }
            }
            node.Tag = n;
            node.Name2 = " (" + n + ")";
        }

        void LoadData(Shortcut shortcut, XTreeNode node)
        {
            foreach (var child in shortcut)
            {
                if (child.IsFolder)
                {
                    var folderNode = new XTreeNode(
                        node.IsChecked, My.Image("dir"), child.Name, child.Name, node);
                    LoadData(child, folderNode);
                    if (folderNode.Children.Count > 0)
                    {
                        SetCount(folderNode);
                        node.Children.Add(folderNode);
                    }
                }
                else
                {
                    if (ShellHelper.IsInvalid(child.Url))
                    {
                        var leafNode = new XTreeNode(
                                      node.IsChecked, My.Image("invalid"), child.Name, child.Url, node);
                        // The leaf keeps its Shortcut in Tag for Delete; having no children, it is
                        // never cast to int in SetCount.
                        leafNode.Tag = child;
                        node.Children.Add(leafNode);
                    }
                }
            }
        }

        private void xfMain_CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<XTreeNode> roots = (List<XTreeNode>)tvMain.ItemsSource;
                var rootNode = roots[0];
                // False at the root means nothing is checked; null means some are.
                if (rootNode.IsChecked == false)
                {
                    Msgbox.Info(My.Res("ClearInvalid.PSelect"));
                    return;
                }
                if (!Msgbox.Confirm(My.Res("ClearInvalid.Confirm")))
                {
                    return;
                }
                Delete(rootNode.Children);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            this.Close();
        }

        private void Delete(List<XTreeNode> nodes)
        {
            Shortcut shortcut;
            foreach (var node in nodes)
            {
                // Null and true both enter, because a partly checked folder still holds checked
                // leaves.
                if (node.IsChecked == null || node.IsChecked == true)
                {
                    if (node.Children.Count == 0)
                    {
                        shortcut = node.Tag as Shortcut;
                        if (shortcut != null)
                        {
                            MainForm.Data.DeleteInAll(shortcut.ID);
                        }
                    }
                    else
                    {
                        Delete(node.Children);
                    }
                }
            }
            // Save and reload run at the end of every call, recursive ones included.
            MainForm.Data.Save();
            MainForm.LoadData();
        }
    }
}
