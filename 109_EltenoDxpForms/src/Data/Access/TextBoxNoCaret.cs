using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// A text box that shows its text without a blinking caret; used read-only for values the
    /// user can select and copy but not edit.
    /// </summary>
    internal sealed class TextBoxNoCaret : TextBox
    {
        /// <summary>
        /// Hides the caret whenever the box takes the focus.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            HideCaretOnWindows();
        }

        /// <summary>
        /// Hides the caret again after a click, which shows it on Windows.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            HideCaretOnWindows();
        }

        private void HideCaretOnWindows()
        {
            // The caret belongs to the native Windows edit control; elsewhere there is none to hide.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && IsHandleCreated)
            {
                HideCaret(Handle);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool HideCaret(IntPtr hWnd);
    }
}
