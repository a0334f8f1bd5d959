using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// This class handles blocking of web control to web control deactivation. The existence of this class is just a work around for
	/// the fact that there is no way to tell if a control will receive focus or not when WM_ACTIVATE message is sent.
	/// This class shall be used in the public mehtod OnGotFocus() in the web control.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DeactivationBlocker : IDisposable
	{
		/// <summary>
		/// This is a work around for the fact that there is no control to control deactivation method.
		/// This class is used in the control's OnGotFocus() method.
		/// </summary>
		/// <param name="control"></param>
		public DeactivationBlocker(Control control) : this((IWin32Window)control.FindForm())
		{
		}

		/// <summary>
		/// Subclasses the form's window so that its messages pass through
		/// DeactivationBlockerWindow.WndProc until Dispose releases the handle.
		/// </summary>
		readonly NativeWindow subclassWindow = new DeactivationBlockerWindow();

        public DeactivationBlocker(IWin32Window win)
        {
            // If the control is not yet on a form, FindForm returns null and the constructor
            // throws.
            subclassWindow.AssignHandle(win.Handle);
        }


		/// <summary>
		/// Release window handle.
		/// </summary>
		public void Dispose()
		{
			if (subclassWindow.Handle != IntPtr.Zero)
			{
				subclassWindow.ReleaseHandle();
			}
		}

		class DeactivationBlockerWindow : NativeWindow
		{
			protected override void WndProc(ref Message m)
			{
				// The default handling runs first; if the title bar was just drawn as inactive
				// (WParam zero), it is immediately told to redraw as active.
				base.WndProc(ref m);
				if (m.Msg == NativeMethods.WM_NCACTIVATE)
				{
					if (m.WParam == IntPtr.Zero)
					{
						NativeMethods.SendMessage(this.Handle, NativeMethods.WM_NCACTIVATE, NativeMethods.TRUE, IntPtr.Zero);
					}
				}
			}

			static class NativeMethods
			{
				internal const int WM_NCACTIVATE = 0x0086;

				internal static readonly IntPtr TRUE = new IntPtr(1);

				[DllImport("user32", CharSet = CharSet.Auto)]
				internal extern static IntPtr SendMessage(IntPtr handle, int msg, IntPtr wParam, IntPtr lParam);
			}
		}
	}
}
