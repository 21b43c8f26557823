/*
 * Starts a uniquely named copy of sleep and checks that SystemHelper lists it and kills it by its
 * name with ".exe" added. It also checks that ClearFolder removes every file and subfolder but
 * keeps the folder itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using VStart.Controller;
using Xunit;

namespace VStart.Tests
{
    [Collection("My")]
    public class SystemHelperTests
    {
        [Fact]
        public void KillProcessesEndsTheProcessNamedWithExe()
        {
            using (var dirs = new TestDirs())
            {
                // A copy of sleep under a name of its own, so no other process shares it.
                string name = "vs" + Guid.NewGuid().ToString("N").Substring(0, 8);
                File.Copy("/bin/sleep", dirs.PathOf(name));
                // Makes the copy executable before it is started.
                Process.Start("chmod", "+x " + dirs.PathOf(name)).WaitForExit();
                Process p = Process.Start(dirs.PathOf(name), "60");
                try
                {
                    // Process names are listed with ".exe" appended.
                    Assert.Contains(name + ".exe", SystemHelper.GetProcesses());

                    SystemHelper.KillProcesses(name + ".exe");
                    Assert.True(p.WaitForExit(5000));
                }
                finally
                {
                    // If the kill failed, the sleeper is ended here so it does not run on for 60
                    // s.
                    if (!p.HasExited) p.Kill();
                }
            }
        }

        [Fact]
        public void ClearFolderEmptiesTheFolderButKeepsIt()
        {
            using (var dirs = new TestDirs())
            {
                string folder = dirs.PathOf("junk");
                Directory.CreateDirectory(Path.Combine(folder, "sub", "deeper"));
                File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
                File.WriteAllText(Path.Combine(folder, "sub", "deeper", "b.txt"), "b");

                SystemHelper.ClearFolder(folder);

                Assert.True(Directory.Exists(folder));
                Assert.Empty(Directory.GetFileSystemEntries(folder));
            }
        }
    }
}
