using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Extension methods of Control for the browser callbacks, which arrive off the UI thread.
    /// </summary>
    internal static class ControlExtensions
    {
        /// <summary>
        /// Queues the action on the control's UI thread. Does nothing when the control is disposed
        /// or has no handle yet, since there is no thread to run it on.
        /// </summary>
        public static void SafeBeginInvoke(this Control control, Action action)
        {
            if (control == null || control.IsDisposed || !control.IsHandleCreated)
                return;

            try
            {
                control.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The handle was destroyed after the check above.
            }
        }
    }
}
