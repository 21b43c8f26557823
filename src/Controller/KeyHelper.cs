/*
 * Converts between virtual-key codes and display names, and reads current key states through
 * user32. The two comma-separated lists below are paired by position and built once into a
 * dictionary on first lookup. The reverse lookup scans that dictionary by name without regard to
 * case.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace VStart.Controller
{
    public static class KeyHelper
    {
        [DllImport("user32.dll")]
        private static extern int GetKeyState(int keycode);

        [DllImport("user32.dll")]
        public static extern int GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        public const int KEYEVENTF_KEYUP = 2;

        //字符表，所有可用的按键
        static string vKeyStr = "13,27,32,33,34,35,36,37,38,39,40,45,46,48,49,50,51,52,53,54,55,56,57,65,66,67,68,69,70,71,72,73,74,75,76,77,78,79,80,81,82,83,84,85,86,87,88,89,90,96,97,98,99,100,101,102,103,104,105,106,107,108,109,110,111,112,113,114,115,116,117,118,119,120,121,122,123,192";
        /// <summary>
        /// Paired with vKeyStr by index, e.g. the first code, 13, pairs with "Enter". Any entry
        /// added to one list must go into the other at the same position.
        /// </summary>
        static string vKeyValueStr = "Enter,Esc,Space,PageUp,PageDown,End,Home,Left,Up,Right,Down,Ins,Del,0,1,2,3,4,5,6,7,8,9,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z,(数)0,(数)1,(数)2,(数)3,(数)4,(数)5,(数)6,(数)7,(数)8,(数)9,*,+,|,-,.,/,F1,F2,F3,F4,F5,F6,F7,F8,F9,F10,F11,F12,~";

        /// <summary>
        /// Null until LoadVKey runs. Because the setter is public, an assigned dictionary replaces
        /// the built table, and LoadVKey then leaves it as it is.
        /// </summary>
        private static Dictionary<int, string> _keys;
        //键值表，所有可用的按键
        public static Dictionary<int, string> Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _keys; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _keys = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool KeyState(int KeyCode)
        {
            // The high bit 0x8000 is set while the key is down. GetKeyState reports the state as
            // seen through the calling thread's messages.
            if ((GetKeyState(KeyCode) & 0x8000) == 0x0)
                return false;
            return true;
        }

        public enum VirtualKeyStates : int
        {
            VK_LBUTTON = 0x01,
            VK_SHIFT = 0x10,
            VK_CONTROL = 0x11,
            VK_MENU = 0x12
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool KeyState(VirtualKeyStates Key)
        {
            // GetAsyncKeyState reads the key as it is now, so a loop on the UI thread sees it change.
            return (GetAsyncKeyState((int)Key) & 0x8000) != 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadVKey()
        {
            // Builds the table only once. Later calls do nothing while Keys is non-null.
            if (Keys == null)
            {
                Keys = new Dictionary<int, string>();
                var codes = vKeyStr.Split(',');
                var names = vKeyValueStr.Split(',');
                for (int i = 0; i < codes.Length; i++)
                    Keys.Add(int.Parse(codes[i]), names[i]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string KeyString(int Code)
        {
            LoadVKey();
            // For example, 65 is the 24th code and "A" the 24th name, so KeyString(65) returns
            // "A". Codes not in the list give an empty string.
            if (Keys.ContainsKey(Code))
                return Keys[Code];
            else
                return string.Empty;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int KeyCode(string Str)
        {
            LoadVKey();
            // Compares names in lower case, so "esc" returns 27. It returns 0 when no name
            // matches.
            foreach (KeyValuePair<int, string> key in Keys)
                if (key.Value.ToLower().Equals(Str.ToLower()))
                    return key.Key;
            return 0;
        }
    }
}
