/*
 * Boots the application: command-line arguments either run a one-shot job (applying an update,
 * reporting install or uninstall) and exit, or set debug mode or an update URL before normal
 * startup. Normal startup sets green mode, seeds the per-user data, config and background files,
 * loads the config and a language dictionary, and deletes leftovers of a previous update.
 * base.OnStartup raises the Startup event, where Application_Startup uses a named mutex to keep a
 * single instance and points StartupUri at the main window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using VStart.Common;
using VStart.Controller;
using VStart.ICSharpCode.SharpZipLib;

namespace VStart
{
    public partial class App : Application
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                // Arguments are rejoined with spaces so a path split by the shell survives:
                // ["u-C:\Program", "Files\VStart"] becomes "u-C:\Program Files\VStart", and Update
                // receives "C:\Program Files\VStart".
                string Arg = string.Join(" ", e.Args);//参数
                // The prefix test ignores case, and Length > 2 ensures a non-empty target path
                // follows "u-".
                if (Arg.Length > 2 && Arg.Substring(0, 2).ToLower().Equals("u-"))
                {
                    //更新代码
                    this.Update(Arg.Substring(2));
                    //退出
                    base.OnStartup(e);
                    // Each one-shot job exits the process right after base.OnStartup, so none of
                    // the normal startup below runs.
                    Environment.Exit(0);
                    return;
                }
                else if (Arg.ToLower().Equals("install"))
                {
                    //统计
                    string Qid = RegistryHelper.GetQID();
                    string Lang = "1";
                    StatHelper.SendInstall(Qid, Lang);
                    //退出
                    base.OnStartup(e);
                    Environment.Exit(0);
                    return;
                }
                else if (Arg.ToLower().Equals("uninstall"))
                {
                    StatHelper.SendUnInstall();
                    base.OnStartup(e);
                    Environment.Exit(0);
                    return;
                }
                else if (Arg.Equals("debug"))
                {
                    // Compared case-sensitively against the whole joined string, so it applies
                    // only when "debug" is the sole argument; Application_Startup then lets a
                    // second instance start.
                    VStart.Common.My.DebugMode = true;
                }
                else if (e.Args[0].ToLower().Equals("update") && e.Args.Length > 1)
                {
                    // Unlike the other cases this reads the raw arguments, taking the second one
                    // as the URL; any further arguments are ignored.
                    VStart.Common.My.UpdateUrl = e.Args[1];
                }
            }
            //Green模式
            VStart.Common.My.GreenMode = VStart.Common.My.AppFile("Green").Exists || VStart.Common.My.AppFile("Green.txt").Exists;
            //处理配置文件和数据文件，将程序目录中的数据和配置复制到文档的目录中进行存放
            this.DealConfigData();
            //读取Config与Data文件
            Model.Config.LoadConfig();
            //载入多语言
            this.LoadLanguage();
            //清除上次更新残留
            try
            {
                // Each delete has its own empty catch so a locked file cannot stop startup or skip
                // the other delete.
                System.IO.File.Delete(VStart.Common.My.DocPath(VStart.Common.My.Res("Main.All.UpdateExe")));
            }
            catch { }
            try
            {
                System.IO.File.Delete(VStart.Common.My.DocPath("update.zip"));
            }
            catch { }
            //正常运行
            base.OnStartup(e);
        }

        /// <summary>
        /// Stops running copies, extracts update.zip from the running executable's folder into
        /// ToPath, and relaunches VStart6.exe from ToPath. The relaunch happens even when
        /// extraction fails, after the error is logged and shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update(string ToPath)
        {
            try
            {
                // The pause here and the one after the kills give the processes time to exit and
                // release their files before extraction overwrites them.
                System.Threading.Thread.Sleep(2000);
                //关闭所有正在运行的主程序和Exe进程
                SystemHelper.KillProcesses("VStart6.exe");
                SystemHelper.KillProcesses("StartButtonExe.exe");
                Thread.Sleep(500);
                //读取zip路径
                System.IO.FileInfo fil = new FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                string zipPath = System.IO.Path.Combine(fil.Directory.FullName, "update.zip");
                //解压
                ICSharpCode.SharpZipLib.ZipClass.UnZip(zipPath, ToPath, "");
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                Msgbox.Error(string.Format(My.Res("Main.All.UpdateFail"), ex.Message));
            }
            //延迟一下
            Thread.Sleep(1000);
            //启动主程序
            if (WindowsHelper.GetWindowsVersion() == WindowsHelper.WindowsVersion.XP)
            {
                ShellHelper.Open(System.IO.Path.Combine(ToPath, "VStart6.exe"), "", ToPath);
            }
            else
            {
                ShellHelper.Open("ss:\\Windows\\explorer.exe", System.IO.Path.Combine(ToPath, "VStart6.exe"), ToPath);
            }

        }

        /// <summary>
        /// Seeds the document folder: Data.vs and Config.vs come from the program folder when a
        /// copy exists there, else from the Files\Init templates, and an existing document copy is
        /// never replaced. Each block has its own catch so one failure still lets the others run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DealConfigData()
        {
            //数据
            try
            {
                // The path is assigned before the existence check, so My.DataFile points at the
                // document copy even when the copy below fails; the same holds for My.ConfigFile.
                My.DataFile = My.DocPath("Data.vs");
                if (!File.Exists(My.DataFile))
                {
                    string OldDataFile = My.AppPath("Data.vs");
                    if (File.Exists(OldDataFile))
                    {
                        //旧版升级
                        File.Copy(OldDataFile, My.DataFile, true);
                    }
                    else
                    {
                        //初始化
                        File.Copy(VStart.Common.My.AppPath("Files\\InitData.vs"), My.DataFile, true);
                    }
                }
            }
            catch { }
            //配置
            try
            {
                My.ConfigFile = My.DocPath("Config.vs");
                if (!File.Exists(My.ConfigFile))
                {
                    string OldConfigFile = My.AppPath("Config.vs");
                    if (File.Exists(OldConfigFile))
                    {
                        //旧版升级
                        File.Copy(OldConfigFile, My.ConfigFile, true);
                    }
                    else
                    {
                        //初始化
                        File.Copy(VStart.Common.My.AppPath("Files\\InitConfig.vs"), My.ConfigFile, true);
                    }
                }
            }
            catch { }
            //背景图
            try
            {
                string BGDir = System.IO.Path.Combine(My.DocDir(), "Background");
                // Bundled backgrounds are copied only when the folder is first created, so images
                // the user later removes are not restored; only top-level files are copied.
                if (!System.IO.Directory.Exists(BGDir))
                {
                    System.IO.Directory.CreateDirectory(BGDir);
                    //复制自带的到文件夹中
                    DirectoryInfo dir = My.AppDir("Background");
                    foreach (FileInfo fil in dir.GetFiles())
                    {
                        fil.CopyTo(System.IO.Path.Combine(BGDir, fil.Name), true);
                    }

                }
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            //启动实例检查
            bool ret;
            // ret is true only when this process created the mutex, and initiallyOwned makes it
            // the owner.
            Mutex = new System.Threading.Mutex(true, "VStart6", out ret);
            if (!ret && e.Args.Length > 0 && e.Args[0].Equals("restart"))
            {
                //重启：等待原有实例退出
                try { ret = Mutex.WaitOne(10000); } catch (AbandonedMutexException) { ret = true; }
            }
            if (!ret && !VStart.Common.My.DebugMode)
            {
                //已经运行，通知原有实例
                try
                {
                    // The global atom signals the running instance; failures are ignored since the
                    // process exits anyway.
                    SystemHelper.GlobalAddAtom("VStart6_Active");
                }
                catch
                { }
                Environment.Exit(0);
                return;
            }
            //启动
            Application.Current.StartupUri = new Uri("View/Main.xaml", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Kept in a field so the mutex stays referenced for the application's lifetime instead of
        /// becoming collectable once Application_Startup returns.
        /// </summary>
        private System.Threading.Mutex Mutex;


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadLanguage()
        {
            // zh-cn keeps the dictionary already merged; the comparison is case-sensitive, so
            // "ZH-CN" still tries to load a file.
            if (VStart.Common.My.Lang.Equals("zh-cn"))
            {

                return;
            }
            // The language code names the file, e.g. "en" loads _Language/en.xaml.
            ResourceDictionary dict = System.Windows.Application.LoadComponent(new System.Uri("_Language/" + VStart.Common.My.Lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            if (dict != null)
            {
                // At least one merged dictionary must already exist or RemoveAt throws; if the
                // load yields no ResourceDictionary the current one stays.
                this.Resources.MergedDictionaries.RemoveAt(0);
                this.Resources.MergedDictionaries.Add(dict);
            }
        }
    }
}
