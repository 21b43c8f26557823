/*
 * Declares a public Shell class whose only member is an empty public parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using File = System.IO.File;
using Point = System.Drawing.Point;
using System.Windows.Shell;

namespace System.Windows.Shell {
    public class Shell
    {
        /// <summary>
        /// NoInlining stops the JIT from folding calls to this empty constructor into their
        /// callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Shell(){
}
	}
}
