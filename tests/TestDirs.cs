using System;
using System.IO;
using System.Reflection;
using VStart.Common;

namespace VStart.Tests
{
    /// <summary>
    /// A temporary folder for each test, with the program's documents folder and settings cache
    /// pointed at it so no test touches the real documents folder.
    /// </summary>
    public sealed class TestDirs : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "vstart6-test-" + Guid.NewGuid().ToString("N"));

        public TestDirs()
        {
            Directory.CreateDirectory(Root);
            SetMy("_DocDirPath", Root);
            SetMy("Settings", null);
            My.ConfigFile = Path.Combine(Root, "Config.vs");
            My.DataFile = Path.Combine(Root, "Data.vs");
        }

        public string PathOf(string name) => Path.Combine(Root, name);

        public static void SetMy(string field, object value) =>
            typeof(My).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
