/*
 * Registers system-wide hotkeys for the window that hosts this control and raises HotKeyPressed
 * with the shortcut list attached to whichever hotkey fired. A key string such as "Shift+Alt+A" is
 * parsed by HotKeyUtils into modifier flags plus a key code and passed to RegisterHotKey with an
 * id taken from a shared counter. Two dictionaries link the key string to its id and the id to its
 * shortcut list, and the two are always added to and removed from together. Control_Loaded must
 * run first to hook the window's message loop, because HotKeyHook is where WM_HOTKEY messages are
 * turned back into events.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using System.Windows.Threading;


namespace VStart.UControl
{
    /// <summary>
    /// 注册全局热键控件
    /// </summary>
    public partial class HotKey : UserControl
    {
        /// <summary>
        /// 快捷键处理工具类
        /// </summary>
        public class HotKeyUtils
        {
            /// <summary>
            /// Modifier key codes.
            /// </summary>
            [Flags]
            public enum HotKeyModifiers
            {
                /// <summary>
                /// Values are bit flags, so they combine with |: for example "shift+alt" gives 4 |
                /// 1 = 5, which is passed unchanged as the modifier argument of RegisterHotKey.
                /// </summary>
                None = 0,
                Alt = 1,
                Control = 2,
                Shift = 4,
                Windows = 8,
            }

            /// <summary>
            /// 方法用于注册热键
            /// </summary>
            /// <param name="hWnd"></param>
            /// <param name="id"></param>
            /// <param name="fsModifiers"></param>
            /// <param name="vk"></param>
            /// <returns>如果函数成功，返回值为非零。如果函数失败，返回值为零。要获取更多的错误信息，请调用 GetLastError。</returns>
            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool RegisterHotKey(IntPtr hWnd, int id, HotKeyModifiers fsModifiers, int vk);

            /// <summary>
            /// 方法用于释放热键
            /// </summary>
            /// <param name="hWnd"></param>
            /// <param name="id"></param>
            /// <returns></returns>
            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

            /// <summary>
            /// 注册快捷键
            /// </summary>
            /// <param name="hWnd"></param>
            /// <param name="hotKeyId"></param>
            /// <param name="strKey">例如 strKey = "shift+alt+1"</param>
            /// <returns></returns>
            public static bool RegisterKey(IntPtr hWnd, int hotKeyId, string strKey)
            {
                // A null or empty string fails at once, so Split is never called on null.
                if (string.IsNullOrEmpty(strKey))
                {
                    return false;
                }

                HotKeyModifiers modifiers = HotKeyModifiers.None;
                int vk = 0;

                try
                {
                    // Each part is either a modifier, which is ORed in, or the key itself; if
                    // several non-modifier parts appear, the last one wins, so "shift+a+b"
                    // registers Shift+B.
                    string[] keys = strKey.Split('+');
                    foreach (string key in keys)
                    {
                        HotKeyModifiers m = GetModifier(key);

                        if (m != HotKeyModifiers.None)
                        {
                            modifiers = modifiers | m;
                        }
                        else
                        {
                            // Any exception thrown while the parts are parsed, including one from
                            // KeyCode, is caught below and turned into a false return.
                            vk = Controller.KeyHelper.KeyCode(key);
                        }
                    }
                }
                catch
                {
                    return false;
                }

                // A string made only of modifiers, such as "ctrl+alt", leaves vk at 0 and is
                // rejected without calling the OS.
                if (vk == 0)
                {
                    return false;
                }

                return RegisterHotKey(hWnd, hotKeyId, modifiers, vk);

            }

            public static HotKeyModifiers GetModifier(string key)
            {
                // Matching ignores case and surrounding spaces, so " Ctrl " matches but "control"
                // does not and is treated as an ordinary key name.
                switch (key.ToLower().Trim())
                {
                    case "ctrl":
                        return HotKeyModifiers.Control;

                    case "alt":
                        return HotKeyModifiers.Alt;

                    case "shift":
                        return HotKeyModifiers.Shift;

                    case "win":
                        return HotKeyModifiers.Windows;
                }

                return HotKeyModifiers.None;
            }
        }

        /// <summary>
        /// Message ID constants.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;// 这是热键在消息队列中的值

        #region 字段
        /// <summary>
        /// 快捷键自己维护的自动ID
        /// </summary>
        private static int startID = 1000;
        #endregion

        #region 事件
        /// <summary>
        /// 当热键被按下
        /// </summary>
        public event HotKeyEventHandler HotKeyPressed;
        #endregion

        #region 字段
        /// <summary>
        /// Maps each registered key string, as passed in, to its hotkey id; entries match only on
        /// the exact string, so "Ctrl+A" and "ctrl+a" are stored as separate keys.
        /// </summary>
        private Dictionary<string, int> HotkeyIDs;
        /// <summary>
        /// Maps each hotkey id to the shortcut list handed back in HotKeyEventArgs when that id
        /// fires.
        /// </summary>
        private Dictionary<int, List<Model.Shortcut>> HotkeyTags;
        #endregion

        #region 构造
        /// <summary> 
        /// 热键控件构造 
        /// </summary>
        public HotKey()
        {
            InitializeComponent();

            HotkeyIDs = new Dictionary<string, int>();
            HotkeyTags = new Dictionary<int, List<Model.Shortcut>>();
        }
        #endregion

        #region 事件
        /// <summary>
        /// 当页面加载时，添加消息钩子。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            // No handle exists until the control sits inside a window, so the hook is only
            // installed once the control has loaded.
            IntPtr HWND = GetWindow();
            if (HWND != IntPtr.Zero)
            {
                HwndSource src = HwndSource.FromHwnd(HWND);
                if (src != null)
                    src.AddHook(HotKeyHook);
            }
        }
        #endregion

        #region 自定义方法
        /// <summary>
        /// 注册一个热键，热键格式：Shift+Alt+A
        /// </summary>
        /// <param name="KeyString"></param>
        /// <param name="Tag">附件标记，热键被按下时要执行的快捷方式列表</param>
        /// <returns>返回是否注册成功</returns>
        public bool Register(string KeyString, List<Model.Shortcut> Tag)
        {
            // Removing any earlier registration of the same string first frees the OS hotkey and
            // keeps the Add calls below from throwing on a duplicate key.
            Unregister(KeyString);

            // startID is static, so ids are unique across all HotKey instances; the counter
            // advances even when registration fails.
            startID++;
            int id = startID;

            if (id != 0)
            {
                // GetWindow must return the hosting window here; the hook that raises
                // HotKeyPressed is attached only to that window.
                if (HotKeyUtils.RegisterKey(GetWindow(), id, KeyString))
                {
                    // Both maps are updated only after the OS accepts the hotkey, so a failed
                    // registration leaves no trace.
                    HotkeyIDs.Add(KeyString, id);
                    HotkeyTags.Add(id, Tag);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 注销所有热键
        /// </summary>
        public void Unregister()
        {
            foreach (KeyValuePair<string, int> k in HotkeyIDs)
            {
                // Return values are ignored; both maps are cleared afterwards whether or not each
                // OS call succeeded.
                HotKeyUtils.UnregisterHotKey(GetWindow(), k.Value);
            }
            HotkeyIDs.Clear();
            HotkeyTags.Clear();
        }
        /// <summary>
        /// 定向注销热键
        /// </summary>
        /// <param name="KeyString"></param>
        public void Unregister(string KeyString)
        {
            if (HotkeyIDs.ContainsKey(KeyString))
            {
                int ID = HotkeyIDs[KeyString];

                HotKeyUtils.UnregisterHotKey(GetWindow(), ID);

                // The id is read before either entry is removed, because the id is needed to find
                // the HotkeyTags entry.
                HotkeyTags.Remove(ID);
                HotkeyIDs.Remove(KeyString);
            }
        }

        /// <summary>
        /// 方法用于在定义了热键时接收相应的热键消息
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="msg"></param>
        /// <param name="wideParam"></param>
        /// <param name="longParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr HotKeyHook(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            if (msg == WM_HOTKEY)
            {
                if (HotKeyPressed != null)
                {
                    // For WM_HOTKEY, wParam holds the id given to RegisterHotKey, so it selects
                    // the shortcut list.
                    int value = wideParam.ToInt32();
                    // Ids that are not in this instance's map, including those owned by other
                    // HotKey controls on the same window, are ignored.
                    if (HotkeyTags.ContainsKey(value))
                    {
                        List<Model.Shortcut> t = HotkeyTags[value];
                        HotKeyEventArgs e = new HotKeyEventArgs() { ID = value, Tag = t };
                        HotKeyPressed(this, e);
                    }
                }
            }

            // handled is left false, so other hooks on the window still receive the message.
            return IntPtr.Zero;
        }

        #endregion

        /// <summary>
        /// 获取控件所在窗口的句柄
        /// </summary>
        private IntPtr GetWindow()
        {
            Window mainW = Window.GetWindow(this);
            if (mainW != null)
            {
                return new WindowInteropHelper(mainW).Handle;
            }
            return IntPtr.Zero;
        }

        #region 类
        public class HotKeyEventArgs : EventArgs
        {
            public int ID { get; set; }
            public List<Model.Shortcut> Tag { get; set; }

        }
        #endregion

        #region 事件
        /// <summary>
        /// 热键被按下时触发的相应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void HotKeyEventHandler(object sender, HotKeyEventArgs e);
        #endregion
    }
}
