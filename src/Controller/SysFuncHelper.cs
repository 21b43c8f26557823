using System;
using VStart.Model;

namespace VStart.Controller
{
    // Placeholder until issue 5 (Windows integration) fills it.
    public static class SysFuncHelper
    {
        public static SCData LoadSysFunc() { throw new NotImplementedException(); }
    }
}
