using System;
using VStart.Model;

namespace VStart.Controller
{
    // Placeholder until issue 6 (shortcut files and icons) fills it.
    public static class ShellLinkHelper
    {
        public static Shortcut GetShellLinkInfo(string path) { throw new NotImplementedException(); }
        public static string GetShellLinkUrl(string lnk) { throw new NotImplementedException(); }
    }
}
