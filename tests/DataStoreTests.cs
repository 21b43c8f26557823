/*
 * Saves an SCData tree that uses every Shortcut field, reloads it from My.DataFile, and checks
 * that the file hides the names while the reloaded tree matches the original. The second test
 * checks how Search ranks its matches, how its limit cuts the list, and which items it never
 * returns: folders, and anything under a password.
 */
using System;
using System.IO;
using System.Linq;
using VStart.Common;
using VStart.Model;
using Xunit;

namespace VStart.Tests
{
    [Collection("My")]
    public class DataStoreTests
    {
        [Fact]
        public void SavedStoreLoadsBackWithEveryFieldAndHidesNames()
        {
            using (var dirs = new TestDirs())
            {
                // The text holds commas, braces and a CRLF, so its encoding must survive both the
                // field separators and line breaks.
                string sendText = "Hello, world,{ENTER}\r\nline 2";
                var data = new SCData();
                var work = new Shortcut("Work");
                work.Icon = "#Class\\1";
                data.Add(work);
                var secret = new Shortcut("Secret");
                secret.Password = "1a2b3c";
                data.Add(secret);
                // "&" and "<" test XML escaping. The Chinese name and quotes below test non-ASCII
                // text and attribute quoting.
                var tools = new Shortcut("Tools & <more>");
                tools.IsFolder = true;
                work.Add(tools);
                var inner = new Shortcut("记事本 \"inner\"");
                inner.IsFolder = true;
                inner.Password = "9f8e";
                tools.Add(inner);
                // NewGuid gives a random ID, and the ToString comparison below includes it, so the
                // ID must round-trip exactly.
                var note = new Shortcut(Guid.NewGuid(), "Notepad, plain", "C:\\Windows\\notepad.exe", "#System\\Notepad");
                note.Parameter = "/p a.txt";
                note.Startup = "C:\\Temp";
                note.Hotkey = "Ctrl+Alt+N";
                note.Tag = "tag 1";
                note.ForeColor = "#FF0000";
                note.Password = "77aa";
                note.Optional = true;
                inner.Add(note);
                var send = new Shortcut("Greeting");
                // A "+" followed by EnCode2 output marks a send-text target.
                send.Url = "+" + Encrypt.EnCode2(sendText);
                secret.Add(send);
                var hot = new Shortcut("Lock");
                hot.Url = "#Lock";
                hot.Hotkey = "Win+L";
                data.HotKeyList.Add(hot);
                data.Save(My.DataFile);

                string onDisk = File.ReadAllText(My.DataFile);
                // These are parts of the names, such as "Tools" and "inner", so even a name that
                // is only partly encoded would be caught.
                foreach (string name in new[] { "Work", "Secret", "Tools", "inner", "Notepad", "Greeting", "Lock" })
                    Assert.DoesNotContain(name, onDisk);

                var loaded = new SCData(My.DataFile);
                // The XML holds every field, IDs and nesting included; the names show it was decoded.
                Assert.Equal(data.ToString(), loaded.ToString());
                // The indexes walk Work, then Tools, then the inner folder, then Notepad.
                Assert.Equal("Notepad, plain", loaded[0][0][0][0].Name);
                Assert.Equal("记事本 \"inner\"", loaded[0][0][0].Name);
                Assert.Equal("Win+L", loaded.HotKeyList.Single().Hotkey);

                // A send-text target: the encoded part holds no comma or line break, the text does.
                string url = loaded[1][0].Url;
                Assert.DoesNotContain(",", url);
                Assert.DoesNotContain("\n", url);
                Assert.Equal(sendText, Encrypt.DeCode2(url.Substring(1)));
            }
        }

        [Fact]
        public void SearchRanksExactPrefixThenContainedAndSkipsFoldersAndLockedItems()
        {
            using (var dirs = new TestDirs())
            {
                var data = new SCData();
                var open = new Shortcut("Open");
                data.Add(open);
                open.Add(new Shortcut("My Notes"));
                open.Add(new Shortcut("NotePad"));
                open.Add(new Shortcut("note"));
                var folder = new Shortcut("note");
                folder.IsFolder = true;
                open.Add(folder);
                folder.Add(new Shortcut("记事本"));
                var locked = new Shortcut("Locked");
                locked.IsFolder = true;
                locked.Password = "aa";
                open.Add(locked);
                locked.Add(new Shortcut("notebook"));
                var secret = new Shortcut("Secret");
                secret.Password = "bb";
                data.Add(secret);
                secret.Add(new Shortcut("note"));
                data.Save(My.DataFile);
                var loaded = new SCData(My.DataFile);

                // Matching ignores case. The exact match "note" ranks first, the prefix match
                // "NotePad" second, and "My Notes", which only contains the query, last. The
                // folder named "note", "notebook" in the locked folder and "note" under Secret are
                // never returned.
                Assert.Equal(new[] { "note", "NotePad", "My Notes" }, loaded.Search("Note", 10).Select(s => s.Name));
                // The limit is applied after ranking, so only the top two remain.
                Assert.Equal(new[] { "note", "NotePad" }, loaded.Search("note", 2).Select(s => s.Name));
                // A Latin query finds the Chinese name inside the unlocked folder.
                Assert.Equal(new[] { "记事本" }, loaded.Search("JSB", 10).Select(s => s.Name));

                // Emptying a folder drops only its own items from the search.
                loaded[0].Single(s => s.IsFolder && s.Name == "note").Clear();
                Assert.Empty(loaded.Search("JSB", 10));
                Assert.Equal(new[] { "note", "NotePad", "My Notes" }, loaded.Search("Note", 10).Select(s => s.Name));
            }
        }
    }
}
