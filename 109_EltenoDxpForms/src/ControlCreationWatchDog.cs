using System;
using System.Runtime.InteropServices;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Control = System.Windows.Forms.Control;
using Environment = System.Environment;
using Message = System.Windows.Forms.Message;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// Use this class to be warned when a control on the wrong thread is created.
	/// This can happen and lead to deadlock if for example accessing OLE methods without Invoke.
	/// 
	/// Calling VisualStyleRenderer.GetTextExtent can trigger a dead lock condition, which then blocks other threads
	/// from calling Invoke (for example Application.Idle event or timers events).
	/// 
	/// If control create calls are detected:
	/// 1. Add another spy++ message breakpoint on WM_NOTIFYFORMAT on THAT control, 
	///    example: wParam: = [0x..] and message name = WM_NOTIFYFORMAT)
	/// 
	/// 2. Add a WINDOWPARENT or WINDOWTEXT breakpoint for the lParam window handle when WM_NOTIFYFORMAT is triggered.
	/// 
	/// 3. Step to the first setWindowParent when the break hits, step over (F10) until setWindowParent or setWindowText exits to find out parent control and who created it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class ControlCreationWatchDog : IDisposable
	{
		private const uint WM_CREATE = 0x0001;

		private readonly IntPtr rethook;
		private readonly WindowsHook.HookProc rethookProc;

		private static readonly ILog Log = LogManager.GetLogger(typeof(ControlCreationWatchDog));

		/// <summary>
		/// Constructor
		/// </summary>
		public ControlCreationWatchDog()
		{
			// The delegate is kept in a field so it stays alive as long as the native hook can
			// call it; a collected delegate would crash the callback.
			rethookProc = WindowsCallWindowReturnHookCallBack;
			// The hook is installed only for the thread that constructs this object, so only
			// window creation on that thread is observed.
			rethook = WindowsHook.NativeMethods.SetWindowsHookEx(WindowsHook.WH_CALLWNDPROCRET, rethookProc,
				IntPtr.Zero, WindowsHook.NativeMethods.GetCurrentThreadId());
		}

		/// <summary>
		/// Removes the hook.
		/// </summary>
		public void Dispose()
		{
			// A zero return means the unhook failed; the failure is logged and not thrown, so
			// Dispose never raises.
			uint ret = WindowsHook.NativeMethods.UnhookWindowsHookEx(rethook);
			if (ret == 0)
			{
				// Unable to unhook the windows
				Log.Error("Failed to unhook.");
			}
		}

		/// <summary>
		/// To see complete list of messages. open windows.h and search for the _WIN32_WINNT macro:
		/// #define WM_APP                          0x8000
		/// #define WM_USER                         0x0400
		///
		/// #define WM_REFLECT_BASE (WM_USER + 0x1C00)
		/// #define WM_REFLECT      (WM_REFLECT_BASE + WM_NOTIFY)   // added?WM_NOTIFY always sent to parent in Win32
		/// </summary>
		/// <param name="nCode"></param>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		/// <returns></returns>
		private IntPtr WindowsCallWindowReturnHookCallBack(int nCode, IntPtr wParam, IntPtr lParam)
		{
			// A negative code means the hook must pass the message on without processing it.
			if (nCode < 0)
			{
				return WindowsHook.NativeMethods.CallNextHookEx(rethook, nCode, wParam, lParam);
			}

			// Cast the lParam pointer to a structure that defines the message.
			var m = (WindowsHook.CWPRETSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsHook.CWPRETSTRUCT));

			// Only WM_CREATE for windows that belong to a Windows Forms control is reported; plain
			// native windows are ignored.
			if (m.message == WM_CREATE
				&& Control.FromHandle(m.hwnd) != null)
			{
				// Log callstack
				string calls = Environment.StackTrace;
				string mess = "A native window has been created for a Windows Forms control on the wrong thread." + Environment.NewLine +
					"This may cause the application to hang when a system event is raised." + Environment.NewLine +
					"Call stack: " + Environment.NewLine +
					calls;
				Log.Warn(mess);
			}
			// The next hook is always called so other hooks in the chain still see the message.
			return WindowsHook.NativeMethods.CallNextHookEx(rethook, nCode, wParam, lParam);
		}
	}
}
