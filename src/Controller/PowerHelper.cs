using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VStart.Controller
{
    /// <summary>
    /// 注销、关机、重启、待机与休眠
    /// </summary>
    public static class PowerHelper
    {
        public enum RestartOptions { LogOff, PowerOff, Reboot, Suspend, Hibernate }

        private const int EWX_LOGOFF = 0x0;
        private const int EWX_REBOOT = 0x2;
        private const int EWX_FORCE = 0x4;
        private const int EWX_POWEROFF = 0x8;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const int TOKEN_QUERY = 0x8;
        private const int SE_PRIVILEGE_ENABLED = 0x2;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TOKEN_PRIVILEGES newState, int length, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern bool ExitWindowsEx(int flags, int reason);

        [DllImport("powrprof.dll")]
        private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        /// <summary>
        /// 给本进程开启关机权限
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void EnableShutdownPrivilege()
        {
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
            {
                return;
            }
            TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
            tp.PrivilegeCount = 1;
            tp.Attributes = SE_PRIVILEGE_ENABLED;
            if (LookupPrivilegeValue(null, "SeShutdownPrivilege", out tp.Luid))
            {
                AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            }
            CloseHandle(token);
        }

        /// <summary>
        /// 退出 Windows（force：不等待程序响应）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExitWindows(RestartOptions how, bool force)
        {
            EnableShutdownPrivilege();
            int flags;
            switch (how)
            {
                case RestartOptions.Suspend:
                    SetSuspendState(false, force, false);
                    return;
                case RestartOptions.Hibernate:
                    SetSuspendState(true, force, false);
                    return;
                case RestartOptions.PowerOff:
                    flags = EWX_POWEROFF;
                    break;
                case RestartOptions.Reboot:
                    flags = EWX_REBOOT;
                    break;
                default:
                    flags = EWX_LOGOFF;
                    break;
            }
            ExitWindowsEx(force ? flags | EWX_FORCE : flags, 0);
        }
    }
}
