using System;

namespace VStart.Common
{
    // Placeholder until issue 4 (data store and search) fills it.
    public static class GetPY
    {
        public static string GetPYString(string text) { throw new NotImplementedException(); }
    }
}
