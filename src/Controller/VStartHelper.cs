/*
 * Saves the files under My.DocDir into one storage file and restores them from it, and imports
 * data from an older 5.X installation. The import finds the 5.X folder through a registry value
 * and reads its index, page and hotkey files as GB2312 text through ReadFile. Each field is
 * decoded with Encrypt.DeCode2 and built into Shortcut trees, which ImportDataOf5X adds to the
 * given SCData before saving it. SetShCInfoOf5X normalizes each imported shortcut and clears the
 * URL of entries to be dropped, and the readers discard entries left with an empty URL. Errors are
 * logged or swallowed and returned as false, an empty string or a message instead of being thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using VStart.Common;
using VStart.Model;
using System.Media;
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace VStart.Controller
{
    public class VStartHelper
    {
        #region 数据备份及恢复

        /// <summary>
        /// 恢复V6备份
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RecoveryVS6(string file)
        {
            try
            {
                // A missing backup file returns false; a failure while opening or releasing the
                // archive is logged and also returns false.
                if (File.Exists(file))
                {
                    using ICSharpCode.Storage.Storage archive = ICSharpCode.Storage.StorageFile.OpenStorageFile(file);
                    //解压备份文件中的文件到指定目录下，如果已经存在则覆盖
                    archive.ReleaseToDirectory(My.DocDir());
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// 备份V6
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool BackupVS6(string file)
        {
            try
            {
                // Any earlier file at the target path is deleted first, so the storage is created
                // fresh.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                using ICSharpCode.Storage.Storage archive = ICSharpCode.Storage.StorageFile.CreateStorageFile(file);
                string docDir = My.DocDir();
                // The backup holds Data.vs, Config.vs and the LnkCache folder from the My.DocDir
                // folder.
                archive.CreateStreamFromFile(Path.Combine(docDir, "Data.vs"));
                archive.CreateStreamFromFile(Path.Combine(docDir, "Config.vs"));
                archive.CreateStorageFromDirectory(Path.Combine(docDir, "LnkCache"), true);
                archive.Commit();
                archive.Dispose();
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
            return false;
        }

        #endregion

        #region 从VS5.X中导入

        /// <summary>
        /// 获取安装在默认路径下的VStart5.X
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDefPathOf5X()
        {
            try
            {
                // Reads the Path value under this current-user key. It is returned only when that
                // folder contains User50\index.vsi; otherwise, or on any error, the result is
                // empty.
                string path = RegistryHelper.GetStringValue(Registry.CurrentUser, "Software\\VB and VBA Program Settings\\VStart5\\Main", "Path");
                if (IsPathOf5X(path))
                {
                    return path;
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// 判断是否是5.X的目录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPathOf5X(string path)
        {
            try
            {
                // A null path makes Path.Combine throw, which is caught and reported as false.
                if (File.Exists(Path.Combine(path, @"User50\index.vsi")))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 从5.X中导入数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="path"></param>
        /// <param name="isToFolder"></param>
        /// <param name="isCover"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ImportDataOf5X(SCData data, string path, bool isToFolder, bool isCover)
        {
            try
            {
                // All 5.X data lives under User50: index.vsi lists the pages, each page has its
                // own .vst file, and HotKey.vsh holds the hotkeys.
                string uri = Path.Combine(path, "User50");
                List<string> indexs = GetRootList(Path.Combine(uri, "index.vsi"));
                List<Shortcut> shortcuts = Get5XRootData(data, uri, indexs,isToFolder);
                List<Shortcut> hotKeys = Get5XHotKeyData(data, uri);
                // The icon and folder flag of data[0] are read before the optional clear, and they
                // are then copied onto every imported top-level shortcut.
                string Icon = data[0].Icon;//图标
                bool isFolder = data[0].IsFolder;//是文件夹
                // With isCover both the shortcut list and the hotkey list are emptied first;
                // otherwise imported items are added after the existing ones.
                if (isCover)//覆盖
                {
                    data.Clear();
                    data.HotKeyList.Clear();
                }
                foreach (Shortcut s in shortcuts)
                {
                    s.Icon = Icon;
                    s.IsFolder = isFolder;
                    data.Add(s);
                }
                foreach (Shortcut h in hotKeys)
                {
                    data.HotKeyList.Add(h);
                }
                data.Save();
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                // An empty string means success. If an exception occurs before data.Save, nothing
                // is saved and the exception message is returned.
                return e.Message;
            }
            return "";
        }

        /// <summary>
        /// 读取5.X的热键
        /// </summary>
        /// <param name="data"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Shortcut> Get5XHotKeyData(SCData data, string uri)
        {
            List<Shortcut> l = new List<Shortcut>();
            //读取热键文件
            List<string> hotKeys = ReadFile(Path.Combine(uri, "HotKey.vsh"));
            for (int i = 1; i < hotKeys.Count; i++)
            {
                string[] hotKey = hotKeys[i].Split(',');
                for (int x = 0; x < hotKey.Length; x++)
                {
                    hotKey[x] = Encrypt.DeCode2(hotKey[x]);
                }
                // The decoded target fills all three constructor arguments.
                Shortcut shortcut = new Shortcut(hotKey[1], hotKey[1], hotKey[1]);
                // The decoded key field may itself contain a comma: "2,65" gives "2+" followed by
                // KeyHelper.KeyString(65), while "65" alone gives only the key string. A
                // non-numeric code makes int.Parse throw, which aborts the whole import.
                string[] keys = hotKey[0].Split(',');
                if (keys.Length > 1)
                {
                    shortcut.Hotkey = keys[0] + "+" + KeyHelper.KeyString(int.Parse(keys[1]));
                }
                else
                {
                    shortcut.Hotkey = KeyHelper.KeyString(int.Parse(keys[0]));
                }
                shortcut.Parameter = hotKey[2];
                shortcut.Startup = hotKey[3];
                //处理5.X的数据
                SetShCInfoOf5X(shortcut);
                // Entries whose URL was cleared by SetShCInfoOf5X are dropped.
                if (!string.IsNullOrEmpty(shortcut.Url))
                {
                    l.Add(shortcut);
                }
            }
            return l;
        }

        /// <summary>
        /// 读取根配置
        /// </summary>
        /// <param name="data"></param>
        /// <param name="uri"></param>
        /// <param name="indexs"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Shortcut> Get5XRootData(SCData data,string uri, List<string> indexs,bool isToFolder)
        {
            List<Shortcut> root = new List<Shortcut>();
            foreach (string u in indexs)
            {
                // Each index entry u names the page file u.vst, whose first line is the page
                // header.
                List<string> lines = ReadFile(Path.Combine(uri, u + ".vst"));
                string psw = "";
                string header = lines[0];
                // A header without commas is treated as encoded. After decoding, its fifth comma
                // field, lowercased, becomes the page password; a plain header leaves the password
                // empty.
                if (header.IndexOf(",") == -1)
                {
                    header = Encrypt.DeCode2(header);
                    psw = header.Split(',')[4].ToLower();
                }
                Shortcut page = new Shortcut();
                page.Root  = data;
                page.Name = u;
                page.Password = psw;
                Shortcut folder = null;
                //读取单个配置
                for (int i = 1; i < lines.Count; i++)
                {
                    string line = lines[i];
                    // The first character decides the line kind: "+" starts a folder, lines
                    // starting with ">", "<" or "|" are skipped, and anything else is an item.
                    string fg = line.Substring(0, 1);
                    if (fg.Equals("+"))//文件夹
                    {
                        folder = new Shortcut();
                        folder.Root = data;
                        line = line.Substring(1);
                        // A folder line is either one encoded name, or an encoded name and an
                        // encoded password separated by a comma; the password is lowercased.
                        if (line.IndexOf(",") == -1)
                        {
                            folder.Name = Encrypt.DeCode2(line);
                            folder.Password = "";
                        }
                        else
                        {
                            folder.Name = Encrypt.DeCode2(line.Split(',')[0]);
                            folder.Password = Encrypt.DeCode2(line.Split(',')[1]).ToLower();
                        }
                        // With isToFolder, folders become children of the page shortcut. Without
                        // it, each folder sits at the top level and takes the page password when
                        // it has none of its own.
                        if (isToFolder)//如果转换成文件夹
                        {
                            folder.IsFolder = true;
                            page.Add(folder);
                        }
                        else//如果不转换成文件夹
                        {
                            if (string.IsNullOrEmpty(folder.Password))
                            {
                                folder.Password = psw;
                            }
                            root.Add(folder);
                        }
                    }
                    else
                    {
                        if (fg.Equals(">") || fg.Equals("<") || fg.Equals("|")) continue;//处理切换符，批处理，多媒体
                        // Fields are split on the raw commas before decoding, so a decoded field
                        // may itself contain a comma. Fields 0 to 5 and 7 are used, and field 6 is
                        // ignored.
                        string[] fields = line.Split(',');
                        for (int x = 0; x < fields.Length; x++)
                        {
                            fields[x] = Encrypt.DeCode2(fields[x]);
                        }
                        // When the decoded first field contains a comma, its second part is
                        // decoded once more and used in its place.
                        if (fields[0].IndexOf(",") > -1)
                        {
                            fields[0] = Encrypt.DeCode2(fields[0].Split(',')[1]);//处理文件类型
                        }
                        Shortcut item = new Shortcut(fields[0], fields[1], fields[2]);
                        // An Icon of "#" is replaced by the item's Url.
                        if (item.Icon.Equals("#"))
                        {
                            item.Icon = item.Url;
                        }
                        item.Parameter = fields[3];
                        item.Startup = fields[4];
                        item.ForeColor = fields[5];
                        item.Tag = fields[7];
                        SetShCInfoOf5X(item);
                        // Items that appear before the first folder line have no folder and are
                        // discarded, as are items whose URL was cleared.
                        if (!string.IsNullOrEmpty(item.Url) && folder != null)
                        {
                            folder.Add(item);
                        }
                    }
                }
                // Empty folders are pruned from the page, and a page left with no folders is not
                // added.
                if (isToFolder)
                {
                    for (int i = page.Count - 1; i >= 0; i--)
                    {
                        if (page[i].Count == 0)
                        {
                            page.RemoveAt(i);
                        }
                    }
                    if (page.Count > 0)
                    {
                        root.Add(page);
                    }
                }
                else
                {
                    // Without isToFolder, empty folders are removed from the whole result after
                    // each page, including folders kept from earlier pages.
                    for (int i = root.Count - 1; i >= 0; i--)
                    {
                        if (root[i].Count == 0)
                        {
                            root.RemoveAt(i);
                        }
                    }
                }
            }
            return root;
        }

        /// <summary>
        /// 初始化5.X的数据
        /// </summary>
        /// <param name="s"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetShCInfoOf5X(Shortcut s)
        {
            // The prefix tests use a lowercased copy of the URL, but the % placeholders below are
            // matched against the original casing.
            string url = s.Url.ToLower();
            if (url.Length == 0) { return; }
            string fg = url.Substring(0, 1);
            // A URL that starts and ends with "/" is cleared so the caller drops the entry. The
            // same happens to "#hangup", "explorer.scf" and URLs starting with "}" or "!".
            if (fg.Equals("/") && url.Substring(url.Length - 1, 1).Equals("/"))
            {
                s.Url = "";//处理右键退出
                return;
            }
            if (url.Equals("#hangup") || url.Equals("explorer.scf") || fg.Equals("}") || fg.Equals("!"))
            {
                s.Url = "";//无效文件
                return;
            }
            if (url.Length >= 8)
            {
                if (url.Substring(0, 7).Equals("http://") || url.Substring(0, 8).Equals("https://"))
                {
                    s.Icon = "/url";
                }
            }
            if (url.Length > 4)
            {
                if (url.Substring(0, 4).Equals("www."))
                {
                    s.Icon = "/url";
                }
            }
            // Old 5.X icon names are mapped to current ones, and the cmd.exe placeholder becomes
            // the real path in the system folder.
            if (s.Icon.Equals(">Explorer.exe"))
            {
                s.Icon = "#System\\Computer";
            }
            if (s.Icon.Equals("#System\\CDRom"))
            {
                s.Icon = "#System\\OpenCDRom";
            }
            if (s.Icon.Equals(@"%systempath%\cmd.exe"))
            {
                s.Icon = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\cmd.exe";
            }
            if (s.Icon.Equals("#VStart"))
            {
                s.Icon = "/APP/\\VStart6.exe";
            }
            if (s.Icon.Equals(">Regedit.exe"))
            {
                s.Icon = "#System\\Regedit";
            }
            // %MyDocument% becomes the same shell command as ShellHelper.MyDocument. The
            // ProgramFiles and Favorites placeholders become real folder paths that also serve as
            // their own icons.
            if (s.Url.Equals("%MyDocument%"))
            {
                s.Url = "*Explorer.exe /n,::{450D8FBA-AD25-11D0-98A8-0800361B1103}";
                s.Icon = "#System\\MyDocument";
            }
            if (s.Url.Equals("%ProgramFiles%"))
            {
                s.Url = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                s.Icon = s.Url;
            }
            if (s.Url.Equals("%Favorites%"))
            {
                s.Url = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                s.Icon = s.Url;
            }
        }

        /// <summary>
        /// 返回根配置列表
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<string> GetRootList(string file)
        {
            List<string> l = ReadFile(file);
            for (int i = 0; i < l.Count; i++)
            {

                // Only the text before the first "|" of each index line is kept as the page name,
                // so "Main|x" gives "Main".
                l[i] = l[i].Split('|')[0];
            }
            return l;
        }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<string> ReadFile(string file)
        {
            using StreamReader sr = new StreamReader(file, Encoding.GetEncoding("GB2312"));//从根配置文件读取所有配置
            // Splitting on "\n" and trimming each line also removes a trailing "\r". Blank lines
            // are dropped, so callers' indexes count only non-empty lines, and the first of them
            // is index 0.
            string[] arr = sr.ReadToEnd().Split('\n');
            List<string> list = new List<string>();
            for (int i = 0; i < arr.Length; i++)
            {
                string line = arr[i].Trim();
                if (!string.IsNullOrEmpty(line))
                {
                    list.Add(line);
                }
            }
            return list;
        }

        #endregion
    }
}
