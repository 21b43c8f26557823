using System;

namespace VStart.ICSharpCode.SharpZipLib
{
    // Placeholder until issue 7 (backup, restore and update unzip) fills it.
    public static class ZipClass
    {
        public static void UnZip(string zipFile, string toDir, string password) { throw new NotImplementedException(); }
    }
}
