/*
 * Checks that the English and Chinese resource dictionaries hold the same keys, and that every
 * string literal passed to My.Res in the source exists in the English dictionary.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace VStart.Tests
{
    public class LanguageTests
    {
        /// <summary>
        /// CallerFilePath is filled in at compile time with this file's path, so src is found next
        /// to tests whatever the working directory is.
        /// </summary>
        static string Src([System.Runtime.CompilerServices.CallerFilePath] string self = "") =>
            Path.Combine(Path.GetDirectoryName(self), "..", "src");

        /// <summary>
        /// Reads the XAML x:Key of each top-level element; an element without one gives null.
        /// </summary>
        static string[] Keys(string lang) =>
            XDocument.Load(Path.Combine(Src(), "_Language", lang + ".xaml")).Root.Elements()
                .Select(e => (string)e.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml"))).ToArray();

        [Fact]
        public void BothLanguagesHoldTheSameKeysAndEveryKeyNamedInMyRes()
        {
            string[] english = Keys("en-us"), chinese = Keys("zh-cn");
            Assert.Equal(english.OrderBy(k => k), chinese.OrderBy(k => k));
            // Only calls written as My.Res("literal") are matched; a key passed in a variable is
            // not checked.
            var read = Directory.GetFiles(Src(), "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "My\\.Res\\(\\s*\"([^\"]+)\"\\s*\\)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct();
            Assert.Empty(read.Except(english));
        }
    }
}
