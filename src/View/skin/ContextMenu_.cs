using System;
using System.Windows;

namespace VStart.View.skin
{
    // Placeholder until issue 9 (controls) fills it.
    public static class ContextMenu_
    {
        public static void Load(Window window) { throw new NotImplementedException(); }
    }
}
