/*
 * Turns a launcher target string into an action. Open resolves the path with
 * RelativeHelper.RealPath, then dispatches on the first character to internal commands, raw shell
 * commands, launcher commands, volume keys, control panel applets, stored text or refusal
 * messages. Any other target is opened as a file or folder through the shell32 ShellExecute
 * import. Tags embedded in the parameter string change how such a plain target starts: it is
 * skipped when its process already runs, or started elevated. The other public helpers test a
 * target (missing, executable, has a properties page) and show the shell properties sheet through
 * ShellExecuteEx. SendText is the only mutable shared state, and only the "+" prefix writes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using VStart.Common;

namespace VStart.Controller
{
    /// <summary>
    /// Windows Shell 打开目标
    /// </summary>
    public static class ShellHelper
    {
        /// <summary>
        /// Standard nShowCmd values for ShellExecute; only SW_SHOW is passed by the calls in this
        /// class.
        /// </summary>
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;
        //特殊的命令
        public const string MyComputer = "*EXPLORER.EXE /N,::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
        public const string MyDocument = "*Explorer.exe /n,::{450D8FBA-AD25-11D0-98A8-0800361B1103}";
        public const string Recycle = "*Explorer.exe /n,::{645FF040-5081-101B-9F08-00AA002F954E}";
        public const string NetWork = "*Explorer.exe /n,::{208D2C60-3AEA-1069-A2D7-08002B30309D}";
        /// <summary>
        /// Holds the text decoded by Encrypt.DeCode2 from the most recent "+" target; each such
        /// target overwrites it, and nothing in this class reads it.
        /// </summary>
        public static string SendText = "";

        #region shell32

        /// <summary>
        /// ShellExecuteEx 调用参数
        /// </summary>
        public struct ShellExecuteInfo
        {
            //这是该结构的大小。  
            public int cbSize;
            //此变量是一个标志数组,它决定了执行的信息;预先定义的值如下: 
            public uint fMask;
            //父窗口句柄
            public IntPtr hwnd;
            //有效值： 预定义协议之一的名称，或注册表中的可执行文件或文件夹的名称
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpVerb;
            //提供对其执行此进程的文件的地址。
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpFile;
            //提供与此进程有关的参数的地址。
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpParameters;
            //提供指定为默认目录的目录名的地址。
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpDirectory;
            //指定如果打开应用程序所要执行的操作类型。
            public int nShow;
            //所打开的应用程序的实例句柄。  
            public IntPtr hInstApp;
            //具体说明IDList 结构,如果MASK不包含SEE_MAsK_IDLIST,该成员为NULL。
            public IntPtr lpIDList;
            //文件类名或GUID
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpClass;
            //关联类的注册表键句柄。只有在定义了SEE_MASK_CLASSNAME, SEE_MASK_CLASSKEY的情况下才会要求它。
            public IntPtr hkeyClass;
            //快捷方式的热键。当MASK不包含SEE_MASK_HOTKEY时它忽略此参数。
            public uint dwHotKey;
            public IntPtr hIcon; //图标句柄
            public IntPtr hProcess; //已启动应用程序的进程的句柄
        };

        /// <summary>
        /// 执行文件或打开文件夹
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lpOperation">有效值： 预定义协议之一的名称，或注册表中的可执行文件或文件夹的名称</param>
        /// <param name="lpFile">提供对其执行此进程的文件的地址。</param>
        /// <param name="lpParameters">提供与此进程有关的参数的地址。</param>
        /// <param name="lpDirectory">提供指定为默认目录的目录名的地址。</param>
        /// <param name="nShowCmd">指定如果打开应用程序所要执行的操作类型。</param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        public static extern int ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters,
            string lpDirectory, int nShowCmd);

        /// <summary>
        /// 执行文件或打开文件夹
        /// </summary>
        /// <param name="executeInfo"></param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        private static extern bool ShellExecuteEx(ref ShellExecuteInfo executeInfo);

        #endregion

        #region public methods

        /// <summary>
        /// 以管理员方式打开
        /// </summary>
        /// <param name="exe"></param>
        /// <param name="parameter"></param>
        /// <param name="startup"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool OpenAsAdmin(string exe, string parameter, string startup)
        {
            // Any exception from Start is swallowed and reported as false, including a refused
            // elevation prompt or a missing file.
            try
            {
                using Process p = new Process();
                p.StartInfo.FileName = exe;
                p.StartInfo.WorkingDirectory = startup;
                p.StartInfo.Arguments = parameter;
                // The "runas" verb asks Windows to start the program elevated. Disposing the
                // Process object on return does not stop the started program.
                p.StartInfo.Verb = "runas";
                p.Start();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 打开指定文件
        /// </summary>
        /// <param name="url"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Open(string url)
        {
            // Same as calling the full overload with an empty parameter and startup, so an
            // existing file starts in its own folder.
            Open(url, "", "");
        }

        /// <summary>
        /// 打开指定文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parameter"></param>
        /// <param name="startup"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Open(string url,string parameter, string startup)
        {
            // The path is resolved before any test, so the prefixes and file checks all see the
            // resolved form; a null or empty result opens nothing.
            url = RelativeHelper.RealPath(url);
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // The first character selects a special target, and each prefix case returns. Any
            // other first character falls through to the normal file or folder handling below.
            switch (url.Substring(0, 1))
            {
                case "/":
                    InternalCommand(url, parameter, startup);
                    return;
                case "*":
                    Shell32(url.Substring(1));
                    return;
                case "#":
                    VsCmd(url.Substring(1));
                    return;
                case ">":
                    Media(url.Substring(1));
                    return;
                case "?":
                    // Control panel target: "?inetcpl.cpl" becomes Open("rundll32.exe",
                    // "shell32.dll,Control_RunDLL inetcpl.cpl", ""), which has no prefix and so
                    // takes the plain launch path.
                    Open("rundll32.exe", "shell32.dll,Control_RunDLL " + url.Substring(1),"");
                    return;
                case "+":
                    SendText = Encrypt.DeCode2(url.Substring(1));
                    return;
                case "^":
                    // These two target kinds are recognized but answered with a message instead of
                    // being run.
                    Msgbox.Show(My.Res("Main.Msg.NoSupportAL"));
                    return;
                case "<":
                    Msgbox.Show(My.Res("Main.Msg.NoSupportBat"));
                    return;
            }
            // Extension stays empty unless the target is an existing file, so the [admin] branch
            // below can only elevate existing .exe, .bat or .cmd files.
            string Extension = "";
            if (File.Exists(url))//文件存在
            {
                Extension = Path.GetExtension(url).ToLower();
                // .rdp files are handed to mstsc.exe from the system directory, quoted so paths
                // with spaces stay one argument. Parameter and startup are ignored, and no
                // activity is reported.
                if (Extension.Equals(".rdp"))//特殊处理 远程桌面
                {
                    string file = Path.Combine(Environment.SystemDirectory, "mstsc.exe");//windows远程桌面
                    ShellExecute(IntPtr.Zero, "open", file, "\"" + url + "\"", "", SW_SHOW);//调用程序打开
                    return;
                }
                FileInfo fileInfo = new FileInfo(url);
                // Activity is reported with commas removed: the bare file name for an existing
                // file, otherwise the whole target, so "a,b.txt" is sent as "ab.txt".
                StatHelper.SendActive(fileInfo.Name.Replace(",",""));
            }
            else
            {
                StatHelper.SendActive(url.Replace(",", ""));
            }
            // With no explicit working folder, an existing file starts in its own folder; for
            // example, C:\Tools\x.exe gets the startup folder C:\Tools.
            if (string.IsNullOrEmpty(startup) && File.Exists(url)) //文件存在
            {
                FileInfo f = new FileInfo(url);
                startup = f.Directory.FullName;
            }
            if (!string.IsNullOrEmpty(parameter))//参数不为空
            {
                // Tags are stripped before the parameter reaches the target. [nore] is handled
                // first, so "[nore][admin]" skips a running process and otherwise elevates.
                if (parameter.Contains("[nore]"))//不运行已经运行的进程
                {
                    parameter = parameter.Replace("[nore]","");
                    // Any non-null result from SystemHelper.GetProcessesByPath counts as already
                    // running, and the target is then not opened again.
                    if (SystemHelper.GetProcessesByPath(url) != null)//进程已经存在
                    {
                        return;
                    }
                }
                if (parameter.Contains("[admin]"))//以管理员方式打开
                {
                    parameter = parameter.Replace("[admin]", "");
                    // For other targets the [admin] tag is only removed, and the target is opened
                    // normally below.
                    if (Extension.Equals(".exe") || Extension.Equals(".bat") || Extension.Equals(".cmd"))
                    {
                        OpenAsAdmin(url, parameter, startup);
                        return;
                    }
                }
            }
            // Folders get a trailing backslash before being passed to the shell.
            if (Directory.Exists(url) && !url.EndsWith("\\"))
            {
                url = url + "\\";
            }
            // Only one return code is handled: 31, the ShellExecute code for a file with no
            // associated application. For that code the shell Open With dialog is shown for the
            // target; other codes are ignored.
            int ret = ShellExecute(IntPtr.Zero,"open",url,parameter,startup,SW_SHOW);
            switch (ret)//处理特殊错误
            {
                case 31:
                    //使用 Openas 让用户选择打开方式
                    ShellExecute(IntPtr.Zero, "open", "RUNDLL32.EXE", "shell32.dll,OpenAs_RunDLL \"" + url + "\"", "", SW_SHOW);
                    return;
            }
        }

        /// <summary>
        /// 内部命令
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parameter"></param>
        /// <param name="startup"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InternalCommand(string url,string parameter, string startup)
        {
            // Only "/AH/" is recognized, and it calls My.MainForm.ShowOrHide(false); any other
            // slash target does nothing.
            switch (url)
            {
                case "/AH/":
                    My.MainForm.ShowOrHide(false);
                    break;
            }
        }

        /// <summary>
        /// 多媒体命令
        /// </summary>
        /// <param name="keys"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Media(string keys)
        {
            // Each symbol is tested for presence, not counted. So ">++" calls VolumeUp once, and
            // ">+*" calls VolumeUp and then Mute; the order is always up, down, mute.
            if (keys.Contains("+"))
            {
                SoundHelper.VolumeUp();
            }
            if (keys.Contains("-"))
            {
                SoundHelper.VolumeDown();
            }
            if (keys.Contains("*"))
            {
                SoundHelper.Mute();
            }
        }

        /// <summary>
        /// Shell32 命令
        /// </summary>
        /// <param name="commandLine"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Shell32(string commandLine)
        {
            // Splits at the first space only: "Explorer.exe /n,::{...}" runs Explorer.exe with
            // "/n,::{...}", and text without a space runs with no parameters. The open verb is
            // always used, with no working folder.
            int i = commandLine.IndexOf(' ');
            string command = commandLine;
            string parameter = "";
            if (i >= 0)
            {
                command = commandLine.Substring(0, i);
                parameter = commandLine.Substring(i + 1);
            }
            ShellExecute(IntPtr.Zero, "open", command, parameter, "", SW_SHOW);
        }

        /// <summary>
        /// 虚拟开始菜单命令
        /// </summary>
        /// <param name="cmdContext"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void VsCmd(string cmdContext)
        {
            // Same first-space split as Shell32: "KillProgram notepad" gives the command
            // "KillProgram" and the parameter "notepad". Command names are matched
            // case-sensitively, and an unknown name does nothing.
            int i = cmdContext.IndexOf(' ');
            string command = cmdContext;
            string parameter = "";
            if (i >= 0)
            {
                command = cmdContext.Substring(0, i);
                parameter = cmdContext.Substring(i + 1);
            }
            switch (command)
            {
                case "IE":
                    Open("ss:\\Program Files\\Internet Explorer\\iexplore.exe");
                    break;
                case "FolderOption":
                    // These cases reuse Open with rundll32.exe, so they go through the same plain
                    // launch path and activity reporting.
                    Open("Rundll32.exe", "shell32.dll,Options_RunDLL 0","");
                    break;
                case "ShutDown":
                    PowerHelper.ExitWindows(PowerHelper.RestartOptions.PowerOff, true);
                    break;
                case "ReBoot":
                    PowerHelper.ExitWindows(PowerHelper.RestartOptions.Reboot, true);
                    break;
                case "LogOut":
                    PowerHelper.ExitWindows(PowerHelper.RestartOptions.LogOff, true);
                    break;
                case "LockMe":
                    Open("Rundll32.exe", "user32.dll,LockWorkStation","");
                    break;
                case "Suspend":
                    PowerHelper.ExitWindows(PowerHelper.RestartOptions.Suspend, true);
                    break;
                case "Dormancy":
                    PowerHelper.ExitWindows(PowerHelper.RestartOptions.Hibernate, true);
                    break;
                case "ScreenSavers":
                    SystemHelper.ScreenSavers();
                    break;
                case "MonitorOff":
                    SystemHelper.MonitorOff();
                    break;
                case "OpenCDRom":
                    SystemHelper.OpenCDRom();
                    break;
                case "CloseCDRom":
                    SystemHelper.CloseCDRom();
                    break;
                case "OCCDRom":
                    SystemHelper.OCCDRom();
                    break;
                case "O-CCDRom":
                    SystemHelper.OCCDRomDelay();
                    break;
                case "S-HDeskTop":
                    SystemHelper.ShowHideDesktopIcon();
                    break;
                case "S-HTaskBar":
                    SystemHelper.ShowHideTaskBar();
                    break;
                case "EmptyRecycle":
                    SystemHelper.EmptyRecycle();
                    break;
                case "ClearIEUrl":
                    SystemHelper.ClearIEUrl();
                    break;
                case "ClearIEHistory":
                    SystemHelper.ClearIEHistory();
                    break;
                case "ClearCookies":
                    SystemHelper.ClearCookies();
                    break;
                case "ClearIETempFiles":
                    SystemHelper.ClearIETempFiles();
                    break;
                case "ClearRecent":
                    SystemHelper.ClearRecent();
                    break;
                case "ClearFolder":
                    // Only ClearFolder, SetProcessMemory, KillProgram and ShowWindow use the text
                    // after the first space.
                    SystemHelper.ClearFolder(parameter);
                    break;
                case "SetProcessMemory":
                    SystemHelper.FreeMemory(parameter);
                    break;
                case "KillProgram":
                    SystemHelper.KillProcesses(parameter);
                    break;
                case "CloseActWindow":
                    SystemHelper.CloseActWindow();
                    break;
                case "KillActWindowProc":
                    SystemHelper.KillActWindowProc();
                    break;
                case "MinToTray":
                    SystemHelper.MinToTray();
                    break;
                case "ShowActWindow":
                    SystemHelper.ShowActWindow();
                    break;
                case "TopActWindow":
                    SystemHelper.TopActWindow();
                    break;
                case "ShowWindow":
                    SystemHelper.ShowWindow(parameter);
                    break;
            }
        }

        /// <summary>
        /// kill指定进程
        /// </summary>
        /// <param name="name"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void KillProc(string name)
        {
            // A failure while listing processes is also ignored, so the method never throws.
            try
            {
                // Names are compared without case against ProcessName, which has no ".exe"
                // extension. A process that cannot be killed is skipped, so later matches are
                // still killed.
                Process[] procs = Process.GetProcesses();
                foreach (var proc in procs)
                {
                    if (string.Compare(name, proc.ProcessName, true) == 0)
                    {
                        try
                        {
                            proc.Kill();
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 判断是否为无效目标
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInvalid(string url)
        {
            // Only absolute drive paths such as "C:\x" can be judged invalid. Shorter strings, and
            // anything without ":\" after the first character (like "#IE" or "*Explorer.exe ..."),
            // count as valid.
            url = RelativeHelper.RealPath(url);
            if (url.Length < 3)
            {
                return false;
            }
            if (!url.Substring(1, 2).Equals(":\\"))
            {
                return false;
            }
            try
            {
                // A drive path naming neither a folder nor a file returns true, for example a
                // deleted C:\Tools\x.exe; an exception from these checks counts as valid.
                if (!Directory.Exists(url) && !File.Exists(url))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 是否为可执行文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsExeFile(string url)
        {
            // This is the same extension set that lets Open elevate a target tagged [admin]. Case
            // does not matter because the extension is lowercased.
            if (!File.Exists(url))
            {
                return false;
            }
            string Extension = Path.GetExtension(url).ToLower();
            if (Extension.Equals(".exe") || Extension.Equals(".bat") || Extension.Equals(".cmd"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否有属性项
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HaveProperties(string url)
        {
            // True for existing files and folders, and for the four special targets, each compared
            // with My.Eq against its lowercased constant.
            if (File.Exists(url) || Directory.Exists(url) 
                || My.Eq(url, MyComputer.ToLower()) || My.Eq(url, MyDocument.ToLower())
                || My.Eq(url, Recycle.ToLower()) || My.Eq(url, NetWork.ToLower()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 显示属性
        /// </summary>
        /// <param name="url"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowProperties(string url)
        {
            // The special targets keep only the text after the first comma, so MyComputer becomes
            // "::{20D04FE0-...}", and that string is what the properties verb receives as lpFile.
            if (My.Eq(url, MyComputer.ToLower()) || My.Eq(url, MyDocument.ToLower()) || My.Eq(url, Recycle.ToLower()) || My.Eq(url, NetWork.ToLower()))
            {
                url = url.Substring(url.IndexOf(",") + 1);
            }
            // The launcher's "#IE" command, or any iexplore.exe path, opens the inetcpl.cpl applet
            // through the "?" prefix in Open instead of a properties sheet.
            if (My.Eq(url, "#IE") || url.ToLower().Contains("\\internet explorer\\iexplore.exe"))
            {
                Open("?inetcpl.cpl");
                return;
            }
            ShellExecuteInfo info = new ShellExecuteInfo();
            // ShellExecuteEx needs cbSize set to the marshalled size of the struct. Only the verb,
            // file, show state and mask are filled; all other fields stay zero or null.
            info.cbSize = Marshal.SizeOf(info);
            info.lpVerb = "properties";
            info.lpFile = url;
            info.nShow = SW_SHOW;
            info.fMask = 0x0000000C; // SEE_MASK_INVOKEIDLIST; 
            ShellExecuteEx(ref info);
        }

        #endregion
    }
}
