using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VStart.Controller
{
    /// <summary>
    /// Reads the icon resources of an .exe or .dll, loaded as a data file so none of its code
    /// runs, and rebuilds each group icon as an .ico with every image in it.
    /// </summary>
    public class IconExtractor : IDisposable
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);
        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);
        delegate bool EnumResNameProc(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern bool EnumResourceNames(IntPtr hModule, IntPtr lpszType, EnumResNameProc lpEnumFunc, IntPtr lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindResource(IntPtr hModule, IntPtr lpName, IntPtr lpType);
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);
        [DllImport("kernel32.dll")]
        static extern IntPtr LockResource(IntPtr hResData);
        [DllImport("kernel32.dll")]
        static extern uint SizeofResource(IntPtr hModule, IntPtr hResInfo);

        const uint LOAD_LIBRARY_AS_DATAFILE = 0x2;
        static readonly IntPtr RT_ICON = (IntPtr)3;
        static readonly IntPtr RT_GROUP_ICON = (IntPtr)14;

        IntPtr hModule;
        /// <summary>
        /// Group icon names in the order Windows lists them, which is the order icon indexes
        /// count in. A named group's name is copied to unmanaged memory, freed in Dispose.
        /// </summary>
        List<IntPtr> groups = new List<IntPtr>();
        List<IntPtr> namesToFree = new List<IntPtr>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IconExtractor(string file)
        {
            hModule = LoadLibraryEx(file, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (hModule == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            EnumResourceNames(hModule, RT_GROUP_ICON, (h, type, name, param) =>
            {
                if (((long)name >> 16) == 0)
                    groups.Add(name);
                else
                {
                    IntPtr copy = Marshal.StringToHGlobalUni(Marshal.PtrToStringUni(name));
                    namesToFree.Add(copy);
                    groups.Add(copy);
                }
                return true;
            }, IntPtr.Zero);
        }

        /// <summary>
        /// The index-th group icon of the file with all its images. An index past the last
        /// icon throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Icon GetIcon(int index)
        {
            byte[] dir = ResourceBytes(groups[index], RT_GROUP_ICON);
            int count = BitConverter.ToUInt16(dir, 4);
            byte[][] images = new byte[count][];
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(dir, 0, 6);
            // A GRPICONDIRENTRY is 14 bytes and ends in the RT_ICON id where an ICONDIRENTRY
            // (16 bytes) ends in the size and file offset of the image.
            int offset = 6 + 16 * count;
            for (int i = 0; i < count; i++)
            {
                int e = 6 + 14 * i;
                images[i] = ResourceBytes((IntPtr)BitConverter.ToUInt16(dir, e + 12), RT_ICON);
                w.Write(dir, e, 8);
                w.Write(images[i].Length);
                w.Write(offset);
                offset += images[i].Length;
            }
            foreach (byte[] image in images)
                w.Write(image);
            ms.Position = 0;
            return new Icon(ms);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        byte[] ResourceBytes(IntPtr name, IntPtr type)
        {
            IntPtr res = FindResource(hModule, name, type);
            if (res == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            byte[] bytes = new byte[SizeofResource(hModule, res)];
            Marshal.Copy(LockResource(LoadResource(hModule, res)), bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// One Icon per image in the given icon, in the order of its directory. Works from the
        /// icon's saved .ico bytes, so the split does not depend on how the icon was loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Icon[] SplitIcon(Icon icon)
        {
            byte[] data = IcoBytes(icon);
            Icon[] icons = new Icon[BitConverter.ToUInt16(data, 4)];
            for (int i = 0; i < icons.Length; i++)
            {
                int e = 6 + 16 * i;
                int size = BitConverter.ToInt32(data, e + 8);
                MemoryStream ms = new MemoryStream();
                BinaryWriter w = new BinaryWriter(ms);
                w.Write((short)0);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(data, e, 8);
                w.Write(size);
                w.Write(6 + 16);
                w.Write(data, BitConverter.ToInt32(data, e + 12), size);
                ms.Position = 0;
                icons[i] = new Icon(ms);
            }
            return icons;
        }

        /// <summary>
        /// Bits per pixel of the icon's image of its own size (the first image if none has it),
        /// read from the image itself since the directory's bit count may be 0. A PNG image
        /// (the 256-pixel frames of newer icons) counts as 32.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetIconBitDepth(Icon icon)
        {
            byte[] data = IcoBytes(icon);
            int e = 6;
            for (int i = 0; i < BitConverter.ToUInt16(data, 4); i++)
            {
                if (data[6 + 16 * i] == (byte)icon.Width && data[7 + 16 * i] == (byte)icon.Height)
                {
                    e = 6 + 16 * i;
                    break;
                }
            }
            int offset = BitConverter.ToInt32(data, e + 12);
            if (data[offset] == 0x89)
                return 32;
            return BitConverter.ToUInt16(data, offset + 14);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static byte[] IcoBytes(Icon icon)
        {
            MemoryStream ms = new MemoryStream();
            icon.Save(ms);
            return ms.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            foreach (IntPtr p in namesToFree)
                Marshal.FreeHGlobal(p);
            namesToFree.Clear();
            if (hModule != IntPtr.Zero)
                FreeLibrary(hModule);
            hModule = IntPtr.Zero;
        }
    }
}
