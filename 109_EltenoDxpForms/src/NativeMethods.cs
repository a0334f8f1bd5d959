using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// The Win32 calls shared by the forms, windows and browser overlays of this assembly.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// The relation asked of <see cref="GetWindow"/>.
		/// </summary>
		internal enum GetWindowCommand : uint
		{
			GW_HWNDFIRST = 0,
			GW_HWNDLAST = 1,
			GW_HWNDNEXT = 2,
			GW_HWNDPREV = 3,
			GW_OWNER = 4,
			GW_CHILD = 5,
			GW_ENABLEDPOPUP = 6
		}

		/// <summary>
		/// Flags of <see cref="SetWindowPos"/>.
		/// </summary>
		[Flags]
		internal enum SetWindowPosFlags : uint
		{
			NOSIZE = 0x0001,
			NOMOVE = 0x0002,
			NOZORDER = 0x0004,
			NOACTIVATE = 0x0010,
			NOOWNERZORDER = 0x0200
		}

		/// <summary>
		/// The native FLASHWINFO given to <see cref="FlashWindowEx"/>.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct FLASHWINFO
		{
			public uint cbSize;
			public IntPtr hwnd;
			public uint dwFlags;
			public uint uCount;
			public uint dwTimeout;
		}

		/// <summary>
		/// The native POINT, in screen coordinates.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct POINT
		{
			public int X;
			public int Y;

			public POINT(Point point)
			{
				X = point.X;
				Y = point.Y;
			}
		}

		/// <summary>
		/// The point packed into a message's LPARAM: the signed low word is x, the signed high
		/// word is y.
		/// </summary>
		internal static Point GetPoint(IntPtr lParam)
		{
			long value = lParam.ToInt64();
			return new Point((short)(value & 0xFFFF), (short)((value >> 16) & 0xFFFF));
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

		[DllImport("user32.dll")]
		internal static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		internal static extern IntPtr GetWindow(IntPtr hWnd, GetWindowCommand uCmd);

		[DllImport("user32.dll")]
		internal static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);

		[DllImport("user32.dll")]
		internal static extern IntPtr GetFocus();

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

		[DllImport("user32.dll")]
		internal static extern IntPtr WindowFromPoint(POINT point);

		[DllImport("user32.dll")]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		internal static extern uint GetCurrentThreadId();

		[DllImport("dwmapi.dll")]
		internal static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);

		[DllImport("dwmapi.dll")]
		internal static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);
	}
}
