using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;

namespace VStart.ICSharpCode.SharpZipLib
{
    /// <summary>
    /// Unpacks the update archive with the framework's own zip classes, so the updater (a lone copy
    /// of the exe) needs no DLL beside it.
    /// </summary>
    public static class ZipClass
    {
        /// <summary>
        /// Unpacks every entry under toDir, keeping sub-folders and overwriting existing files.
        /// Errors are thrown to the caller. The framework reads no encrypted archives, so the
        /// password is not used; the only caller passes "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UnZip(string zipFile, string toDir, string password)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(toDir, entry.FullName);
                    // An entry with no name is a folder.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
