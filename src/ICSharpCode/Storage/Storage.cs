using System;

namespace VStart.ICSharpCode.Storage
{
    // Placeholder until issue 7 (backup, restore and update unzip) fills it.
    public static class StorageFile
    {
        public static Storage CreateStorageFile(string file) { throw new NotImplementedException(); }
        public static Storage OpenStorageFile(string file) { throw new NotImplementedException(); }
    }

    // Placeholder until issue 7 (backup, restore and update unzip) fills it.
    public class Storage : IDisposable
    {
        public void CreateStreamFromFile(string path) { throw new NotImplementedException(); }
        public void CreateStorageFromDirectory(string dir, bool recursive) { throw new NotImplementedException(); }
        public void ReleaseToDirectory(string dir) { throw new NotImplementedException(); }
        public void Commit() { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
