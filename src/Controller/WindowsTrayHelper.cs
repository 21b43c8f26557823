/*
 * Moves top-level windows into the notification area, with one tray icon per window handle, and
 * brings them back. Add builds a TrayHelper for a handle, stores it in the shared dictionary and
 * only then hides the window. A left click on the icon or its Restore item calls RestoreWindow,
 * which shows the window, disposes the icon and drops the entry; Exit does the same cleanup after
 * closing the window. RestoreAll runs RestoreWindow for every handle still held.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace VStart.Controller
{
	public class WindowsTrayHelper
	{
		/// <summary>
		/// Holds one entry per handle from Add until restore or exit; removing the entry is what
		/// lets Add register that handle again.
		/// </summary>
		Dictionary<IntPtr, TrayHelper> dicTrayIcon = new Dictionary<IntPtr, TrayHelper>();

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void RestoreAll()
		{
			try
			{

				// Keys are copied first because RestoreWindow removes entries, and changing a
				// Dictionary while enumerating it throws.
				List<IntPtr> ListHwnd = new List<IntPtr>();
				foreach (KeyValuePair<IntPtr, TrayHelper> T in dicTrayIcon)
				{
					ListHwnd.Add(T.Key);
				}
				foreach (IntPtr hwnd in ListHwnd)
				{
					RestoreWindow(hwnd);
				}
			}
			catch (Exception ex)
			{
			}
		}


		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Add(IntPtr hwnd)
		{
			// A handle already in the tray is ignored, so a second Add neither duplicates the icon
			// nor hides the window again.
			if (dicTrayIcon.ContainsKey(hwnd))
				return;

			// Defaults kept if the lookups below fail: the start button icon and a localized
			// generic title.
			Icon icon = IconHelper.GetFileDrawIcon(VStart.Common.My.AppPath(@"StartButton\32\StartButtonExe.exe"));
			string strTitle = VStart.Common.My.Res("Main.All.Window");
			try
			{
				// The title is read first, so a failed process lookup below still keeps it.
				strTitle = SystemHelper.GetWindText(hwnd);
				int processId = 0;
				SystemHelper.GetWindowThreadProcessId(hwnd, out processId);
				// Only a positive process id is looked up; with 0 the default icon stays.
				if (processId > 0)
				{
					
					using System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(processId);
					if (process != null)
					{
						 icon = IconHelper.GetFileDrawIcon(process.MainModule.FileName);
					}
				}
			}
			catch (Exception ex)
			{
			}
			
			TrayHelper trayhelper = new TrayHelper(strTitle, icon);
			// The icon and both menu items carry the handle in Tag, so the shared handlers know
			// which window to act on.
			trayhelper.Notify.Tag = hwnd;
			trayhelper.Notify.MouseDown += new MouseEventHandler(Notify_MouseDown);

			MenuItem mRestore = new MenuItem(
				VStart.Common.My.Res("Main.All.Restore"));
			mRestore.Tag = hwnd;
			mRestore.Click += new EventHandler(m_Restore_OnClick);

			MenuItem mExit = new MenuItem(VStart.Common.My.Res("Main.All.Exit"));
			mExit.Tag = hwnd;
			mExit.Click += new EventHandler(m_Exit_OnClick);

			MenuItem[] children = new MenuItem[] { mRestore, mExit };

			trayhelper.Notify.ContextMenu = new ContextMenu(children);
		
			dicTrayIcon.Add(hwnd, trayhelper);

			SystemHelper.HideWindow(hwnd);
		}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void Notify_MouseDown(object sender, MouseEventArgs e)
		{
			// Only the left button restores; other buttons are left to the context menu.
			if (e.Button == MouseButtons.Left)
			{
				NotifyIcon notify = (NotifyIcon)sender;
				IntPtr hwnd = (IntPtr)notify.Tag;
				RestoreWindow(hwnd);
				return;

			}

		}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void m_Exit_OnClick(object sender, EventArgs e)
		{
			MenuItem menuitem = (MenuItem)sender;
			IntPtr hwnd = (IntPtr)menuitem.Tag;
			SystemHelper.ShowWindow(hwnd);
			SystemHelper.CloseWindow(hwnd);
			if (dicTrayIcon.ContainsKey(hwnd))
			{
				TrayHelper trayhelper = dicTrayIcon[hwnd];
				trayhelper.Notify.Dispose();
				dicTrayIcon.Remove(hwnd);
			}
		}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void m_Restore_OnClick(object sender, EventArgs e)
		{
			MenuItem menuitem = (MenuItem)sender;
			IntPtr hwnd = (IntPtr)menuitem.Tag;
			RestoreWindow(hwnd);
		}
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void RestoreWindow(IntPtr hwnd)
		{
			SystemHelper.ShowWindow(hwnd);
			// Disposing the NotifyIcon takes it out of the tray, and removing the entry lets the
			// handle be added again.
			if (dicTrayIcon.ContainsKey(hwnd))
			{
				TrayHelper trayhelper = dicTrayIcon[hwnd];
				trayhelper.Notify.Dispose();
				dicTrayIcon.Remove(hwnd);
			}
		}
	}
}
