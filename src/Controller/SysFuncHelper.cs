using System;
using System.Runtime.CompilerServices;
using VStart.Common;
using VStart.Model;

namespace VStart.Controller
{
    /// <summary>
    /// 可添加的系统功能目录
    /// </summary>
    public static class SysFuncHelper
    {
        /// <summary>
        /// 每行一个分类：分类名，然后成对的功能名与地址。名称取自语言键 "SysFunc.Tab.分类名" 与
        /// "SysFunc.功能名"，图标为 "#System\功能名"；地址是 ShellHelper.Open 能执行的形式。
        /// </summary>
        private static readonly string[][] Funcs =
        {
            new string[] { "Power",
                "ShutDown", "#ShutDown",
                "ReBoot", "#ReBoot",
                "LogOut", "#LogOut",
                "LockMe", "#LockMe",
                "Suspend", "#Suspend",
                "Dormancy", "#Dormancy",
                "ScreenSavers", "#ScreenSavers",
                "MonitorOff", "#MonitorOff" },
            new string[] { "Window",
                "CloseActWindow", "#CloseActWindow",
                "KillActWindowProc", "#KillActWindowProc",
                "MinToTray", "#MinToTray",
                "ShowActWindow", "#ShowActWindow",
                "TopActWindow", "#TopActWindow",
                "ShowWindow", "#ShowWindow",
                "KillProgram", "#KillProgram",
                "SetProcessMemory", "#SetProcessMemory" },
            new string[] { "Clean",
                "EmptyRecycle", "#EmptyRecycle",
                "ClearIEUrl", "#ClearIEUrl",
                "ClearIEHistory", "#ClearIEHistory",
                "ClearCookies", "#ClearCookies",
                "ClearIETempFiles", "#ClearIETempFiles",
                "ClearRecent", "#ClearRecent",
                "ClearFolder", "#ClearFolder" },
            new string[] { "Device",
                "OpenCDRom", "#OpenCDRom",
                "CloseCDRom", "#CloseCDRom",
                "OCCDRom", "#OCCDRom",
                "OCCDRomDelay", "#O-CCDRom",
                "ShowHideDesktop", "#S-HDeskTop",
                "ShowHideTaskBar", "#S-HTaskBar",
                "VolumeUp", ">+",
                "VolumeDown", ">-",
                "Mute", ">*" },
            new string[] { "System",
                "Computer", ShellHelper.MyComputer,
                "MyDocument", ShellHelper.MyDocument,
                "Recycle", ShellHelper.Recycle,
                "NetWork", ShellHelper.NetWork,
                "ControlPanel", "*Explorer.exe /n,::{21EC2020-3AEA-1069-A2DD-08002B30309D}",
                "IE", "#IE",
                "FolderOption", "#FolderOption" },
            new string[] { "ControlPanel",
                "AddRemove", "?appwiz.cpl",
                "Display", "?desk.cpl",
                "InternetOptions", "?inetcpl.cpl",
                "Region", "?intl.cpl",
                "Mouse", "?main.cpl",
                "Sound", "?mmsys.cpl",
                "NetConnections", "?ncpa.cpl",
                "PowerOptions", "?powercfg.cpl",
                "SystemProperties", "?sysdm.cpl",
                "DateTime", "?timedate.cpl",
                "Firewall", "?firewall.cpl" },
        };

        /// <summary>
        /// 载入系统功能：顶层为分类，子项为功能
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SCData LoadSysFunc()
        {
            SCData data = new SCData();
            foreach (string[] row in Funcs)
            {
                Shortcut tab = new Shortcut(My.Res("SysFunc.Tab." + row[0]));
                data.Add(tab);
                for (int i = 1; i < row.Length; i += 2)
                {
                    tab.Add(new Shortcut(My.Res("SysFunc." + row[i]), row[i + 1], "#System\\" + row[i]));
                }
            }
            return data;
        }
    }
}
