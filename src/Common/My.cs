/*
 * Gathers the application's shared static helpers: cached paths, screen scale and settings,
 * delayed or background actions, file and folder dialogs, storyboards, thumbnails, password
 * prompts and localized strings. Most values are computed on first use and kept in private static
 * fields, so later changes to whatever they were built from are not seen. Paths start from
 * AppDirPath, or from the user's documents folder through DocDir unless GreenMode is set. Settings
 * are read once from an XML file into a dictionary by GetSetting and written straight back to disk
 * by SaveSetting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;
using VStart.Model;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml;
using System.Text;
using VStart.View;
using VStart.Common;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Windows.Media;

namespace VStart.Common
{
    public static class My
    {
        /// <summary>
        /// Sets defaults before any member is used; zero DPI scales and null paths and settings
        /// mark values that the accessors compute on first request.
        /// </summary>
        static My()
        {
            HomeUrl = "http://www.selteTro.com";
            UpdateUrl = "http://ud6.seltetro.com/";        //取更新檔的URL位置
            SkinUrl = "http://skin6.seltetro.com/";        //取皮肤包的URL位置
            DebugMode = false;                          //除錯模式, 開啟將會產生一些log訊息出來  
            GreenMode = false;                          //綠色版模式  
            _DpiScaleX = 0;
            _DpiScaleY = 0;
            _AppDirPath = null;                         //主程式所在目錄的路徑
            _DocDirPath = null;                         //文件所在目錄的路徑, 一般使用者自已的[文档]目录
            Settings = null;                            //各項設定值的資料集
        } 

        #region 靜態成員相關
        
        public delegate void TimerDoDelegate();
        public delegate void BackDoDelegate();

        public readonly static String HomeUrl;
        public static String UpdateUrl;
        public readonly static String SkinUrl;
        public static Boolean DebugMode;
        /// <summary>
        /// When true, DocDir returns the application directory instead of a folder under the user's
        /// documents, so logs and other document files stay beside the program.
        /// </summary>
        public static Boolean GreenMode;

        /// <summary>
        /// Zero means not yet measured; DPIX and DPIY fill both fields together from the screen
        /// device context.
        /// </summary>
        private static double _DpiScaleX;
        private static double _DpiScaleY;
        /// <summary>
        /// One timer serves every SetTimerDo call; _TimerDoEvent holds the callbacks queued for its
        /// next tick.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer _TimerDoDispatcher;
        private static TimerDoDelegate _TimerDoEvent;

        public static String DataFile { get; set; }
        /// <summary>
        /// Path of the XML settings file; GetSetting and SaveSetting set it to Config.vs in the
        /// application directory when it is null or empty.
        /// </summary>
        public static String ConfigFile { get; set; }

        public static Main MainForm { get; set; }

        /// <summary>
        /// [比较两个字符串是否相等]
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Boolean Eq(String s1, String s2)
        {
            // String.Compare with ignoreCase true, so "ABC" and "abc" are equal; two nulls also
            // compare equal.
            return String.Compare(s1, s2, true) == 0;   //ignoreCase=true
        }

        /// <summary>
        /// 字符串s1是否以s2开头
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Boolean StartWith(String s1, String s2)
        {
            // Without this check Substring would throw when s2 is longer than s1; e.g.
            // StartWith("Abcdef", "ab") compares "Ab" with "ab" and returns true.
            if (s1.Length < s2.Length)      //长度不足就不用比了
            {
                return false;
            }

            return Eq(s1.Substring(0, s2.Length), s2);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Double DPIX()
        {
            if (_DpiScaleX == 0)
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    // 96 DPI is the unscaled baseline, so a 144 DPI screen gives 1.5; both axes
                    // are cached in one pass and never remeasured.
                    _DpiScaleX = g.DpiX / 96.0;
                    _DpiScaleY = g.DpiY / 96.0;
                }
            }

            return _DpiScaleX;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Double DPIY()
        {
            if (_DpiScaleY == 0)
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    _DpiScaleX = g.DpiX / 96.0;
                    _DpiScaleY = g.DpiY / 96.0;
                }
            }

            return _DpiScaleY;
        }

        /// <summary>
        /// 設定於指定毫秒數之後執行某一動作
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetTimerDo(int ms, TimerDoDelegate timerDoEvent)
        {
            // Callbacks pile up until the next tick, and each call resets the shared timer to the
            // new interval, so calling with 500 ms and then 100 ms runs both callbacks together
            // about 100 ms after the second call.
            _TimerDoEvent += timerDoEvent;

            if (_TimerDoDispatcher == null)
            {
                _TimerDoDispatcher = new System.Windows.Threading.DispatcherTimer();
                // The handler is attached only when the timer is created, so repeated calls never
                // add duplicate handlers.
                _TimerDoDispatcher.Tick += delegate(Object sender, EventArgs e)
                {
                    // The timer fires once per arming; the queue is emptied before invoking, so a
                    // callback that calls SetTimerDo again is queued for a fresh tick instead of
                    // running twice.
                    _TimerDoDispatcher.Stop();
                    TimerDoDelegate timerDo = _TimerDoEvent;
                    _TimerDoEvent = null;
                    if (timerDo != null)
                        timerDo();
                };
            }
                
            _TimerDoDispatcher.Interval = new TimeSpan(0, 0, 0, 0, ms);
            _TimerDoDispatcher.Start();
        }

        /// <summary>
        /// Shared timer and target for SetControlFocusDelay; only the latest element is kept, so a
        /// second call within the delay replaces the first target.
        /// </summary>
        private static DispatcherTimer _SetControlFocusDelayDispatcher;
        private static FrameworkElement _SetControlFocusDelay_fe;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetControlFocusDelay(FrameworkElement fe, int ms = 200)
        {
            if (_SetControlFocusDelayDispatcher == null)
            {
                _SetControlFocusDelayDispatcher = new System.Windows.Threading.DispatcherTimer();
                _SetControlFocusDelayDispatcher.Tick += delegate(Object sender, EventArgs e)
                {
                    _SetControlFocusDelayDispatcher.Stop();
                    // The element read here is whichever was set last, focused on the dispatcher
                    // thread once the delay has passed.
                    _SetControlFocusDelay_fe.Focus();
                };
            }
            _SetControlFocusDelayDispatcher.Interval = new TimeSpan(0, 0, 0, 0, ms);

            _SetControlFocusDelay_fe = fe;
            _SetControlFocusDelayDispatcher.Start();
        }

        /// <summary>
        /// 設定經過指定毫秒數, 在背景執行某一動作
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetBackDo(int ms, BackDoDelegate backDoEvent)
        {
            // Each call gets its own worker, so unlike SetTimerDo several delayed actions run
            // independently of each other.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += delegate(Object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                // Only the wait runs on the pool thread; the action itself is not run here.
                System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 0, ms));
                // ReportProgress raises ProgressChanged through the synchronization context
                // captured at RunWorkerAsync, so when called from the UI thread the action runs on
                // the UI thread.
                worker.ReportProgress(100);
            };
            worker.ProgressChanged += delegate(Object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                if (e.ProgressPercentage == 100 && backDoEvent != null)
                    backDoEvent();
            };
            worker.RunWorkerAsync();
        }

        private static String _AppDirPath;
        private static String _DocDirPath;

        /// <summary>
        /// 主程式所在目錄的路徑
        /// </summary>
        public static String AppDirPath
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Computed once and resolved to the parent of the folder holding the running
                // executable, not that folder itself.
                if (_AppDirPath == null)
                {
                    try     //有時會異常, 只好採用笨方法
                    {
                        FileInfo fi = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
                        _AppDirPath = fi.Directory.Parent.FullName;     //现在我们的程式是在VStart6目录内启动, 所以要用[.Parent.FullName], 否则该用[.FullName]
                    }
                    catch
                    {
                        // When the main module cannot be read, the current working directory is
                        // used instead, which may differ from the install folder.
                        _AppDirPath = Environment.CurrentDirectory;
                    }
                }

                return _AppDirPath;
            }
        }

        /// <summary>
        /// 我的程式完整路径档名
        /// </summary>
        public static String Me
        {
            // Built from AppDirPath and a fixed file name, not from the path the process actually
            // started from.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Path.Combine(AppDirPath, "VStart6.exe"); }
        }

        public static String NowVersion
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// 指定的版本号是否比目前的版本新
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Boolean HaveNewVer(String checkVer)
        {
            try
            {
                String[] checkParts = checkVer.Split('.');
                String[] nowParts = NowVersion.Split('.');

                for (int i = 0; i < checkParts.Length; i++)
                {
                    int checkNum = int.Parse(checkParts[i]);
                    int nowNum = int.Parse(nowParts[i]);

                    if (checkNum > nowNum)
                        return true;

                    if (checkNum < nowNum)
                        return false;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// 當前目錄下之指定路徑檔名
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String AppPath(String path)
        {
            // Relative paths resolve against AppDirPath; an absolute path is returned unchanged by
            // Path.Combine.
            return Path.Combine(AppDirPath, path);
        }

        /// <summary>
        /// 當前目錄下之指定路徑檔案資訊
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FileInfo AppFile(String path)
        {
            return new FileInfo(Path.Combine(AppDirPath, path));
        }

        /// <summary>
        /// 文件所在目錄的路徑, 一般使用者自已的[文档]目录
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String DocDir()
        {
            // In green mode everything placed under DocDir sits in the application directory and
            // no folder is created.
            if (GreenMode)
                return AppDirPath;
                
            if (_DocDirPath == null)
            {
                // The path is cached even if creating the folder fails, since errors are
                // swallowed, so callers may receive a folder that does not exist.
                _DocDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "VStart6 Files");
                try
                {
                    if (!Directory.Exists(_DocDirPath))
                    {
                        Directory.CreateDirectory(_DocDirPath);
                    }
                }
                catch { }
            }

            return _DocDirPath;
        }

        /// <summary>
        /// 一般使用者自已[文档]目录的子目录, 如果该目录不存在, 会自动建立
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String DocDir(String path)
        {
            // Creates the subfolder on every call when it is missing, again ignoring failures.
            String dir = Path.Combine(DocDir(), path);
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch { }

            return dir;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String DocPath(String path)
        {
            // Builds the path only; unlike DocDir(path), no subfolder is created for it.
            return Path.Combine(DocDir(), path);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static FileInfo DocFile(String path)
        {
            return new FileInfo(DocPath(path));
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static DirectoryInfo AppDir(String path)
        {
            return new DirectoryInfo(Path.Combine(AppDirPath, path));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String MD5(String text)
        {
            // The text is encoded with the system default code page, so the hash of non-ASCII text
            // depends on that code page.
            MD5 md5 = new MD5CryptoServiceProvider();
            Byte[] bytes = System.Text.Encoding.Default.GetBytes(text);
            Byte[] bytesMD5 = md5.ComputeHash(bytes);
            md5.Clear();
            String md5Text = "";

            for (int i = 0; i < bytesMD5.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, e.g. 0x0A becomes "0a", giving 32
                // characters for the 16-byte hash.
                md5Text += bytesMD5[i].ToString("x").PadLeft(2, '0');
            }

            return md5Text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static BitmapImage Image(String image)
        {
            return new BitmapImage(ImageUri(image));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Uri ImageUri(String image)
        {
            // Names are given without extension; the image is read as a .png from the _Images
            // folder of the application's own resources.
            return new Uri("pack://application:,,,/VStart6;component/_Images/" + image + ".png");
        }

        public static Boolean IsEnglish
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Compares with the exact lowercase value that Lang returns.
                return Lang.Equals("en-us");
            }
        }

        /// <summary>
        /// 取作业系统语系回传 zh-cn (简中) 或 en-us (英文)
        /// </summary>
        public static String Lang
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                CultureInfo info = CultureInfo.CurrentCulture;

                String lang = "en-us";

                // Config.Language 2 forces Chinese, 0 follows the current culture where only zh-CN
                // maps to Chinese, and any other value gives English; e.g. zh-TW with Language 0
                // yields en-us.
                if (Config.Language == 2 || (Config.Language == 0 && info.Name.ToLower().Equals("zh-cn")))
                    lang = "zh-cn";

                return lang;
            }
        }

        /// <summary>
        /// Loaded once from the language file chosen by Lang at the first Res call; later language
        /// changes are not picked up while it is cached.
        /// </summary>
        private static ResourceDictionary TempResDic;

        /// <summary>
        /// 指定语系档名之指定key名称, 传回语系档里key的值
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String Res(String key)
        {
            if (TempResDic == null)
            {
                TempResDic = new ResourceDictionary();
                TempResDic.Source = new Uri("pack://application:,,,/_Language/" + Lang + ".xaml");
            }

            // A missing key yields an empty string instead of an exception, so a dialog title can
            // come out blank.
            if (TempResDic.Contains(key))
                return (String)TempResDic[key];
            else
                return "";
        }

        public static String MainVersion
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                String v = NowVersion;
                v = v.Substring(0, v.LastIndexOf("."));
                return v;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String OpenFileDlg(String Filter)
        {
            // The dialog helpers return an empty string, or an empty array for OpenFilesDlg, when
            // the user cancels, so callers test for emptiness rather than null.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = Filter;

            Nullable<Boolean> ret = ofd.ShowDialog();
            if (ret == true)
                return ofd.FileName;

            return "";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String SaveFileDlg(String DefName, String Filter)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = DefName;
            sfd.Filter = Filter;

            Nullable<Boolean> ret = sfd.ShowDialog();
            if (ret == true)
                return sfd.FileName;

            return "";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String OpenFolderDlg(String SelectedPath)
        {
            // Folder picking uses the Windows Forms dialog, whose result is a DialogResult rather
            // than a nullable bool.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.SelectedPath = SelectedPath;

            System.Windows.Forms.DialogResult ret = fbd.ShowDialog();

            if (ret == System.Windows.Forms.DialogResult.OK)
            {
                return fbd.SelectedPath;
            }

            return "";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String[] OpenFilesDlg(String Filter)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            ofd.Filter = Filter;
            // With DereferenceLinks off, picking a shortcut returns the shortcut file itself
            // instead of its target.
            ofd.DereferenceLinks = false;

            Nullable<Boolean> ret = ofd.ShowDialog();
            if (ret == true)
                return ofd.FileNames;

            return new String[] { };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String OpenSingleFileDlg(String Filter)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Filter = Filter;
            ofd.DereferenceLinks = false;

            Nullable<Boolean> ret = ofd.ShowDialog();
            if (ret == true)
                return ofd.FileName;

            return "";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Storyboard GetThicknessAnimation(Thickness from, Thickness to, double seconds, DependencyObject element, PropertyPath pp)
        {
            // With animations turned off the storyboard starts at the end value and lasts 0.01 s,
            // so the property jumps to its target while Completed handlers still fire.
            if (VStart.Model.Config.NoAni == 1)   //要關閉動畫
            {
                from = to;
                seconds = 0.01;
            }

            Storyboard storyboard = new Storyboard();
            ThicknessAnimation animation = new ThicknessAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds)));

            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, pp);

            storyboard.Children.Add(animation);
            return storyboard;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Storyboard GetDoubleAnimation(double from, double to, double seconds, DependencyObject element, PropertyPath pp)
        {
            // Same switch as in GetThicknessAnimation: the value jumps straight to its target.
            if (VStart.Model.Config.NoAni == 1)   //要關閉動畫
            {
                from = to;
                seconds = 0.01;
            }

            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds)));

            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, pp);

            storyboard.Children.Add(animation);
            return storyboard;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetSetting(String Key, int Def)
        {
            // The stored text is parsed; a missing key returns Def's own text, and a value such as
            // "abc" that does not parse falls back to Def.
            String r = GetSetting(Key, Def.ToString());
            int ret = Def;
            if (!int.TryParse(r, out ret))
                ret = Def;
            return ret;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string NoInvalidFileName(String fileName)
        {
            StringBuilder s = new StringBuilder(fileName);
            // Every character that is not allowed in a file name is removed, e.g. "a:b?c" becomes
            // "abc".
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                s.Replace(c.ToString(), String.Empty);
            }

            return s.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetSetting(String Key, String Def)
        {
            // The first call loads the whole file into the cache; later calls never reread it, so
            // edits made to the file by other means are not seen.
            if (Settings == null)
            {
                Settings = new Dictionary<string, string>();

                try
                {
                    if (String.IsNullOrEmpty(ConfigFile))
                        ConfigFile = AppFile("Config.vs").FullName;

                    XmlDocument doc = new XmlDocument();
                    // External resources referenced by the XML are not resolved while loading.
                    doc.XmlResolver = null;
                    if (File.Exists(ConfigFile))
                    {
                        doc.Load(ConfigFile);

                        // Each child element of the first node becomes a key holding its inner
                        // text; when a name repeats, the first occurrence wins.
                        XmlNode xmlRoot = doc.ChildNodes[0];
                        foreach (XmlNode xmlKey in xmlRoot.ChildNodes)
                        {
                            if (!Settings.ContainsKey(xmlKey.Name))
                                Settings.Add(xmlKey.Name, xmlKey.InnerText);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // After a failure the cache stays non-null with whatever was read before the
                    // error, so later calls use that partial set and do not retry.
                    Log.Error(ex.ToString());
                    return Def;
                }
            }

            if (Settings.ContainsKey(Key))
                return Settings[Key];

            return Def;
        }

        /// <summary>
        /// Null until the first GetSetting call; SaveSetting updates it only once it has been
        /// loaded.
        /// </summary>
        private static Dictionary<String, String> Settings = null;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SaveSetting(String Key, String Value)
        {
            // If settings were never read, only the file is written; the cache picks the value up
            // when GetSetting first loads the file.
            if (Settings != null)
            {
                if (Settings.ContainsKey(Key))
                    Settings[Key] = Value;
                else
                    Settings.Add(Key, Value);
            }

            if (String.IsNullOrEmpty(ConfigFile))
                ConfigFile = AppFile("Config.vs").FullName;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNode xmlRoot;

                // The file is reread on every save, so each call changes one value and leaves the
                // others as they are on disk.
                if (File.Exists(ConfigFile))
                {
                    doc.Load(ConfigFile);
                    xmlRoot = doc.ChildNodes[0];
                }
                else
                {
                    // A missing file starts a new document with a Settings root element.
                    doc = new XmlDocument();
                    xmlRoot = xmlCreateNode(doc, "Settings", "");
                    doc.AppendChild(xmlRoot);
                }

                // The key is used as an XPath relative to the root, so keys must be valid element
                // names; the first matching child is updated.
                XmlNode xmlKey = xmlRoot.SelectSingleNode(Key);
                if (xmlKey == null)
                {
                    xmlKey = xmlCreateNode(doc, Key, Value);
                    xmlRoot.AppendChild(xmlKey);
                }
                else
                {
                    xmlKey.InnerText = Value;
                }
                doc.Save(ConfigFile);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static XmlNode xmlCreateNode(XmlDocument doc, String Name, String Text)
        {
            // Creates an element in no namespace.
            XmlNode xmlKey = doc.CreateNode(XmlNodeType.Element, Name, "");
            xmlKey.InnerText = Text;
            return xmlKey;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Boolean GetThumbnail(string imgPath, string savePath, System.Drawing.Imaging.ImageFormat format, int scaling, Boolean keepWidthOrHeight)
        {
            try
            {
                using (Bitmap bmpSource = new Bitmap(imgPath))
                {
                    int thumbWidth = 0;
                    int thumbHeight = 0;
                    int sourceWidth = bmpSource.Width;     //原始图片的宽
                    int sourceHeight = bmpSource.Height;   //原始图片的高

                    // keepWidthOrHeight true fixes the width at scaling and scales the height by
                    // the same ratio; e.g. 800x600 with scaling 200 gives scale 4 and 200x150.
                    if (keepWidthOrHeight)
                    {
                        //保证高不变或宽不变

                        if (scaling >= sourceWidth)     //已经不需要更小了
                        {
                            // Images already no wider than scaling keep their size; nothing is
                            // enlarged.
                            thumbWidth = sourceWidth;
                            thumbHeight = sourceHeight;
                        }
                        else
                        {
                            double scale = Convert.ToDouble(sourceWidth) / Convert.ToDouble(scaling);
                            if (scale == 0)
                            {
                                thumbWidth = sourceWidth;
                                thumbHeight = sourceHeight;
                            }
                            else
                            {
                                thumbWidth = scaling;
                                // Convert.ToInt32 rounds to the nearest integer, e.g. 601 / 4 =
                                // 150.25 gives 150.
                                thumbHeight = Convert.ToInt32(Convert.ToDouble(sourceHeight) / scale);
                            }
                        }
                    }
                    else
                    {
                        // Height-bound case: 800x600 with scaling 300 gives scale 2 and 400x300;
                        // images no taller than scaling keep their size.
                        if (scaling >= sourceHeight)     //已经不需要更小了
                        {
                            thumbWidth = sourceWidth;
                            thumbHeight = sourceHeight;
                        }
                        else
                        {
                            double scale = Convert.ToDouble(sourceHeight) / Convert.ToDouble(scaling);
                            if (scale == 0)
                            {
                                thumbWidth = sourceWidth;
                                thumbHeight = sourceHeight;
                            }
                            else
                            {
                                thumbWidth = Convert.ToInt32(Convert.ToDouble(sourceWidth) / scale);
                                thumbHeight = scaling;
                            }
                        }
                    }

                    // GetThumbnailImage requires an abort callback and this one never aborts; any
                    // failure in loading, scaling or saving leads to the false return.
                    using (System.Drawing.Image img = bmpSource.GetThumbnailImage(thumbWidth, thumbHeight, delegate { return false; }, IntPtr.Zero))
                    {
                        img.Save(savePath, format);
                    }
                }

                return true;
            }
            catch { }
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetPassword(String title, String msg)
        {
            String r = "";

            // The dialog's DataContext holds the entered text once ShowDialog returns true.
            var dialog = new Password(title, msg);
            Nullable<Boolean> ret = dialog.ShowDialog();
            if (ret == true)
                r = dialog.DataContext.ToString();

            // Non-empty input comes back as its MD5 hex string, so callers store and compare
            // hashes rather than the typed text; cancel or empty input returns "".
            if (!String.IsNullOrEmpty(r))     //有输入才需要转码
                return My.MD5(r);

            return r;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetNewPassword(String title)
        {
            // The first prompt has no message; the confirmation prompt shows Password.Input2, then
            // Password.Input3 after each mismatch, until both hashes match. Cancelling either
            // prompt returns "".
            String r = My.GetPassword(title, "");
            if (String.IsNullOrEmpty(r))
                return "";

            String r2 = "";
            String msg2 = My.Res("Password.Input2");
            while (true)
            {
                r2 = My.GetPassword(title, msg2);
                if (String.IsNullOrEmpty(r2))
                    return "";

                if (r.Equals(r2))
                    break;

                msg2 = My.Res("Password.Input3");
            }

            return r;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetUrlFavicon(String url)
        {
            // Anything shorter than nine characters is rejected, which also gives Substring(0, 8)
            // below enough characters.
            if (url.Length < 9)
                return String.Empty;

            url = url.ToLower();

            int i = 0;
            if (url.Substring(0, 7).Equals("http://"))
                i = 7;
            else if (url.Substring(0, 8).Equals("https://"))
                i = 8;

            if (i == 0)
                return String.Empty;

            // Searching from just after the scheme finds the first slash after the host, so the
            // path is dropped and only scheme and host precede /favicon.ico; without such a slash
            // the whole lowercased url is kept.
            int xi = url.IndexOf("/", i);
            if (xi > -1)
            {
                url = url.Substring(0, xi);
            }

            url += "/favicon.ico";
            return url;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DoEvents()
        {
            // Pumps pending Windows Forms messages on the calling thread so the UI can update
            // during long work.
            System.Windows.Forms.Application.DoEvents();
        }
        #endregion
    }
}
