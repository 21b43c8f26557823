using System;
using System.Threading;

namespace VStart.Controller
{
    // Placeholder until issue 8 (usage statistics) fills it.
    public static class StatHelper
    {
        public static void SendInstall(string qid, string lang) { throw new NotImplementedException(); }
        public static void SendUnIntall() { throw new NotImplementedException(); }
        public static void SendActive(string name) { throw new NotImplementedException(); }
        public static void SendExperience(string key) { throw new NotImplementedException(); }
        public static Thread SendOnline() { throw new NotImplementedException(); }
    }
}
