using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Keeps a form's title bar drawn as active while a popup of its browser control takes the
    /// activation, until disposed.
    /// </summary>
    internal sealed class DeactivationBlocker : IDisposable
    {
        private readonly NativeWindow subclassWindow = new DeactivationBlockerWindow();

        public DeactivationBlocker(Control control)
        {
            // A control that is not on a form has no title bar to keep active.
            Form form = control?.FindForm();
            if (form != null && form.IsHandleCreated)
            {
                subclassWindow.AssignHandle(form.Handle);
            }
        }

        public void Dispose()
        {
            if (subclassWindow.Handle != IntPtr.Zero)
            {
                subclassWindow.ReleaseHandle();
            }
        }

        private sealed class DeactivationBlockerWindow : NativeWindow
        {
            private const int WM_NCACTIVATE = 0x0086;

            protected override void WndProc(ref Message m)
            {
                // After the default handling draws the title bar inactive (WParam zero), it is
                // told to draw it active again.
                base.WndProc(ref m);
                if (m.Msg == WM_NCACTIVATE && m.WParam == IntPtr.Zero)
                {
                    SendMessage(Handle, WM_NCACTIVATE, new IntPtr(1), IntPtr.Zero);
                }
            }

            [DllImport("user32", CharSet = CharSet.Auto)]
            private static extern IntPtr SendMessage(IntPtr handle, int msg, IntPtr wParam, IntPtr lParam);
        }
    }
}
