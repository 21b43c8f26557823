using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace VStart.Controller
{
    // Placeholder until issue 5 (Windows integration) fills it.
    public static class SystemHelper
    {
        public enum PathType { Desktop, DesktopGlobal, StartMenu, StartMenuGlobal }

        public static WindowsTrayHelper WindowsTray = new WindowsTrayHelper();

        public static void KillProcesses(string name) { throw new NotImplementedException(); }
        public static void GlobalAddAtom(string name) { throw new NotImplementedException(); }
        public static int GlobalFindAtom(string name) { throw new NotImplementedException(); }
        public static void GlobalDeleteAtom(int atom) { throw new NotImplementedException(); }
        public static IntPtr GetActiveWindow() { throw new NotImplementedException(); }
        public static IntPtr FindWindow(string className, string windowName) { throw new NotImplementedException(); }
        public static void SetActiveWindow(IntPtr hwnd) { throw new NotImplementedException(); }
        public static void SetForegroundWindow(IntPtr hwnd) { throw new NotImplementedException(); }
        public static void SetFocus(IntPtr hwnd) { throw new NotImplementedException(); }
        public static void ShowWindow(IntPtr hwnd) { throw new NotImplementedException(); }
        public static void ShowWindow(string title) { throw new NotImplementedException(); }
        public static void HideWindow(IntPtr hwnd) { throw new NotImplementedException(); }
        public static void CloseWindow(IntPtr hwnd) { throw new NotImplementedException(); }
        public static string GetWindText(IntPtr hwnd) { throw new NotImplementedException(); }
        public static int GetWindowThreadProcessId(IntPtr hwnd, out int processId) { throw new NotImplementedException(); }
        public static void GetCursorXY(out double x, out double y) { throw new NotImplementedException(); }
        public static void FreeMemory(int max) { throw new NotImplementedException(); }
        public static void FreeMemory(string process) { throw new NotImplementedException(); }
        public static Process GetProcessesByPath(string path) { throw new NotImplementedException(); }
        public static List<string> GetWindowTexts() { throw new NotImplementedException(); }
        public static List<string> GetProcesses() { throw new NotImplementedException(); }
        public static string GetSystemPath(int csidl) { throw new NotImplementedException(); }
        public static string GetSystemPath(PathType type) { throw new NotImplementedException(); }
        public static void ScreenSavers() { throw new NotImplementedException(); }
        public static void MonitorOff() { throw new NotImplementedException(); }
        public static void OpenCDRom() { throw new NotImplementedException(); }
        public static void CloseCDRom() { throw new NotImplementedException(); }
        public static void OCCDRom() { throw new NotImplementedException(); }
        public static void OCCDRomDelay() { throw new NotImplementedException(); }
        public static void ShowHideDesktopIcon() { throw new NotImplementedException(); }
        public static void ShowHideTaskBar() { throw new NotImplementedException(); }
        public static void EmptyRecycle() { throw new NotImplementedException(); }
        public static void ClearIEUrl() { throw new NotImplementedException(); }
        public static void ClearIEHistory() { throw new NotImplementedException(); }
        public static void ClearCookies() { throw new NotImplementedException(); }
        public static void ClearIETempFiles() { throw new NotImplementedException(); }
        public static void ClearRecent() { throw new NotImplementedException(); }
        public static void ClearFolder(string folder) { throw new NotImplementedException(); }
        public static void CloseActWindow() { throw new NotImplementedException(); }
        public static void KillActWindowProc() { throw new NotImplementedException(); }
        public static void MinToTray() { throw new NotImplementedException(); }
        public static void ShowActWindow() { throw new NotImplementedException(); }
        public static void TopActWindow() { throw new NotImplementedException(); }
    }
}
