using System.Runtime.CompilerServices;
using System.Text;

namespace VStart.Common
{
    /// <summary>
    /// Pinyin initials, for searching Chinese names by their first letters.
    /// </summary>
    public static class GetPY
    {
        /// <summary>
        /// The GB2312 code where each initial starts. The first-level characters
        /// (0xB0A1-0xD7F9) are ordered by pinyin, so a code's initial is the last start not above it.
        /// </summary>
        private static readonly int[] starts = {
            0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8,
            0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1
        };

        private const string initials = "abcdefghjklmnopqrstwxyz";

        private const int last = 0xD7F9;

        /// <summary>
        /// Each Chinese character of the first GB2312 level becomes its pinyin initial; every
        /// other character is kept. The result is lower case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetPYString(string text)
        {
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                byte[] bytes = gb2312.GetBytes(c.ToString());
                int code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                char py = c;
                for (int i = starts.Length - 1; i >= 0 && code <= last; i--)
                {
                    if (code >= starts[i])
                    {
                        py = initials[i];
                        break;
                    }
                }
                sb.Append(py);
            }
            return sb.ToString().ToLower();
        }
    }
}
