using System;

using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Interop
{
	/// <summary>
	/// Represents a window or control present in the current system session.
	/// </summary>
	public struct Window
	{
		readonly IntPtr _handle;

		/// <summary>
		/// Creates a new instance of the <c>Window</c> structure.
		/// </summary>
		/// <param name="handle">An integer pointer referring to the window's memory address.</param>
		public Window(IntPtr handle)
		{
			// Zero is rejected because FindWindowEx treats a zero parent as the desktop, so a
			// wrapped zero handle would search top-level windows instead.
			Contract.Argument(handle != IntPtr.Zero, "handle", "handle must not be IntPtr.Zero.");

			_handle = handle;
		}

		/// <summary>
		/// Gets the window handle pointer.
		/// </summary>
		public IntPtr Handle
		{
			get { return _handle; }
		}

		/// <summary>
		/// Sets the cursor position for the desktop window.
		/// </summary>
		/// <param name="x">The new X coordinate.</param>
		/// <param name="y">The new Y coordinate.</param>
		public static void SetCursor(int x, int y)
		{
			// The return value is ignored, so a failed move goes unreported.
			NativeMethods.SetCursorPos(x, y);
		}

		/// <summary>
		/// Brings the current window to the front.
		/// </summary>
		public void BringToTop()
		{
			NativeMethods.BringWindowToTop(_handle);
		}

		/// <summary>
		/// Finds a child window within the current window.
		/// </summary>
		/// <param name="windowClass">A textual class identifier, e.g. Explorer_Server.</param>
		/// <param name="window">Optional: A textual description for restricting the search to a specific element within the window class.</param>
		/// <returns>If a match was found, a new <c>Window</c> object representing the child window; otherwise, null if no match was found.</returns>
		public Window? FindChild(string windowClass, string window = null)
		{
			Contract.ArgumentNotNull(windowClass, "windowClass");

			// A zero child-after handle starts the search at the first child; a null window name
			// matches any caption.
			var child = NativeMethods.FindWindowEx(_handle, IntPtr.Zero, windowClass, window);

			// FindWindowEx returns zero when nothing matches, so this null keeps the constructor's
			// non-zero check from throwing.
			if (child != IntPtr.Zero)
				return new Window(child);

			return null;
		}

		/// <summary>
		/// Finds a child window within the current window, after a specific first child window has been found.
		/// </summary>
		/// <param name="firstChild">A window representing the beginning of the window hierarchy to search within.</param>
		/// <param name="windowClass">A textual class identifier, e.g. Explorer_Server.</param>
		/// <param name="window">Optional: A textual description for restricting the search to a specific element within the window class.</param>
		/// <returns>If a match was found, a new <c>Window</c> object representing the child window; otherwise, null if no match was found.</returns>
		public Window? FindChild(Window firstChild, string windowClass, string window = null)
		{
			Contract.ArgumentNotNull(windowClass, "windowClass");

			// Child windows are searched in Z order after firstChild, so passing the previous
			// result enumerates successive matches. firstChild is not checked; a default Window
			// carries a zero handle, which restarts the search from the first child.
			var child = NativeMethods.FindWindowEx(_handle, firstChild._handle, windowClass, window);

			if (child != IntPtr.Zero)
				return new Window(child);

			return null;
		}
	}
}
