using System;

namespace VStart.Common
{
    // Placeholder until issue 4 (data store and search) fills it.
    public static class Encrypt
    {
        public static string EnCode(string text) { throw new NotImplementedException(); }
        public static string DeCode(string text) { throw new NotImplementedException(); }
        public static string EnCode2(string text) { throw new NotImplementedException(); }
        public static string DeCode2(string text) { throw new NotImplementedException(); }
    }
}
