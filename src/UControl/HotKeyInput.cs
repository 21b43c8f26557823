/*
 * A read-only text box that shows the key combination currently held down, such as
 * "Ctrl+Shift+F5", in the format that HotKey.Register parses. Each key press rebuilds the text
 * from live key states. _keyComplete tracks whether a non-modifier key was found, and the key-up
 * and lost-focus handlers clear the box when only modifiers were pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime;
using System.Windows;

using System.Windows.Threading;

namespace VStart.UControl
{
    /// <summary>
    /// 捕获键盘输入返回到TextBox上面
    /// </summary>
    public class HotKeyInput : TextBox
    {
        /// <summary>
        /// False from any key press until a non-modifier key is recognised; while false, releasing
        /// a key or leaving the box wipes the text.
        /// </summary>
        private bool _keyComplete = true;


        #region 构造
        public HotKeyInput()
        {
            _keyComplete = true;
            this.IsReadOnly = true;
            this.PreviewKeyDown += new KeyEventHandler(HotKeyInput_PreviewKeyDown);
            this.PreviewKeyUp += new KeyEventHandler(HotKeyInput_PreviewKeyUp);
            this.LostFocus += new RoutedEventHandler(HotKeyInput_Leave);
        }
        #endregion

        #region 事件
        /// <summary>
        /// 失去焦点时，如果没有按下完整的组合键，那么还原。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HotKeyInput_Leave(object sender, RoutedEventArgs e)
        {
            if (!_keyComplete)
            {
                this.Text = "";
            }
        }
        #endregion

        /// <summary>
        /// 属性
        /// </summary>
        public new string Text
        {
            get
            {
                string _str = base.Text;
                // A trailing "+" means only modifiers are present, so "Ctrl+Shift+" reads back as
                // an empty string even though base.Text still shows it.
                if (!string.IsNullOrEmpty(_str) && _str.Substring(_str.Length - 1, 1).Equals("+"))
                {
                    _str = string.Empty;
                }
                return _str;
            }
            set { base.Text = value; }
        }

        /// <summary>
        /// 键盘按键弹起事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void HotKeyInput_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!_keyComplete)
            {
                this.Text = "";
            }
        }

        /// <summary>
        /// 键盘按键按下事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void HotKeyInput_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            _keyComplete = false;

            string keys = "";

            // Only the left Win key is checked. When it is held, Ctrl, Shift and Alt are skipped,
            // so Win+Shift+A yields "Win+A".
            if (Controller.KeyHelper.KeyState((int)System.Windows.Forms.Keys.LWin))
            {
                keys = "Win+";
            }
            else
            {
                if (Controller.KeyHelper.KeyState((int)System.Windows.Forms.Keys.ControlKey))
                    keys += "Ctrl+";
                if (Controller.KeyHelper.KeyState((int)System.Windows.Forms.Keys.ShiftKey))
                    keys += "Shift+";
                if (Controller.KeyHelper.KeyState((int)System.Windows.Forms.Keys.Menu))
                    keys += "Alt+";
            }

            string keyName = "";

            // The key table is loaded on every key press before it is scanned; the first entry in
            // enumeration order whose key is down becomes the key name.
            Controller.KeyHelper.LoadVKey();
            foreach (KeyValuePair<int, string> k in Controller.KeyHelper.Keys)
            {
                if (Controller.KeyHelper.KeyState(k.Key))
                {
                    keyName = k.Value;
                    break;
                }
            }

            keys += keyName;
            // Esc and Enter clear the combination rather than being captured. keyName becomes
            // empty, so _keyComplete stays false and the key-up handler clears the box again.
            if (keyName.Equals("Esc"))
            {
                keyName = "";
                keys = "";
            }
            if (keyName.Equals("Enter"))
            {
                keyName = "";
                keys = "";
            }
            if (!string.IsNullOrEmpty(keyName))
            {
                _keyComplete = true;
            }

            // This goes through the new Text setter, so the raw string, including a trailing "+",
            // is stored in base.Text.
            this.Text = keys;
        }
    }
}
