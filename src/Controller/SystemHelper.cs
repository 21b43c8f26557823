/*
 * Wraps Win32, shell and winmm calls behind static methods so the launcher can act on windows,
 * processes, system folders and a set of one-click system commands. The window methods pass
 * handles straight to user32. The process methods identify programs by their "name.exe" form,
 * built by ExeName and matched in ProcessesNamed. The commands that act on "the current window"
 * first find it with LastForeignWindow, then run their action through IfWindow only when a handle
 * was found. The one piece of shared state is the static WindowsTray instance, which MinToTray
 * hands windows to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace VStart.Controller
{
    /// <summary>
    /// 系统功能：窗口、进程、系统目录与各项系统命令
    /// </summary>
    public static class SystemHelper
    {
        /// <summary>
        /// GetSystemPath(PathType) maps each value to a CSIDL folder, and Desktop is reached
        /// through its default branch.
        /// </summary>
        public enum PathType { Desktop, DesktopGlobal, StartMenu, StartMenuGlobal }

        /// <summary>
        /// 最小化到托盘的其他程序窗口
        /// </summary>
        public static WindowsTrayHelper WindowsTray = new WindowsTrayHelper();

        /// <summary>
        /// Window show commands passed to ShowWin; SW_RESTORE is applied only to minimised windows
        /// before SW_SHOW.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;
        private const int SW_RESTORE = 9;
        private const int WM_CLOSE = 0x0010;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SCREENSAVE = 0xF140;
        private const int SC_MONITORPOWER = 0xF170;
        /// <summary>
        /// GW_HWNDNEXT steps to the window below in Z order; LastForeignWindow walks the stack with
        /// it.
        /// </summary>
        private const int GW_HWNDNEXT = 2;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOPMOST = 0x0008;
        private const int WS_EX_TOOLWINDOW = 0x0080;
        /// <summary>
        /// DWMWA_CLOAKED is read by IsCloaked. The two SWP flags make SetWindowPos keep the
        /// window's position and size.
        /// </summary>
        private const int DWMWA_CLOAKED = 14;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;

        #region Win32

        /// <summary>
        /// Atoms in the global table are visible to every process, so another instance can find a
        /// name that this one added.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GlobalAddAtom", CharSet = CharSet.Auto)]
        private static extern ushort AddAtom(string lpString);

        [DllImport("kernel32.dll", EntryPoint = "GlobalFindAtom", CharSet = CharSet.Auto)]
        private static extern ushort FindAtom(string lpString);

        [DllImport("kernel32.dll", EntryPoint = "GlobalDeleteAtom")]
        private static extern ushort DeleteAtom(ushort nAtom);

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumSize, IntPtr maximumSize);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWin(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll", EntryPoint = "SetActiveWindow")]
        private static extern IntPtr SetActiveWin(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWin(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "SetFocus")]
        private static extern IntPtr SetFoc(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWin(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

        /// <summary>
        /// Returns the thread id and writes the owning process id to processId. Both
        /// LastForeignWindow and KillActWindowProc rely on that process id.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern int GetWindowThreadPid(IntPtr hwnd, out int processId);

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hwnd, int cmd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Returns an HRESULT, where 0 means success. IsCloaked trusts the out value only in that
        /// case.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hwnd, int attribute, out int value, int size);

        /// <summary>
        /// EnumWindows calls this once per top-level window and stops as soon as it returns false.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        /// <summary>
        /// Two sequential ints, matching the layout of the Win32 POINT that GetCursorPos fills.
        /// </summary>
        private struct POINT { public int X; public int Y; }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT pt);

        /// <summary>
        /// The buffer must hold at least MAX_PATH characters, which is why GetSystemPath allocates
        /// 260.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwnd, StringBuilder path, int csidl, bool create);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string rootPath, int flags);

        [DllImport("shell32.dll")]
        private static extern void SHAddToRecentDocs(int flags, IntPtr pv);

        /// <summary>
        /// Returns an MCI error code. Every caller here ignores it, so a missing drive simply does
        /// nothing.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        private static extern int mciSendString(string command, StringBuilder returnString, int returnLength, IntPtr callback);

        #endregion

        #region 原子、窗口与光标

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GlobalAddAtom(string name)
        {
            // The new atom value is dropped; callers find it again by name through GlobalFindAtom.
            AddAtom(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GlobalFindAtom(string name)
        {
            // A result of 0 means no atom with that name exists.
            return FindAtom(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GlobalDeleteAtom(int atom)
        {
            // The cast keeps the low 16 bits, which is the full width of an atom.
            DeleteAtom((ushort)atom);
        }

        /// <summary>
        /// 当前前台窗口（可以属于其他程序）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetActiveWindow()
        {
            return GetForegroundWindow();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr FindWindow(string className, string windowName)
        {
            return FindWin(className, windowName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetActiveWindow(IntPtr hwnd)
        {
            SetActiveWin(hwnd);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetForegroundWindow(IntPtr hwnd)
        {
            SetForegroundWin(hwnd);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetFocus(IntPtr hwnd)
        {
            SetFoc(hwnd);
        }

        /// <summary>
        /// 显示窗口，最小化的先还原
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowWindow(IntPtr hwnd)
        {
            // Only a minimised window is restored, so a maximised one keeps its size.
            if (IsIconic(hwnd))
            {
                ShowWin(hwnd, SW_RESTORE);
            }
            // SW_SHOW also makes a hidden window visible; a window that was just restored is
            // simply shown again.
            ShowWin(hwnd, SW_SHOW);
        }

        /// <summary>
        /// 显示并激活指定标题的窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowWindow(string title)
        {
            // A null class name matches windows of any class whose title is exactly title. When
            // none is found, IfWindow skips the action.
            IfWindow(FindWin(null, title), ShowToFront);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void HideWindow(IntPtr hwnd)
        {
            ShowWin(hwnd, SW_HIDE);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CloseWindow(IntPtr hwnd)
        {
            // PostMessage returns at once without waiting, and the target window may still ask the
            // user or refuse to close.
            PostMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWindText(IntPtr hwnd)
        {
            // Titles longer than 511 characters are cut, because GetWindowText writes at most
            // maxCount - 1 characters plus a terminator. A window without a title yields "".
            StringBuilder sb = new StringBuilder(512);
            GetWindowText(hwnd, sb, sb.Capacity);
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetWindowThreadProcessId(IntPtr hwnd, out int processId)
        {
            return GetWindowThreadPid(hwnd, out processId);
        }

        /// <summary>
        /// 光标位置（像素）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCursorXY(out double x, out double y)
        {
            POINT pt;
            // The return value is ignored. The values are whole screen pixels, only widened to
            // double.
            GetCursorPos(out pt);
            x = pt.X;
            y = pt.Y;
        }

        /// <summary>
        /// 所有可见且有标题的顶层窗口标题
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetWindowTexts()
        {
            List<string> result = new List<string>();
            // EnumWindows runs the callback synchronously, so result is complete when the call
            // returns.
            EnumWindows(delegate (IntPtr hwnd, IntPtr lParam)
            {
                string text = GetWindText(hwnd);
                // Hidden and untitled windows are skipped. When several windows share a title,
                // only the first one met is kept.
                if (IsWindowVisible(hwnd) && text.Length > 0 && !result.Contains(text))
                {
                    result.Add(text);
                }
                // Returning true keeps the enumeration going over all windows.
                return true;
            }, IntPtr.Zero);
            return result;
        }

        #endregion

        #region 进程

        /// <summary>
        /// 进程的文件名形式，如 "notepad.exe"
        /// </summary>
        private static string ExeName(Process p)
        {
            // ProcessName has no extension (on Windows as under Mono), so ".exe" is added; a name that already
            // ends with it is kept as it is.
            string name = p.ProcessName;
            // For example "notepad" becomes "notepad.exe", while "SETUP.EXE" is left as it is.
            return name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? name : name + ".exe";
        }

        /// <summary>
        /// 名为 name（如 "notepad.exe"，不分大小写）的所有进程
        /// </summary>
        private static List<Process> ProcessesNamed(string name)
        {
            List<Process> result = new List<Process>();
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // The comparison ignores case and surrounding spaces in name, so " Notepad.EXE
                    // " matches a process named "notepad". A process that exits while it is being
                    // read throws, is caught and is skipped. A null name throws on every pass, so
                    // the result is an empty list.
                    if (string.Compare(ExeName(p), name.Trim(), true) == 0)
                    {
                        result.Add(p);
                    }
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// 结束所有名为 name（如 "notepad.exe"）的进程
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void KillProcesses(string name)
        {
            foreach (Process p in ProcessesNamed(name))
            {
                try
                {
                    // Each kill is tried on its own, so one that fails (access denied, or the
                    // process has already exited) does not stop the others.
                    p.Kill();
                }
                catch { }
            }
        }

        /// <summary>
        /// 所有进程名（如 "notepad.exe"），按名称排序且不重复
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetProcesses()
        {
            List<string> result = new List<string>();
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    string name = ExeName(p);
                    // Contains compares with case, so two names that differ only in case are both
                    // kept. The sort below ignores case.
                    if (!result.Contains(name))
                    {
                        result.Add(name);
                    }
                }
                catch { }
            }
            result.Sort(StringComparer.OrdinalIgnoreCase);
            return result;
        }

        /// <summary>
        /// 取运行中的指定路径的进程，没有时为 null
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Process GetProcessesByPath(string path)
        {
            // GetProcessesByName wants the name without path or extension; for example
            // C:\Tools\app.exe is searched as "app".
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)))
            {
                try
                {
                    // MainModule can throw for processes this one may not inspect, and those are
                    // skipped. The first process whose full path matches, ignoring case, is
                    // returned.
                    if (string.Compare(p.MainModule.FileName, path, true) == 0)
                    {
                        return p;
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// 本程序占用内存超过 max MB 时整理内存
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeMemory(int max)
        {
            Process p = Process.GetCurrentProcess();
            // max is in megabytes; for example max = 50 compares the working set against
            // 52,428,800 bytes. The long multiplier keeps large values from overflowing int.
            if (p.WorkingSet64 > max * 1024L * 1024L)
            {
                // The collection and the finalizer wait run before trimming, so the memory the
                // runtime has just released is among what gets trimmed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                SetProcessWorkingSetSize(p.Handle, (IntPtr)(-1), (IntPtr)(-1));
            }
        }

        /// <summary>
        /// 整理指定进程（如 "notepad.exe"）的内存
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FreeMemory(string process)
        {
            foreach (Process p in ProcessesNamed(process))
            {
                try
                {
                    // -1 for both sizes asks Windows to trim the working set as far as it can.
                    SetProcessWorkingSetSize(p.Handle, (IntPtr)(-1), (IntPtr)(-1));
                }
                catch { }
            }
        }

        #endregion

        #region 系统目录

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSystemPath(int csidl)
        {
            // 260 is MAX_PATH. When the folder lookup fails, the buffer stays empty and "" is
            // returned.
            StringBuilder sb = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, sb, csidl, false);
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSystemPath(PathType type)
        {
            // CSIDL_DESKTOPDIRECTORY, CSIDL_COMMON_DESKTOPDIRECTORY, CSIDL_STARTMENU and
            // CSIDL_COMMON_STARTMENU.
            switch (type)
            {
                case PathType.DesktopGlobal:
                    return GetSystemPath(0x19);
                case PathType.StartMenu:
                    return GetSystemPath(0x0B);
                case PathType.StartMenuGlobal:
                    return GetSystemPath(0x16);
                default:
                    // Also the result for any PathType value not listed above.
                    return GetSystemPath(0x10);
            }
        }

        #endregion

        #region 系统功能

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ScreenSavers()
        {
            // SendMessage waits until the desktop window has handled the command, which starts the
            // configured screen saver.
            SendMessage(GetDesktopWindow(), WM_SYSCOMMAND, (IntPtr)SC_SCREENSAVE, IntPtr.Zero);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MonitorOff()
        {
            // lParam 2 turns the display off; HWND_BROADCAST lets any top-level window pass it on.
            PostMessage((IntPtr)0xFFFF, WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER, (IntPtr)2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OpenCDRom()
        {
            // "wait" makes the call return only after the tray has finished moving, so the calling
            // thread blocks that long.
            mciSendString("set cdaudio door open wait", null, 0, IntPtr.Zero);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CloseCDRom()
        {
            mciSendString("set cdaudio door closed wait", null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// 光驱开着就关上，否则打开
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OCCDRom()
        {
            StringBuilder mode = new StringBuilder(128);
            // When no drive answers, the reply stays empty. The tray is then treated as closed and
            // an open is tried.
            mciSendString("status cdaudio mode", mode, mode.Capacity, IntPtr.Zero);
            // Only the exact reply "open", in any case, counts as open; every other mode leads to
            // OpenCDRom.
            if (mode.ToString().Equals("open", StringComparison.OrdinalIgnoreCase))
            {
                CloseCDRom();
            }
            else
            {
                OpenCDRom();
            }
        }

        /// <summary>
        /// 打开光驱，5 秒后关上
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OCCDRomDelay()
        {
            // Runs on a worker thread so the launcher stays responsive while the tray is out.
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Roughly five seconds plus the tray movement pass on a pool thread, while the
                // caller returns immediately.
                OpenCDRom();
                Thread.Sleep(5000);
                CloseCDRom();
            });
        }

        /// <summary>
        /// 桌面图标所在窗口（Progman 或某个 WorkerW 下的 SHELLDLL_DefView）
        /// </summary>
        private static IntPtr DesktopIconView()
        {
            // Desktop icons normally sit in a SHELLDLL_DefView under Progman; when they are not
            // found there, the loop below searches WorkerW windows.
            IntPtr view = FindWindowEx(FindWin("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
            IntPtr worker = IntPtr.Zero;
            // With parent zero, FindWindowEx walks top-level WorkerW windows one after another,
            // starting after worker. The loop ends at the first DefView found or when no WorkerW
            // is left, in which case zero is returned.
            while (view == IntPtr.Zero && (worker = FindWindowEx(IntPtr.Zero, worker, "WorkerW", null)) != IntPtr.Zero)
            {
                view = FindWindowEx(worker, IntPtr.Zero, "SHELLDLL_DefView", null);
            }
            return view;
        }

        /// <summary>
        /// 显示时隐藏，隐藏时显示
        /// </summary>
        private static void ToggleWindow(IntPtr hwnd)
        {
            if (hwnd != IntPtr.Zero)
            {
                // The window's current visibility decides the direction, so calling the method
                // twice restores the original state.
                ShowWin(hwnd, IsWindowVisible(hwnd) ? SW_HIDE : SW_SHOW);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowHideDesktopIcon()
        {
            ToggleWindow(DesktopIconView());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowHideTaskBar()
        {
            ToggleWindow(FindWin("Shell_TrayWnd", null));
        }

        /// <summary>
        /// 清空所有驱动器的回收站（由系统确认）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EmptyRecycle()
        {
            // A null root path means every drive. Flags 0 let the shell show its confirmation and
            // progress dialogs.
            SHEmptyRecycleBin(IntPtr.Zero, null, 0);
        }

        /// <summary>
        /// 清除 IE 地址栏输入过的网址
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearIEUrl()
        {
            RegistryHelper.DeleteAllKeys(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer\TypedURLs");
        }

        /// <summary>
        /// 用 Internet 选项的清除功能，flags：1 历史记录，2 Cookies，8 临时文件
        /// </summary>
        private static void ClearMyTracks(int flags)
        {
            try
            {
                // flags is appended as decimal text; for example ClearMyTracks(8) runs
                // "rundll32.exe InetCpl.cpl,ClearMyTracksByProcess 8". The started process is not
                // waited for, and a failure to start it is ignored.
                Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess " + flags);
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearIEHistory()
        {
            ClearMyTracks(1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearCookies()
        {
            ClearMyTracks(2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearIETempFiles()
        {
            ClearMyTracks(8);
        }

        /// <summary>
        /// 清除最近使用的文档列表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearRecent()
        {
            // SHARD_PIDL with a null pointer empties the list.
            SHAddToRecentDocs(1, IntPtr.Zero);
        }

        /// <summary>
        /// 删除文件夹内的所有文件和子文件夹，文件夹本身保留
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearFolder(string folder)
        {
            // The path is trimmed before use. A folder that does not exist is left alone without
            // error.
            DirectoryInfo dir = new DirectoryInfo(folder.Trim());
            if (!dir.Exists)
            {
                return;
            }
            // Files in use are skipped one by one, so the rest is still removed.
            foreach (FileInfo f in dir.GetFiles())
            {
                try { f.Delete(); } catch { }
            }
            // Each subfolder is deleted with everything inside it; one that throws is skipped, and
            // the loop moves on to the next.
            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                try { d.Delete(true); } catch { }
            }
        }

        #endregion

        #region 对当前窗口操作

        /// <summary>
        /// 最后一个在前台的其他程序窗口：从前台窗口起按 Z 序向下找第一个可见、有标题、不属于本程序的窗口
        /// （工具窗口与隐去的窗口除外）
        /// </summary>
        private static IntPtr LastForeignWindow()
        {
            // The launcher itself is in front when one of these functions is clicked, so the
            // window the user worked in last is the next one below it. The desktop (Progman) is
            // never taken.
            int self = Process.GetCurrentProcess().Id;
            // The desktop window belongs to Explorer, not to this process, so it is excluded by
            // handle here.
            IntPtr progman = FindWin("Progman", null);
            // GetWindow with GW_HWNDNEXT moves down the Z order from the foreground window and
            // returns zero below the last window, which ends the loop.
            for (IntPtr h = GetForegroundWindow(); h != IntPtr.Zero; h = GetWindow(h, GW_HWNDNEXT))
            {
                int pid;
                GetWindowThreadPid(h, out pid);
                // A window qualifies only when it belongs to another process, is not the desktop,
                // is visible, has a title, lacks the tool-window style and is not cloaked.
                if (pid != self && h != progman && IsWindowVisible(h) && GetWindText(h).Length > 0
                    && (Common.ResizeWindow.GetWindowLong(h, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) == 0 && !IsCloaked(h))
                {
                    return h;
                }
            }
            // Zero means no window qualified, and IfWindow then runs nothing.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 窗口是否被隐去（Windows 8 起挂起的应用窗口可见却看不到；没有 DWM 的系统上不会）
        /// </summary>
        private static bool IsCloaked(IntPtr h)
        {
            try
            {
                int cloaked;
                // 4 is the size of the int being read. A failing call, for example on an attribute
                // the system does not support, counts as not cloaked.
                return DwmGetWindowAttribute(h, DWMWA_CLOAKED, out cloaked, 4) == 0 && cloaked != 0;
            }
            catch (DllNotFoundException)
            {
                // Without dwmapi.dll the call cannot be bound, so the window is treated as not
                // cloaked.
                return false;
            }
        }

        /// <summary>
        /// 窗口存在时对它执行 act
        /// </summary>
        private static void IfWindow(IntPtr h, Action<IntPtr> act)
        {
            if (h != IntPtr.Zero)
            {
                act(h);
            }
        }

        /// <summary>
        /// 显示窗口并放到前台
        /// </summary>
        private static void ShowToFront(IntPtr h)
        {
            ShowWindow(h);
            // ShowWindow runs first, so a minimised window is restored before it is brought
            // forward.
            SetForegroundWin(h);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CloseActWindow()
        {
            // CloseWindow only posts WM_CLOSE, so the target program decides whether and when it
            // closes.
            IfWindow(LastForeignWindow(), CloseWindow);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void KillActWindowProc()
        {
            IfWindow(LastForeignWindow(), delegate (IntPtr h)
            {
                int pid;
                // The process id comes from the window itself. Killing it ends the whole program,
                // including its other windows.
                GetWindowThreadPid(h, out pid);
                try
                {
                    Process.GetProcessById(pid).Kill();
                }
                catch { }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MinToTray()
        {
            // The handle is passed to the shared WindowsTray instance, so the window can be found
            // there again later.
            IfWindow(LastForeignWindow(), WindowsTray.Add);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowActWindow()
        {
            IfWindow(LastForeignWindow(), ShowToFront);
        }

        /// <summary>
        /// 置顶或取消置顶
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TopActWindow()
        {
            IfWindow(LastForeignWindow(), delegate (IntPtr h)
            {
                // HWND_TOPMOST is -1 and HWND_NOTOPMOST is -2.
                bool top = (Common.ResizeWindow.GetWindowLong(h, GWL_EXSTYLE) & WS_EX_TOPMOST) != 0;
                // A window that is already topmost gets HWND_NOTOPMOST, and any other window gets
                // HWND_TOPMOST. The zero coordinates and size are ignored because of SWP_NOMOVE
                // and SWP_NOSIZE.
                Common.ResizeWindow.SetWindowPos(h, (IntPtr)(top ? -2 : -1), 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
            });
        }

        #endregion
    }
}
