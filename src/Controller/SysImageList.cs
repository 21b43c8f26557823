using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VStart.Controller
{
    /// <summary>
    /// The values are the shell's SHIL_LARGE (32), SHIL_SMALL (16) and SHIL_EXTRALARGE (48).
    /// </summary>
    public enum SysImageListSize { largeIcons = 0, smallIcons = 1, extraLargeIcons = 2 }

    /// <summary>
    /// The shell's system image list of one size: the icons Explorer shows for files, folders
    /// and shortcuts (link overlays and custom link icons included).
    /// </summary>
    public class SysImageList
    {
        /// <summary>
        /// Only GetIcon is called; the slots before it are declared to keep the vtable order.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("46EB5926-582E-4017-9FDF-E8998DAA0950")]
        interface IImageList
        {
            void Add();
            void ReplaceIcon();
            void SetOverlayImage();
            void Replace();
            void AddMasked();
            void Draw();
            void Remove();
            [PreserveSig]
            int GetIcon(int i, int flags, out IntPtr picon);
        }

        [DllImport("shell32.dll", EntryPoint = "#727")]
        static extern int SHGetImageList(int iImageList, ref Guid riid, out IImageList ppv);
        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        const int ILD_TRANSPARENT = 0x1;

        IImageList imageList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysImageList(SysImageListSize size)
        {
            Guid iid = typeof(IImageList).GUID;
            Marshal.ThrowExceptionForHR(SHGetImageList((int)size, ref iid, out imageList));
        }

        /// <summary>
        /// The file's index in the list. With forceLoadFromDisk the file itself is asked (a
        /// shortcut or program gets its own icon); without it only the name's extension counts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int IconIndex(string file, bool forceLoadFromDisk)
        {
            IconHelper.SHFILEINFO shfi = new IconHelper.SHFILEINFO();
            uint flags = IconHelper.SHGFI_SYSICONINDEX;
            if (!forceLoadFromDisk)
                flags |= IconHelper.SHGFI_USEFILEATTRIBUTES;
            IconHelper.SHGetFileInfo(file, IconHelper.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
            // iIcon is a native int; SHFILEINFO declares it IntPtr, so only the low half counts.
            return unchecked((int)shfi.iIcon.ToInt64());
        }

        /// <summary>
        /// A copy of the list's icon at index, owning its own handle.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Icon Icon(int index)
        {
            IntPtr hIcon;
            Marshal.ThrowExceptionForHR(imageList.GetIcon(index, ILD_TRANSPARENT, out hIcon));
            try
            {
                return (Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
            }
            finally
            {
                DestroyIcon(hIcon);
            }
        }
    }
}
