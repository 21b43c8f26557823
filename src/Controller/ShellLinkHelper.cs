using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using VStart.Model;

namespace VStart.Controller
{
    /// <summary>
    /// Reads Windows shortcut (.lnk) files through the shell's ShellLink object.
    /// </summary>
    public static class ShellLinkHelper
    {
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        class ShellLink
        {
        }

        /// <summary>
        /// Only the methods up to GetIconLocation are used, but every slot before them must be
        /// declared in vtable order.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
        }

        const int MAX = 1024;
        const int STGM_READ = 0;

        /// <summary>
        /// Name is the file name without its extension. A .lnk file gives its target, arguments,
        /// start folder and icon; any other path is itself the target. IsFolder stays false,
        /// since that flag marks the program's own folders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Shortcut GetShellLinkInfo(string path)
        {
            Shortcut sc = new Shortcut(Path.GetFileNameWithoutExtension(path), path, path);
            if (Common.My.Eq(Path.GetExtension(path), ".lnk"))
                ReadLink(path, sc);
            return sc;
        }

        /// <summary>
        /// The link's target, or "" when the link cannot be read or has no file target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetShellLinkUrl(string lnk)
        {
            Shortcut sc = new Shortcut();
            ReadLink(lnk, sc);
            return sc.Url;
        }

        /// <summary>
        /// Fills Url, Parameter, Startup and Icon from the link. A link without a file target
        /// (a shell place, an installer entry) or one that cannot be read leaves them as they
        /// were. Icon holds a plain path (IconHelper tests it with File.Exists): the link's icon
        /// file when it names the first icon in it, the .lnk itself when it names another (the
        /// system image list then draws it), otherwise the target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ReadLink(string lnk, Shortcut sc)
        {
            IShellLinkW link = null;
            try
            {
                link = (IShellLinkW)new ShellLink();
                ((IPersistFile)link).Load(lnk, STGM_READ);

                StringBuilder sb = new StringBuilder(MAX);
                link.GetPath(sb, MAX, IntPtr.Zero, 0);
                if (sb.Length == 0)
                    return;
                sc.Url = sb.ToString();
                sc.Icon = sc.Url;

                sb = new StringBuilder(MAX);
                link.GetArguments(sb, MAX);
                sc.Parameter = sb.ToString();

                sb = new StringBuilder(MAX);
                link.GetWorkingDirectory(sb, MAX);
                sc.Startup = sb.ToString();

                sb = new StringBuilder(MAX);
                int index;
                link.GetIconLocation(sb, MAX, out index);
                if (sb.Length > 0)
                    sc.Icon = index == 0 ? Environment.ExpandEnvironmentVariables(sb.ToString()) : lnk;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                if (link != null)
                    Marshal.ReleaseComObject(link);
            }
        }
    }
}
