/*
 * Checks three round trips: backup and recovery of the data file, config and LnkCache tree; import
 * of 5.x data into the current store; and unpacking a zip over an existing folder. Each test runs
 * inside a TestDirs scope. PathOf gives paths under that scope, and My.DataFile and My.ConfigFile
 * are read and written alongside those paths. The assertions read the files back from disk, so
 * they test what was actually written, not what is held in memory.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using VStart.Common;
using VStart.Controller;
using VStart.ICSharpCode.SharpZipLib;
using VStart.Model;
using Xunit;

namespace VStart.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, which matters because
    /// they all go through the same static My paths.
    /// </summary>
    [Collection("My")]
    public class BackupImportTests
    {
        [Fact]
        public void RecoveryBringsBackWhatBackupSaved()
        {
            using (var dirs = new TestDirs())
            {
                string backup = dirs.PathOf("20240105.vbk6");
                File.WriteAllText(My.DataFile, "data");
                File.WriteAllText(My.ConfigFile, "config");
                Directory.CreateDirectory(dirs.PathOf("LnkCache/sub"));
                File.WriteAllText(dirs.PathOf("LnkCache/a.lnk"), "a");
                File.WriteAllText(dirs.PathOf("LnkCache/sub/b.lnk"), "b");
                // BackupVS6 reports success as true; the rest of the test depends on this archive.
                Assert.True(VStartHelper.BackupVS6(backup));

                File.Delete(My.DataFile);
                // The new content is longer than "config", so a restore that wrote over the file
                // without truncating it would leave a tail and fail the check on config below.
                File.WriteAllText(My.ConfigFile, "changed and longer");
                // The whole tree goes, so recovery must recreate the nested sub folder as well as
                // the files.
                Directory.Delete(dirs.PathOf("LnkCache"), true);
                Assert.True(VStartHelper.RecoveryVS6(backup));
                Assert.Equal("data", File.ReadAllText(My.DataFile));
                Assert.Equal("config", File.ReadAllText(My.ConfigFile));
                Assert.Equal("a", File.ReadAllText(dirs.PathOf("LnkCache/a.lnk")));
                Assert.Equal("b", File.ReadAllText(dirs.PathOf("LnkCache/sub/b.lnk")));

                // Nothing creates LnkCache, so a backup without it must work too.
                Directory.Delete(dirs.PathOf("LnkCache"), true);
                // The same path is reused, so this backup replaces the one that held LnkCache.
                Assert.True(VStartHelper.BackupVS6(backup));
                File.Delete(My.DataFile);
                Assert.True(VStartHelper.RecoveryVS6(backup));
                Assert.Equal("data", File.ReadAllText(My.DataFile));
            }
        }

        [Fact]
        public void ImportOf5XGivesClassesShortcutsAndHotkeys()
        {
            using (var dirs = new TestDirs())
            {
                string user = dirs.PathOf("VS5/User50");
                Directory.CreateDirectory(user);
                // All the 5.x files below are written in GB2312.
                Encoding gb = Encoding.GetEncoding("GB2312");
                // Each field is encoded on its own and the results are joined with plain commas,
                // so the commas stay readable as field separators on the line.
                string F(params string[] fields) => string.Join(",", fields.Select(Encrypt.EnCode2));
                // The index lists pages as name|number lines.
                File.WriteAllText(Path.Combine(user, "index.vsi"), "Page1|1\r\nPage2|2\r\n", gb);
                // The first line is an encoded header whose fifth field, PW1, becomes the page
                // password; lines starting with "+" are classes, and the lines after a class are
                // its shortcuts.
                File.WriteAllText(Path.Combine(user, "Page1.vst"), string.Join("\r\n",
                    Encrypt.EnCode2("a,b,c,d,PW1"),
                    "+" + F("Tools"),
                    F("Notepad", "C:\\notepad.exe", "#", "/a", "C:\\", "#FF0000", "", "tag"),
                    ">media",
                    "+" + F("Web", "PW2"),
                    F("Site", "http://a.b", "x", "", "", "", "", "")), gb);
                // This page has a plain, unencoded header and a class with no shortcuts; the
                // assertions below expect it to add no page to the result.
                File.WriteAllText(Path.Combine(user, "Page2.vst"), "a,b,c,d,e\r\n+" + F("Empty") + "\r\n", gb);
                // The header line is skipped. "2,65" is encoded as one field, so its comma
                // survives, and it comes back as the hotkey "2+" followed by KeyString(65).
                File.WriteAllText(Path.Combine(user, "HotKey.vsh"), "header\r\n" + F("2,65", "calc.exe", "-p", "C:\\") + "\r\n", gb);

                // The existing store holds one item whose icon must carry over to the first
                // imported page.
                var data = new SCData();
                var desk = new Shortcut("Desktop");
                desk.Icon = "#Class\\1";
                data.Add(desk);
                data.Save(My.DataFile);
                // An empty string means the import succeeded. The result is then reloaded from
                // disk, so the import must have saved the store itself.
                Assert.Equal("", VStartHelper.ImportDataOf5X(data, dirs.PathOf("VS5"), true, true));

                var loaded = new SCData(My.DataFile);
                Shortcut page = loaded.Single();
                Assert.Equal("Page1", page.Name);
                // The password comes back in lower case: "PW1" gives "pw1".
                Assert.Equal("pw1", page.Password);
                // Page1 takes over the icon of the Desktop item it replaced.
                Assert.Equal("#Class\\1", page.Icon);
                Assert.Equal(new[] { "Tools", "Web" }, page.Select(s => s.Name));
                Assert.True(page[0].IsFolder);
                Assert.Equal("pw2", page[1].Password);
                Shortcut note = page[0].Single();
                Assert.Equal("Notepad", note.Name);
                // With "#" in the icon field, the icon becomes the target path.
                Assert.Equal("C:\\notepad.exe", note.Icon);
                Assert.Equal("/a", note.Parameter);
                Assert.Equal("#FF0000", note.ForeColor);
                Assert.Equal("tag", note.Tag);
                Shortcut hot = loaded.HotKeyList.Single();
                Assert.Equal("2+" + KeyHelper.KeyString(65), hot.Hotkey);
                Assert.Equal("calc.exe", hot.Url);
                Assert.Equal("-p", hot.Parameter);
            }
        }

        [Fact]
        public void UnZipUnpacksNestedFoldersOverExistingFiles()
        {
            using (var dirs = new TestDirs())
            {
                string zip = dirs.PathOf("update.zip");
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    // A name ending in "/" is a directory entry; it must become an empty folder.
                    archive.CreateEntry("Icon/Class/");
                    using (var w = new StreamWriter(archive.CreateEntry("VStart6/VStart6.exe").Open()))
                        w.Write("new");
                }
                string to = dirs.PathOf("app");
                Directory.CreateDirectory(Path.Combine(to, "VStart6"));
                // The old file is longer than the new content, so a partial overwrite would leave
                // extra text behind.
                File.WriteAllText(Path.Combine(to, "VStart6/VStart6.exe"), "old and longer");

                ZipClass.UnZip(zip, to, "");
                Assert.Equal("new", File.ReadAllText(Path.Combine(to, "VStart6/VStart6.exe")));
                Assert.True(Directory.Exists(Path.Combine(to, "Icon/Class")));
                // ThrowsAny accepts subclasses, so a FileNotFoundException for the missing archive
                // passes.
                Assert.ThrowsAny<IOException>(() => ZipClass.UnZip(dirs.PathOf("none.zip"), to, ""));
            }
        }
    }
}
