/*
 * Finds a display image for a shortcut and caches it on disk. Folders get a built-in image. An
 * icon name starting with "/" or "#" points to a PNG in the application's Icon folder; "/url"
 * first tries the site favicon drawn on a background. Real files are handled by extension:
 * executables are read directly, console files are parsed for their icon source, and other files
 * and folders use the shell image list. Results are saved as PNG under IconCache, keyed by the MD5
 * of the resolved path. Favicons are fetched by one background thread from a shared queue into
 * FaviconCache. The first request for a favicon returns null, and a later call finds the
 * downloaded file.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;

namespace VStart.Controller
{
    /// <summary>
    /// 图标帮助类
    /// </summary>
    public static class IconHelper
    {
        /// <summary>
        /// SHGetFileInfo fills this by layout, and callers pass Marshal.SizeOf of this struct as
        /// the size, so the field order and the fixed lengths 260 and 80 must stay unchanged.
        /// </summary>
        public struct SHFILEINFO
        {
            /// <summary>
            /// 图标的句柄。
            /// </summary>
            public IntPtr hIcon;
            /// <summary>
            /// 图标的索引。
            /// </summary>
            public IntPtr iIcon;
            /// <summary>
            /// 文件的属性。
            /// </summary>
            public uint dwAttributes;
            /// <summary>
            /// 文件的显示名。
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            /// <summary>
            /// 文件的类型名。
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Called with SHGFI_ICON, a zero return means no icon was found, which is why callers test
        /// the result against IntPtr.Zero.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
        public extern static IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        /// <summary>
        /// Flags are combined with bitwise OR. SHGFI_LARGEICON is 0, so adding it changes nothing:
        /// large is the default. In this file only SHGFI_ICON, SHGFI_LARGEICON and
        /// SHGFI_USEFILEATTRIBUTES are passed.
        /// </summary>
        public static uint SHGFI_ICON = 0x100;
        public static uint SHGFI_DISPLAYNAME = 0x200;
        public static uint SHGFI_TYPENAME = 0x400;
        public static uint SHGFI_ATTRIBUTES = 0x800;
        public static uint SHGFI_ICONLOCATION = 0x1000;
        public static uint SHGFI_EXETYPE = 0x2000;
        public static uint SHGFI_PIDL = 0x000000008;
        public static uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        public static uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        public static uint SHGFI_LINKOVERLAY = 0x00008000;
        public static uint SHGFI_SELECTED = 0x00010000;
        public static uint SHGFI_OPENICON = 0x000000002;
        public static uint SHGFI_SHELLICONSIZE = 0x000000004;
        public static uint SHGFI_LARGEICON = 0x000000000;
        public static uint SHGFI_SMALLICON = 0x000000001;
        public static uint LVM_FIRST = 0x1000;
        public static uint LVM_SETIMAGELIST = LVM_FIRST + 3;
        public static uint LVSIL_NORMAL = 0;
        public static uint LVSIL_SMALL = 1;
        public static uint SHGFI_SYSICONINDEX = 0x000004000;

        /// <summary>
        /// The hIcon handed back by SHGetFileInfo belongs to the caller and must be released here
        /// after it has been copied or encoded.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("shell32.dll", EntryPoint = "ExtractIconEx")]
        private extern static int ExtractIconEx( string szFileName, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, int nIcons);

        //快捷方式的图标获取
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetShortCutIcon(Model.Shortcut SC)
        {
            // Turns a null from the variant below into the blank image, so callers of this method
            // do not test for null.
            BitmapImage result = GetShortCutIconNull(SC);
            return result == null ? Common.My.Image("blank") : result;
        }

        /// <summary>
        /// Returns null only when an exception is thrown or the shell finds no icon; every other
        /// failure path yields the blank image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetShortCutIconNull(Model.Shortcut SC)
        {
            try
            {
                // The folder image name depends on the configured size, e.g. IconSize 1 gives
                // "folder48" and IconSize 0 gives "folder32".
                if (SC.IsFolder)
                    return Common.My.Image("folder" + (VStart.Model.Config.IconSize * 16 + 32).ToString());
                else
                {
                    string Icon = SC.Icon;
                    if (string.IsNullOrEmpty(Icon))
                        return Common.My.Image("blank");
                    Icon = RelativeHelper.RealPath(Icon);
                    // A leading "/" or "#" marks a built-in icon name, not a path: "/calc" or
                    // "#calc" both become Icon\calc.png under the application path.
                    if (Icon.Substring(0, 1).Equals("/") || Icon.Substring(0, 1).Equals("#"))
                    {
                        if (Icon.ToLower().Equals("/url"))
                        {
                            BitmapImage bi = CheckFavicon(SC.Url);
                            if (bi != null)
                                return bi;
                        }
                        // This inner try returns null on its own failure, without reaching the
                        // outer handler.
                        try
                        {
                            string fileName = Common.My.AppPath("Icon\\" + Icon.Substring(1) + ".png");
                            if (File.Exists(fileName))
                                return GetPictureImage(fileName);
                            return Common.My.Image("blank");
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    if (File.Exists(Icon))
                    {
                        string ext = System.IO.Path.GetExtension(Icon);
                        // Executables and links are cached. Executables are read directly, while
                        // links go through the shell image list so the link's own icon is used.
                        // Console files are cached inside GetMscIcon, and all other files are not
                        // cached.
                        if (Common.My.Eq(ext, ".exe"))
                            return GetExtractorIconCache(Icon, true);
                        if (Common.My.Eq(ext, ".lnk"))
                            return GetExtractorIconCache(Icon, false);
                        else if (Common.My.Eq(ext, ".msc"))
                            return GetMscIcon(Icon);
                        else
                            return GetImageListIcon(Icon);
                    }
                    // Directories go straight to the shell image list and are never cached.
                    if (Directory.Exists(Icon))
                        return GetImageListIcon(Icon);
                    return Common.My.Image("blank");
                }
            }
            catch
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BitmapImage GetMscIcon(string file)
        {
            // The cache file has no extension but holds PNG data. It shares its key scheme with
            // GetExtractorIconCache and UpdateIconCache.
            file = RelativeHelper.RealPath(file);

            string cacheFileName = System.IO.Path.Combine(Common.My.DocDir("IconCache"), Common.My.MD5(file));
            if (File.Exists(cacheFileName))
                return GetPictureImage(cacheFileName);



            // These are the defaults used when the console file names no usable icon: image 0 of
            // the management console executable.
            int index = 0;
            string fileName = "%windir%\\system32\\mmc.exe";
            try
            {
                // Takes the first Icon element anywhere in the XML. Any load or attribute error is
                // swallowed and the defaults are kept, and an unparsable Index leaves 0 through
                // TryParse.
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(RelativeHelper.RealPath(file));
                System.Xml.XmlNode Icon = doc.SelectSingleNode("//Icon");
                if (Icon != null)
                {
                    int.TryParse(Icon.Attributes["Index"].Value, out index);
                    string f = RelativeHelper.RealPath(Icon.Attributes["File"].Value);
                    // The named file is used only if it exists after resolving. Otherwise the
                    // parsed index is applied to the default executable.
                    if (File.Exists(f))
                        fileName = f;
                }
            }
            catch { }
            BitmapImage img = GetExtractorIcon(fileName, index);
            // A failed save is ignored silently, so the next call will extract the icon again.
            SaveBitmapImage(img, cacheFileName);
            return img;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BitmapImage CheckFavicon(string url)
        {
            // The cache name MD5(favicon)+".ico" is the same formula DownloadFaviconProc uses,
            // which is how a finished download is found here. The file is decoded by content, not
            // by its extension.
            string favicon = Common.My.GetUrlFavicon(url );
            if(string.IsNullOrEmpty(favicon))
                return null;
            
            string cacheFileName = System.IO.Path.Combine(Common.My.DocDir("FaviconCache"), Common.My.MD5(favicon)+".ico");
            if (File.Exists(cacheFileName))
            {
                // Draws the favicon as a 32×32 square whose top-left corner is 16 units in from
                // the background's corner. Both images are frozen before composing.
                BitmapImage iconImg = GetPictureImage(cacheFileName);
                BitmapImage bg = Common.My.Image("urlbg");
                bg.Freeze();
                iconImg.Freeze();
                int iconsize = 32;
                int iconoffset = 16;
                return BitmapSourceToImage(JoinImage(bg, iconImg, iconoffset, iconoffset, iconsize, iconsize));
            }
            DownloadFavicon(favicon);
            return null;
        }

        /// <summary>
        /// Shared state for the download worker. urlDic remembers every URL ever queued and is
        /// never cleared, so each favicon is requested at most once per process, even when its
        /// download fails.
        /// </summary>
        static System.Threading.Thread dlThread = null;
        static Queue<string> dlQueue = new Queue<string>();
        static Hashtable urlDic = new Hashtable();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DownloadFavicon(string url)
        {

            // Holding urlDic's lock makes the contains-check and the add a single step for
            // concurrent callers.
            lock (urlDic)
            {
                if (!urlDic.ContainsKey(url))
                {
                    urlDic.Add(url, "");
                    lock (dlQueue)
                        dlQueue.Enqueue(url);
                }
            }

            // The worker starts on the first request and never leaves its loop afterwards; as a
            // background thread it ends with the application.
            if (dlThread == null)
            {
                dlThread = new Thread(DownloadFaviconProc);
                dlThread.IsBackground = true;
                dlThread.Start();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DownloadFaviconProc(object obj)
        {

            while (true)
            {
                // Handles at most one URL per second, so ten queued favicons take at least ten
                // seconds.
                Thread.Sleep(1000);

                // Taken under the same lock as DownloadFavicon's enqueue.
                string url = null;
                lock (dlQueue)
                    if (dlQueue.Count > 0)
                        url = dlQueue.Dequeue();
                if (url != null)
                {
                    // Same name formula as in CheckFavicon, with the favicon URL as the key.
                    string cacheFileName = System.IO.Path.Combine(Common.My.DocDir("FaviconCache"), Common.My.MD5(url) + ".ico");
                    try
                    {
                        NetHelper.Download(url, cacheFileName, null);
                    }
                    catch
                    {
                    }
                    try
                    {
                        // An empty download is removed so CheckFavicon does not treat it as a
                        // cached icon. The URL stays in urlDic, so it is not queued again in this
                        // process.
                        FileInfo f = new FileInfo(cacheFileName);
                        if (f.Exists && f.Length == 0)
                            f.Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ClearIconCache()
        {
            try
            {
                // Removes the whole icon cache recursively. FaviconCache is left alone, and any
                // error is only logged.
                Directory.Delete(Common.My.DocDir("IconCache"), true);
            }
            catch(Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        //传入快捷方式所指向文件
        //强制更新快捷方式图标缓存，供图标设置调用
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage UpdateIconCache(string file)
        {
            // Always re-extracts in executable mode at index 0, whatever the extension. It writes
            // under the same key that GetExtractorIconCache and GetMscIcon read, so later lookups
            // return the new image.
            file = RelativeHelper.RealPath(file);
            string cacheFileName = System.IO.Path.Combine(Common.My.DocDir("IconCache"), Common.My.MD5(file));
            try
            {
                if (File.Exists(cacheFileName))
                    File.Delete(cacheFileName);
            }
            catch
            {
            }
            BitmapImage ico = GetExtractorIcon(file);
            SaveBitmapImage(ico, cacheFileName);
            return ico;
        }

        //传入快捷方式所指向文件，取用最初始的缓存图标，或使用系统图标实时提取然后缓存图标
        //可以控制是否使用Exe图标模式
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetExtractorIconCache(string file, bool isExe)
        {
            file = RelativeHelper.RealPath(file);

            string cacheFileName = System.IO.Path.Combine(Common.My.DocDir("IconCache"), Common.My.MD5(file));
            // A hit is returned without checking whether the source changed. Only UpdateIconCache
            // or ClearIconCache refresh it.
            if(File.Exists(cacheFileName))
            {
                return GetPictureImage(cacheFileName);
            }

            BitmapImage ico = isExe? GetExtractorIcon(file) : GetImageListIcon(file);
            SaveBitmapImage(ico, cacheFileName);
            return ico;
        }

        //缓存图标保存函数
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveBitmapImage(BitmapSource bmp, string file)
        {
            try
            {
                // Any error, including a null bitmap or an IO failure, is swallowed, so a failed
                // save just leaves no cache file.
                if (File.Exists(file))
                    File.Delete(file);

                PngBitmapEncoder pe = new PngBitmapEncoder();
                pe.Frames.Add(BitmapFrame.Create(bmp));
                using (Stream s = File.Create(file))
                    pe.Save(s);
            }
            catch { }
        }

        //直接获取Exe文件中的图标，System.Drawing.Icon图标分离，然后匹配大小，仅输出为System.Windows.Media.Imaging.BitmapImage
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static BitmapImage GetExtractorIcon(string file)
        {
            return GetExtractorIcon(file, 0);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetExtractorIcon(string file, int index)
        {
            file = RelativeHelper.RealPath(file);

            try
            {
                using (IconExtractor ie = new IconExtractor(file))
                {
                    // Splits the chosen icon into its images. The first pass wants a 32-bit image
                    // exactly at the configured width. The second takes the first larger 32-bit
                    // image in list order, returned unscaled. For example, with size 48 and 32-bit
                    // images of 16, 32 and 256, the result is the 256 one.
                    Icon[] ListIcone = IconExtractor.SplitIcon(ie.GetIcon(index));
                    int iconsize = VStart.Model.Config.GetIconSize();
                    foreach (Icon icone in ListIcone)
                    {
                        if (icone.Width == iconsize && IconExtractor.GetIconBitDepth(icone) == 32)
                            return IconToImage(icone);
                    }
                    foreach (Icon icone in ListIcone)
                    {
                        if (icone.Width > iconsize && IconExtractor.GetIconBitDepth(icone) == 32)
                            return IconToImage(icone);
                    }
                }
            }
            catch
            {
            }
            // Reached when no image matched or extraction threw. The shell image list is the next
            // fallback.
            return GetImageListIcon(file);
        }

        //打开Png图片的原始大小
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static BitmapImage GetPictureImage(string file)
        {
            file = RelativeHelper.RealPath(file);

            try
            {
                // The whole file is read into memory first so it is not held open after return. On
                // failure the error is logged and an empty BitmapImage, not null, is returned.
                using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    byte[] bytes = reader.ReadBytes((int)fileInfo.Length);
                    reader.Close();

                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = new MemoryStream(bytes);
                    bitmap.EndInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    return bitmap;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }

            return new BitmapImage();
        }

        /// <summary>
        /// Created lazily on first use at extra-large size and then shared by all later calls.
        /// </summary>
        static SysImageList sysImageList = null;


        //使用SysImageList获取系统文件图标，文件不存在也可以获取到使用这个方法，效果等同于shell32的SHGetFileInfo()
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetImageListIcon(string file)
        {
            file = RelativeHelper.RealPath(file);
            try
            {
                if (sysImageList == null)
                    sysImageList = new SysImageList(SysImageListSize.extraLargeIcons);
                    
                int Index = 0;
                if (Directory.Exists(file))
                    Index = sysImageList.IconIndex(file, true);
                else
                    Index = sysImageList.IconIndex(file, true);
                
                // An index of 0 is treated as not found, and the code falls back to SHGetFileInfo,
                // chosen by whether the path is a directory.
                if(Index>0)
                {
                    Icon ico = sysImageList.Icon(Index);
                    return IconToImage(ico);
                }
            }
            catch
            {

            }

            if (Directory.Exists(file))
                return GetDirectoryIcon(file);
            else 
                return GetFileIcon(file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Icon GetFileDrawIcon(string file)
        {
            try
            {
                file = RelativeHelper.RealPath(file);

                SHFILEINFO shFileInfo = new SHFILEINFO();
                // With SHGFI_USEFILEATTRIBUTES and attributes 0, the shell chooses the icon from
                // the name alone, so this works for paths that do not exist.
                if (SHGetFileInfo(file, 0, ref shFileInfo, (UInt32)Marshal.SizeOf(shFileInfo), SHGFI_ICON | SHGFI_LARGEICON | SHGFI_USEFILEATTRIBUTES).Equals(IntPtr.Zero))
                {
                    return null;
                }            

                // A copy owns its own handle, so the shell's handle can be destroyed.
                Icon icon = (Icon)Icon.FromHandle(shFileInfo.hIcon).Clone();
                DestroyIcon(shFileInfo.hIcon);
                return icon;
            }
            catch
            {
            }

            return null;
        }

        //获取文件图标
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetFileIcon(string file)
        {
            file = RelativeHelper.RealPath(file);
            // Null, as from GetDirectoryIcon, when the shell call fails.
            Icon icon = GetFileDrawIcon(file);
            return icon == null ? null : IconToImage(icon);
        }

        //获取文件夹图标
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage GetDirectoryIcon(string file)
        {
            file = RelativeHelper.RealPath(file);

            SHFILEINFO shFileInfo = new SHFILEINFO();

            // Without SHGFI_USEFILEATTRIBUTES the shell inspects the real folder. The image is
            // encoded before DestroyIcon because FromHandle does not own the handle.
            if (SHGetFileInfo(file, 0, ref shFileInfo, (UInt32)Marshal.SizeOf(shFileInfo),SHGFI_ICON | SHGFI_LARGEICON).Equals(IntPtr.Zero))
                return null;

            Icon icon = Icon.FromHandle(shFileInfo.hIcon);
            BitmapImage image = IconToImage(icon);
            DestroyIcon(shFileInfo.hIcon);
            return image;
        }

        //普通图标转标准BitmapImage图像处理
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage IconToImage(Icon icon)
        {

            MemoryStream ms = new MemoryStream();

            // Encoding to PNG keeps the icon's transparency. The stream stays open as the image's
            // source.
            Bitmap bitmap = icon.ToBitmap();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;            
        }

        //纯图片图标的转换方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage BitmapSourceToImage(BitmapSource bitmapSource)
        {
            // Re-encodes any BitmapSource, such as JoinImage's render target, as PNG so callers
            // get a BitmapImage. The bytes are copied so the encode buffer can be closed.
            PngBitmapEncoder png = new PngBitmapEncoder();
            MemoryStream buffer = new MemoryStream();
            BitmapImage bi = new BitmapImage();
            png.Frames.Add(BitmapFrame.Create(bitmapSource));
            png.Save(buffer);
            bi.BeginInit();
            bi.StreamSource = new MemoryStream(buffer.ToArray());
            bi.EndInit();
            buffer.Close();


            return bi;
        }

        //BitmapImage合并图像
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapSource JoinImage(BitmapSource bgImage, BitmapSource headerImage, double x, double y, double w, double h)
        {
            try
            {
                // The target takes the background's pixel size and DPI. The background fills it at
                // its device-independent size, and the overlay is placed in the same units. On any
                // error the background is returned unchanged.
                RenderTargetBitmap renderTarget = new RenderTargetBitmap(bgImage.PixelWidth, bgImage.PixelHeight, bgImage.DpiX, bgImage.DpiY, PixelFormats.Default);
                DrawingVisual dv = new DrawingVisual();
                DrawingContext dc = dv.RenderOpen();
                dc.DrawImage(bgImage, new Rect(0, 0, bgImage.Width, bgImage.Height));
                dc.DrawImage(headerImage, new Rect(x, y, w, h));
                dc.Close();
                renderTarget.Render(dv);
                return renderTarget;
            }
            catch
            {
            }
            return bgImage;
        }
    }
}
