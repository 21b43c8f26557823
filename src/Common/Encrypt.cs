using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace VStart.Common
{
    /// <summary>
    /// The text encoding of the program's own files: Base64 of the UTF-8 bytes. Its alphabet holds
    /// no XML markup, comma or line break, so encoded text fits in an XML attribute and in a
    /// comma-separated line.
    /// </summary>
    public static class Encrypt
    {
        /// <summary>
        /// Encodes Data.vs, the whole file and each Shortcut attribute. Null is taken as "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EnCode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>
        /// Inverse of EnCode; "" gives "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DeCode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        /// <summary>
        /// Encodes one field of a send-text target or of the 5.x files, where fields are split on
        /// ",": the encoded text holds no comma and no line break, the decoded text may.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EnCode2(string text)
        {
            return EnCode(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DeCode2(string text)
        {
            return DeCode(text);
        }
    }
}
