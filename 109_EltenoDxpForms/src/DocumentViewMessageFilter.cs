using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Message = System.Windows.Forms.Message;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// Filter message from the Windows UI and updates the ApplicationThread.DocumentViewOverride property accordingly.
	/// </summary>
	internal class DocumentViewMessageFilter : IMessageFilter, IDisposable
	{
		private const int WM_PAINT = 0x000F;
		private const uint WM_CREATE = 0x0001;

		private static readonly ILog Log = LogManager.GetLogger(typeof(DocumentViewMessageFilter));

		private readonly Dictionary<Control, AnalysisView> controlCollection;
		private readonly IntPtr rethook;
		private readonly WindowsHook.HookProc rethookProc;
		private readonly Dictionary<IntPtr, AnalysisView> windowHandleCollection;
		private IDisposable documentViewUseHandle;
		private static readonly bool RunningOnMono = Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// Constructor
		/// </summary>
		public DocumentViewMessageFilter()
		{
			controlCollection = new Dictionary<Control, AnalysisView>();
			windowHandleCollection = new Dictionary<IntPtr, AnalysisView>();

			documentViewUseHandle = null;

			rethookProc = WindowsCallWindowReturnHookCallBack;
			// The delegate field keeps the hook callback alive; the hook only sees messages on the
			// constructing thread.
			rethook = WindowsHook.NativeMethods.SetWindowsHookEx(WindowsHook.WH_CALLWNDPROCRET, rethookProc, 
				IntPtr.Zero, NativeMethods.GetCurrentThreadId());

			// The filter is added only after the dictionaries and the hook exist, since messages
			// may reach PreFilterMessage right away.
			System.Windows.Forms.Application.AddMessageFilter(this);

			System.Windows.Forms.Application.EnterThreadModal += OnEnterThreadModal;
			System.Windows.Forms.Application.LeaveThreadModal += OnLeaveThreadModal;
			System.Windows.Forms.Application.Idle += OnApplicationIdle;
		}

		/// <summary>
		/// Removes the message filter, the event handlers and the hook.
		/// </summary>
		public void Dispose()
		{
			System.Windows.Forms.Application.LeaveThreadModal -= OnLeaveThreadModal;
			System.Windows.Forms.Application.EnterThreadModal -= OnEnterThreadModal;

			System.Windows.Forms.Application.Idle -= OnApplicationIdle;

			// The filter and events are removed before the hook is released.
			System.Windows.Forms.Application.RemoveMessageFilter(this);

			uint ret = WindowsHook.NativeMethods.UnhookWindowsHookEx(rethook);
			if (ret == 0)
			{
				// Unable to unhook the windows
				Log.Error("Failed to unhook.");
			}
		}

		/// <summary>
		/// Filters messages.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			if (applicationThread == null)
			{
				return false;
			}

			// WM_PAINT always clears the override, so painting never runs under another window's
			// view. Mono raises no EnterThreadModal/LeaveThreadModal, so nothing would take that back
			// when a modal loop ends and the code after ShowDialog would run with no view: there
			// painting keeps the current view.
			if (m.Msg == WM_PAINT && !RunningOnMono)
			{
				// Clear any override while painting.
				applicationThread.AnalysisViewOverride = new AnalysisViewOverride((AnalysisView)null);
			}
			else
			{
				// Windows with no control are looked up by handle; others by control or an
				// ancestor.
				Control control = Control.FromHandle(m.HWnd);
				if (control == null)
				{
					applicationThread.AnalysisViewOverride = GetAnalysisViewOverrideForWindowHandle(m.HWnd);
				}
				else
				{
					applicationThread.AnalysisViewOverride = GetAnalysisViewOverrideForControl(control);
				}
			}
			// Returning false lets every message go on to its normal handling; this filter only
			// records state.
			return false;
		}

		private AnalysisViewOverride GetAnalysisViewOverrideForControl(Control control)
		{
			// Only top-level controls are stored, so a child finds its view through its parent
			// chain.
			if (controlCollection.TryGetValue(control, out AnalysisView view))
			{
				return new AnalysisViewOverride(view);
			}

			Control parent = control.Parent;
			if (parent != null)
			{
				return GetAnalysisViewOverrideForControl(parent);
			}

			// Drop-downs have no parent, so the view is found through the owning item's tool strip
			// or the context menu's source control. An item that has left its strip has no owner
			// (Mono still sends messages to the drop-down of such an item): no view is found.
			var toolStrip = control as ToolStripDropDown;
			if (toolStrip != null)
			{
				ToolStripItem ownerItem = toolStrip.OwnerItem;
				if (ownerItem != null)
				{
					ToolStrip parentToolStrip = ownerItem.Owner;
					return parentToolStrip == null ? null : GetAnalysisViewOverrideForControl(parentToolStrip);
				}

				var contextStrip = toolStrip as ContextMenuStrip;
				if (contextStrip != null)
				{
					Control source = contextStrip.SourceControl;
					if (source != null)
					{
						return GetAnalysisViewOverrideForControl(source);
					}
				}
				
			}

			// Null means no view was found, so the thread runs with no override.
			return null;
		}

		private AnalysisViewOverride GetAnalysisViewOverrideForWindowHandle(IntPtr windowHandle)
		{
			if (windowHandleCollection.TryGetValue(windowHandle, out AnalysisView view))
			{
				return new AnalysisViewOverride(view);
			}

			return null;
		}

		private void OnApplicationIdle(object sender, EventArgs e)
		{
			ApplicationThread thread = ApplicationThread.ApplicationThreadOfCurrentThread;
			if (thread != null)
			{
				// Idle resets the override so one that was set while handling input does not last
				// past the message loop's work.
				thread.AnalysisViewOverride = null;
			}
		}

		private void OnControlDisposed(object sender, EventArgs e)
		{
			var control = (Control)sender;
			controlCollection.Remove(control);
		}

		private void OnEnterThreadModal(object sender, EventArgs e)
		{
			// Keeps the current document view in use for the whole modal loop; paired with the
			// dispose on leaving.
			documentViewUseHandle = DocumentView.BeginUse(DocumentView.Current);
		}

		private void OnLeaveThreadModal(object sender, EventArgs e)
		{
			// Assumes EnterThreadModal ran before; leaving without a matching enter would dispose
			// a null handle.
			documentViewUseHandle.Dispose();
			documentViewUseHandle = null;
		}

		/// <summary>
		/// To see complete list of messages. open windows.h and search for the _WIN32_WINNT macro:
		/// #define WM_APP                          0x8000
		/// #define WM_USER                         0x0400
		///
		/// #define WM_REFLECT_BASE (WM_USER + 0x1C00)
		/// #define WM_REFLECT      (WM_REFLECT_BASE + WM_NOTIFY)   // added?WM_NOTIFY always sent to parent in Win32
		/// </summary>
		private IntPtr WindowsCallWindowReturnHookCallBack(int nCode, IntPtr wParam, IntPtr lParam)
		{
			if (nCode < 0)
			{
				return WindowsHook.NativeMethods.CallNextHookEx(rethook, nCode, wParam, lParam);
			}

			// Cast the lParam pointer to a structure that defines the message.
			var m = (WindowsHook.CWPRETSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsHook.CWPRETSTRUCT));

			if (m.message == WindowsHook.WM_DESTROY)
			{
				// Remove deleted handles
				windowHandleCollection.Remove(m.hwnd);
			}

			if (m.message == WM_CREATE)
			{
				Control control = Control.FromHandle(m.hwnd);
				if (control == null)
				{
					// For example menus owned by comboboxes are windows, not controls
					windowHandleCollection.Add(m.hwnd, AnalysisView.UnsafeCurrent);
					return WindowsHook.NativeMethods.CallNextHookEx(rethook, nCode, wParam, lParam);
				}

				// A control already stored is skipped so the Disposed handler is attached only
				// once.
				if (controlCollection.ContainsKey(control))
				{
					// This EventHandler is register in many different places so we need to protect
					// against adding an EventHandler more than once
					return WindowsHook.NativeMethods.CallNextHookEx(rethook, nCode, wParam, lParam);
				}

				// Only top-level controls are recorded, with the view current at creation time.
				if (control.TopLevelControl == control)
				{
					// Only handle top level forms and controls
					controlCollection.Add(control, AnalysisView.UnsafeCurrent);
					control.Disposed += OnControlDisposed;
					return WindowsHook.NativeMethods.CallNextHookEx(rethook, nCode, wParam, lParam);
				}
			}

			return WindowsHook.NativeMethods.CallNextHookEx(rethook, nCode, wParam, lParam);
		}
	}
}
