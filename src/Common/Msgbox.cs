/*
 * Shows the application's own Message dialog as a modal box of one of four kinds, titled with a
 * localized string that My.Res looks up under a Main.All key for that kind. Every method builds a
 * fresh dialog and blocks until it closes; Show is an alias for Info, and only Confirm reports
 * what the user chose.
 */
using System;
using System.Windows;
using VStart.View;

namespace VStart.Common
{
    public class Msgbox
    {
        /// <summary>
        /// The kind handed to the Message dialog; Confirm is the only kind whose dialog result is
        /// read here.
        /// </summary>
        public enum MsgboxType
        {
            Info,
            Warning,
            Error,
            Confirm,
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Show(String msg)
        {
            Info(msg);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Info(String msg)
        {
            Message msgbox = new Message(MsgboxType.Info, My.Res("Main.All.Info"), msg);
            msgbox.ShowDialog();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Warning(String msg)
        {
            Message msgbox = new Message(MsgboxType.Warning, My.Res("Main.All.Warning"), msg);
            msgbox.ShowDialog();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Error(String msg)
        {
            Message msgbox = new Message(MsgboxType.Error, My.Res("Main.All.Error"), msg);
            msgbox.ShowDialog();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Boolean Confirm(String msg)
        {
            Message msgbox = new Message(MsgboxType.Confirm, My.Res("Main.All.Confirm"), msg);
            // ShowDialog returns a nullable bool, so comparing with true maps both false and null
            // (closed without a choice) to false.
            Nullable<bool> ret = msgbox.ShowDialog();
            return ret == true;
        }
    }
}
