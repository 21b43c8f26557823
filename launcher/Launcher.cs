using System.Diagnostics;
using System.IO;
using System.Linq;

namespace VStart.Launcher
{
    /// <summary>
    /// Starts VStart6\VStart6.exe beside this launcher with the same arguments (autorun, restart,
    /// relaunch after an update).
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Process.Start(Path.Combine(dir, "VStart6", "VStart6.exe"), string.Join(" ", args.Select(a => "\"" + a + "\"")));
        }
    }
}
