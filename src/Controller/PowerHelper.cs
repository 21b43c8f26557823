using System;

namespace VStart.Controller
{
    // Placeholder until issue 5 (Windows integration) fills it.
    public static class PowerHelper
    {
        public enum RestartOptions { LogOff, PowerOff, Reboot, Suspend, Hibernate }

        public static void ExitWindows(RestartOptions how, bool force) { throw new NotImplementedException(); }
    }
}
