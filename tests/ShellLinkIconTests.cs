/*
 * Checks what ShellLinkHelper reads from a plain file, how IconExtractor splits a two-image icon
 * built byte by byte in the ICO format, and that the favicon download thread is a background
 * thread.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using VStart.Controller;
using VStart.Model;
using Xunit;

namespace VStart.Tests
{
    [Collection("My")]
    public class ShellLinkIconTests
    {
        [Fact]
        public void PlainFileGivesItsNameAndPath()
        {
            using (var dirs = new TestDirs())
            {
                string file = dirs.PathOf("notes.txt");
                File.WriteAllText(file, "x");

                // For a plain file, the name is the file name without its extension, and both the
                // target and the icon are the full path.
                Shortcut sc = ShellLinkHelper.GetShellLinkInfo(file);
                Assert.Equal("notes", sc.Name);
                Assert.Equal(file, sc.Url);
                Assert.Equal(file, sc.Icon);
                Assert.False(sc.IsFolder);
            }
        }

        [Fact]
        public void TwoImageIconSplitsIntoIconsOfTheirSizeAndDepth()
        {
            // Small is 40 + 1024 + 64 = 1128 bytes; large is 40 + 1024 + 1024 + 128 = 2216.
            byte[] small = Dib(16, 32), large = Dib(32, 8);
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // The ICONDIR header: reserved 0, type 1 for an icon, and 2 images.
            w.Write((short)0); w.Write((short)1); w.Write((short)2);
            // Image data starts after the 6-byte header and one 16-byte entry per image: 6 + 32 =
            // 38.
            int offset = 6 + 16 * 2;
            foreach (var (size, bits, dib) in new[] { (16, 32, small), (32, 8, large) })
            {
                // Width, height, colour count 0 and a reserved byte, then planes, bit count, byte
                // length and offset. The offset moves on by each image's length, so the large
                // image starts at 38 + 1128 = 1166.
                w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
                w.Write((short)1); w.Write((short)bits); w.Write(dib.Length); w.Write(offset);
                offset += dib.Length;
            }
            w.Write(small); w.Write(large);
            ms.Position = 0;

            // One icon comes back per image, in directory order, each keeping its own size and bit
            // depth.
            Icon[] icons = IconExtractor.SplitIcon(new Icon(ms));
            Assert.Equal(2, icons.Length);
            Assert.Equal(16, icons[0].Width);
            Assert.Equal(32, IconExtractor.GetIconBitDepth(icons[0]));
            Assert.Equal(32, icons[1].Width);
            Assert.Equal(8, IconExtractor.GetIconBitDepth(icons[1]));
        }

        [Fact]
        public void SiteIconWorkerEndsWithTheApplication()
        {
            using (var dirs = new TestDirs())
            {
                // A site icon not yet cached queues its download and starts the worker; nothing
                // listens on port 1, so the download fails at once.
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
                // DownloadFavicon is private, so it is called through reflection.
                typeof(IconHelper).GetMethod("DownloadFavicon", flags).Invoke(null, new object[] { "http://127.0.0.1:1/favicon.ico" });
                var worker = (Thread)typeof(IconHelper).GetField("dlThread", flags).GetValue(null);
                // A background thread does not keep the process alive once the application ends.
                Assert.True(worker.IsBackground);

                // The worker takes the URL within a second or so; wait for that, so it writes into
                // this test's folder only.
                for (int i = 0; i < 50 && !Directory.Exists(dirs.PathOf("FaviconCache")); i++)
                    Thread.Sleep(100);
            }
        }

        /// <summary>An icon image: BITMAPINFOHEADER (height doubled for the mask), palette, pixels, AND mask.</summary>
        static byte[] Dib(int size, int bits)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Header size 40, width, doubled height, 1 plane and the bit count fill 16 bytes; the
            // 24 zero bytes complete the 40-byte header.
            w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)bits);
            w.Write(new byte[24]);
            // A 256-entry palette for 8-bit images, then the pixel bytes, then the AND mask. At
            // one bit per pixel, padded to 4 bytes per row, the mask for 16 or 32 pixels is 4
            // bytes per row.
            w.Write(new byte[(bits == 8 ? 256 * 4 : 0) + size * size * bits / 8 + size * 4]);
            return ms.ToArray();
        }
    }
}
