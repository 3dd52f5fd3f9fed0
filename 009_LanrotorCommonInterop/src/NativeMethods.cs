/*
 * Declares P/Invoke bindings to user32.dll for moving the cursor, finding a child window by class
 * and title, and bringing a window to the top.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Lanrotor.Common.Interop
{
	internal static class NativeMethods
	{
		[DllImport("user32.dll")]
		[SuppressUnmanagedCodeSecurity]
		public static extern bool SetCursorPos(int x, int y);

		/// <summary>
		/// CharSet.Unicode binds the wide-character export, so the class and title strings are
		/// marshalled as UTF-16.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		public static extern bool BringWindowToTop(IntPtr hWnd);
	}
}
