/*
 * Holds the Win32 constants, callback delegate, result struct and user32 and kernel32 imports
 * needed to install a thread hook that sees messages after a window procedure returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Forms
{
	internal static class WindowsHook
	{
		public const int WH_CALLWNDPROCRET = 12;

		/// <summary>
		/// Win32 message sent to a window that is being destroyed.
		/// </summary>
		public const uint WM_DESTROY = 0x0002;

		/// <summary>
		/// A delegate passed to SetWindowsHookEx must stay referenced for as long as the hook is
		/// installed, or the garbage collector may free it.
		/// </summary>
		public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Sequential layout mirrors the native struct, so the field order must not change.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CWPRETSTRUCT
		{
			public IntPtr lResult;
			public IntPtr lParam;
			public IntPtr wParam;
			public uint message;
			public IntPtr hwnd;

			public CWPRETSTRUCT(IntPtr lResult, IntPtr lParam, IntPtr wParam, uint message, IntPtr hwnd)
			{
				this.lResult = lResult;
				this.lParam = lParam;
				this.wParam = wParam;
				this.message = message;
				this.hwnd = hwnd;
			}
		}

		public static class NativeMethods
		{
			[DllImport("user32.dll")]
			public static extern uint UnhookWindowsHookEx(IntPtr hook);

			[DllImport("user32.dll")]
			public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, UInt32 dwThreadId);

			[DllImport("user32.dll")]
			public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

			[DllImport("kernel32.dll")]
			public static extern UInt32 GetCurrentThreadId();
		}
	}
}
