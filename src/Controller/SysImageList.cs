using System;
using System.Drawing;

namespace VStart.Controller
{
    public enum SysImageListSize { largeIcons, smallIcons, extraLargeIcons }

    // Placeholder until issue 6 (shortcut files and icons) fills it.
    public class SysImageList
    {
        public SysImageList(SysImageListSize size) { throw new NotImplementedException(); }
        public int IconIndex(string file, bool forceLoadFromDisk) { throw new NotImplementedException(); }
        public Icon Icon(int index) { throw new NotImplementedException(); }
    }
}
