/*
 * Appends timestamped entries to text files in a Log folder under My.DocDir. Error always writes,
 * creating the file as needed, while Debug writes only when Debug.txt already exists, so debug
 * logging is switched on by creating that file. Every I/O failure is swallowed.
 */
using System;
using System.IO;
using VStart.Common;

namespace VStart
{
    public static class Log
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Error(String log)
        {
            Save("Error", log, true);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Debug(String log)
        {
            Save("Debug", log, false);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Save(String fileName, String log, Boolean forceWrite)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(My.DocDir("Log"));
                FileInfo fi = My.DocFile("Log\\" + fileName + ".txt");
                // A forced write creates the file; an unforced one is dropped if the file is
                // absent.
                if (!fi.Exists && !forceWrite)
                    return;

                if (!di.Exists)
                    di.Create();

                StreamWriter sw = new StreamWriter(fi.FullName, true);
                // Each entry is the local time as yyyy-MM-dd HH:mm:ss, the text, then a blank
                // line.
                sw.Write(String.Format("{0}\n{1}\n\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), log));
                sw.Close();
            }
            catch { }
        }
    }
}
