/*
 * Checks that Config falls back to defaults when there is no config file, writes the file only on
 * SaveConfig, and reads the saved values back. It also checks that RelativeHelper.RealPath swaps a
 * known prefix for its folder and leaves any other string alone.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VStart.Common;
using VStart.Controller;
using VStart.Model;
using Xunit;

namespace VStart.Tests
{
    [Collection("My")]
    public class ConfigTests
    {
        [Fact]
        public void SavedSettingsLoadBackFromConfigFile()
        {
            using (var dirs = new TestDirs())
            {
                // With no file on disk, loading keeps the defaults and creates nothing, as the
                // check for the file shows.
                Config.LoadConfig();
                Assert.Equal(1, Config.StartUp);
                Assert.Equal(1, Config.IconSize);
                Assert.Equal("Win+~", Config.SHHotKey);
                Assert.False(File.Exists(My.ConfigFile));

                Config.StartUp = 0;
                Config.IconSize = 2;
                Config.Language = 1;
                Config.SHHotKey = "Ctrl+Alt+Space";
                Config.SaveConfig();
                Assert.True(File.Exists(My.ConfigFile));

                // Clearing My's Settings and changing IconSize means the values asserted below
                // must come from what LoadConfig reads off disk.
                TestDirs.SetMy("Settings", null);
                Config.IconSize = 0;
                Config.LoadConfig();
                Assert.Equal(0, Config.StartUp);
                Assert.Equal(2, Config.IconSize);
                // Icon size setting 2 maps to 64 pixels.
                Assert.Equal(64, Config.GetIconSize());
                Assert.Equal(1, Config.Language);
                Assert.Equal("Ctrl+Alt+Space", Config.SHHotKey);
            }
        }

        [Fact]
        public void RealPathReplacesKnownPrefixes()
        {
            using (var dirs = new TestDirs())
            {
                // Mono has no system directory, so the table RealPath builds on its first call is
                // laid in first, with the values it takes on Windows.
                var table = new Dictionary<string, string>
                {
                    { "SS:\\", "C:\\" },
                    { "/APP/\\", My.AppDirPath },
                    { "VS:\\", My.AppDirPath.Substring(0, 3) },
                    { "VD\\", My.DocDir() },
                };
                // The private static field "dic" is replaced through reflection. It is reset to
                // null at the end, so later calls build their own table.
                FieldInfo dic = typeof(RelativeHelper).GetField("dic", BindingFlags.NonPublic | BindingFlags.Static);
                dic.SetValue(null, table);

                Assert.Equal(Path.Combine(My.AppDirPath, "tool.exe"), RelativeHelper.RealPath("/APP/\\tool.exe"));
                // A lower-case prefix followed by an extra backslash still gives the same path.
                Assert.Equal(Path.Combine(My.AppDirPath, "tool.exe"), RelativeHelper.RealPath("/app/\\\\tool.exe"));
                Assert.Equal(Path.Combine(dirs.Root, "notes.txt"), RelativeHelper.RealPath("VD\\notes.txt"));
                Assert.Equal(Path.Combine("C:\\", "Windows"), RelativeHelper.RealPath("ss:\\Windows"));
                // A drive path, a string shorter than any prefix, and a relative path all come
                // back unchanged.
                Assert.Equal("C:\\a.txt", RelativeHelper.RealPath("C:\\a.txt"));
                Assert.Equal("ab", RelativeHelper.RealPath("ab"));
                Assert.Equal("plain\\x", RelativeHelper.RealPath("plain\\x"));
                dic.SetValue(null, null);
            }
        }
    }
}
