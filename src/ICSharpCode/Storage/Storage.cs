using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace VStart.ICSharpCode.Storage
{
    /// <summary>
    /// Opens or creates a compound (structured storage) file, through OpenMcdf.
    /// </summary>
    public static class StorageFile
    {
        /// <summary>
        /// A new file, written in transacted mode: nothing reaches it until Commit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Storage CreateStorageFile(string file)
        {
            return new Storage(OpenMcdf.RootStorage.Create(file, OpenMcdf.Version.V3, OpenMcdf.StorageModeFlags.Transacted));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Storage OpenStorageFile(string file)
        {
            return new Storage(OpenMcdf.RootStorage.OpenRead(file));
        }
    }

    /// <summary>
    /// The root of a compound file: a file becomes a stream, a folder a storage, both named after
    /// the file or folder.
    /// </summary>
    public class Storage : IDisposable
    {
        private readonly OpenMcdf.RootStorage root;

        internal Storage(OpenMcdf.RootStorage root)
        {
            this.root = root;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateStreamFromFile(string path)
        {
            AddFile(root, path);
        }

        /// <summary>
        /// A missing folder is stored as an empty storage; sub-folders only when recursive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateStorageFromDirectory(string dir, bool recursive)
        {
            AddDirectory(root, dir, recursive);
        }

        /// <summary>
        /// Writes every stream and sub-storage under dir, overwriting files that exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseToDirectory(string dir)
        {
            Release(root, dir);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Commit()
        {
            root.Commit();
        }

        public void Dispose()
        {
            root.Dispose();
        }

        private static void AddFile(OpenMcdf.Storage storage, string path)
        {
            using (FileStream input = File.OpenRead(path))
            using (OpenMcdf.CfbStream output = storage.CreateStream(Path.GetFileName(path)))
            {
                input.CopyTo(output);
            }
        }

        private static void AddDirectory(OpenMcdf.Storage parent, string dir, bool recursive)
        {
            OpenMcdf.Storage storage = parent.CreateStorage(Path.GetFileName(dir));
            if (!Directory.Exists(dir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(dir))
            {
                AddFile(storage, file);
            }
            if (recursive)
            {
                foreach (string sub in Directory.GetDirectories(dir))
                {
                    AddDirectory(storage, sub, true);
                }
            }
        }

        private static void Release(OpenMcdf.Storage storage, string dir)
        {
            Directory.CreateDirectory(dir);
            foreach (OpenMcdf.EntryInfo entry in storage.EnumerateEntries())
            {
                string path = Path.Combine(dir, entry.Name);
                if (entry.Type == OpenMcdf.EntryType.Storage)
                {
                    Release(storage.OpenStorage(entry.Name), path);
                    continue;
                }
                using (OpenMcdf.CfbStream input = storage.OpenStream(entry.Name))
                using (FileStream output = File.Create(path))
                {
                    input.CopyTo(output);
                }
            }
        }
    }
}
