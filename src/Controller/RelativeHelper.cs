/*
 * Converts between stored paths with placeholder prefixes and real paths. RealPath expands an
 * app-folder, drive, system-drive or document token, or an environment-variable name, through a
 * table built on first use. RelativePath and AppPath go the other way for paths under the
 * application directory, so stored paths still resolve after the app moves to another folder or
 * drive.
 */
using VStart.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
namespace VStart.Controller
{
    static public class RelativeHelper
    {
        static private readonly string AppRelativePath = "/APP/\\";
        static private readonly string DriveRelativePath = "VS:\\";
        static private readonly string SysDriveRelativePath = "SS:\\";
        static private readonly string DocRelativePath = "VD\\";
        static private readonly string AppSubPath = "/APP/\\APP\\";
        static private Dictionary<string, string> dic = null;
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public string RealPath(string url)
        {
            // Paths shorter than three characters, or already starting with a drive such as "C:\",
            // come back unchanged.
            if (url.Length < 3 || url.Substring(1, 2).Equals(":\\"))
                return url;
            // The table is filled once, so environment values are read on the first call only.
            if (dic == null)
            {
                dic = new Dictionary<string, string>();
                dic.Add(SysDriveRelativePath,(Environment.SystemDirectory).Substring(0,3));
                dic.Add(AppRelativePath, VStart.Common.My.AppDirPath);
                dic.Add(DriveRelativePath, VStart.Common.My.AppDirPath.Substring(0, 3));
                dic.Add(DocRelativePath, VStart.Common.My.DocDir());
                dic.Add("%windir%", System.Environment.GetEnvironmentVariable("windir"));
                dic.Add("%systemdrive%", System.Environment.GetEnvironmentVariable("systemdrive"));
                dic.Add("%systemroot%", System.Environment.GetEnvironmentVariable("systemroot"));
                dic.Add("%userprofile%", System.Environment.GetEnvironmentVariable("userprofile"));
                dic.Add("%homedrive%", System.Environment.GetEnvironmentVariable("homedrive"));
                dic.Add("%temp%", System.Environment.GetEnvironmentVariable("temp"));
                dic.Add("%tmp%", System.Environment.GetEnvironmentVariable("temp"));
                dic.Add("%programfiles%", System.Environment.GetEnvironmentVariable("programfiles"));
            }
            foreach (KeyValuePair<string, string> it in dic)
            {
                if (Common.My.StartWith(url, it.Key))
                {
                    string file = url.Substring(it.Key.Length);
                    // Keys like "%windir%" leave a leading backslash, which would make
                    // Path.Combine drop the base. E.g. "VS:\Games\a.exe" with the app on "D:\"
                    // becomes "D:\Games\a.exe".
                    if (file.StartsWith(@"\"))
                        file = file.Substring(1);
                    return Path.Combine(it.Value, file);
                }
            }
            return url;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public string RelativePath(string path)
        {
            string app = VStart.Common.My.AppDirPath.ToLower() + "\\";
            // E.g. with the app in "d:\vs", "d:\vs\tools\x.exe" becomes "/APP/\tools\x.exe"; other
            // paths on that drive get the "VS:\" prefix.
            if (Common.My.StartWith(path, app))
                return AppRelativePath + path.Substring(app.Length);
            string drive = app.Substring(0, 3);
            if (Common.My.StartWith(path, drive))
                return DriveRelativePath + path.Substring(drive.Length);
            return path;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public string AppPath(string path)
        {
            // AppSubPath starts with AppRelativePath, so RealPath resolves its output through the
            // app-folder entry into the APP subfolder.
            string app = VStart.Common.My.AppDirPath.ToLower() + "\\app\\";
            if (Common.My.StartWith(path, app))
                return AppSubPath + path.Substring(app.Length);
            return path;
        }
    }
}
