using System;
using System.Drawing;

namespace VStart.Controller
{
    // Placeholder until issue 6 (shortcut files and icons) fills it.
    public class IconExtractor : IDisposable
    {
        public IconExtractor(string file) { throw new NotImplementedException(); }
        public Icon GetIcon(int index) { throw new NotImplementedException(); }
        public static Icon[] SplitIcon(Icon icon) { throw new NotImplementedException(); }
        public static int GetIconBitDepth(Icon icon) { throw new NotImplementedException(); }
        public void Dispose() { throw new NotImplementedException(); }
    }
}
