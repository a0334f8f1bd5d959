using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
    [DoNotUseOutsideAssembly]
    internal sealed class TransparentBrowser : Form
    {
        #region Static members

        /// <summary>
        /// This is the window only change behavior, since the window style is changed on the QT side for full screen state.
        /// </summary>
        public const string WindowTitle = "Transparent Browser";

        public static readonly Color TransparentColor;

        static TransparentBrowser()
        {
            // Pixels in this color are made see-through via TransparencyKey, letting the window
            // underneath show through.
            TransparentColor = ((ColorInfo)ColorInfo.TransparencyKey).ToColor();
        }
        #endregion

        #region Events

        public event EventHandler DocumentMouseDown;
        #endregion // End events

        #region Init

        private readonly IntPtr mainFormHandle;

        private IWebBrowser webBrowser;

        /// <summary>
        /// Creates a borderless, transparent browser window that covers the given parent form.
        /// </summary>
        public TransparentBrowser(Uri url, Form parentForm)
        {
            // Only the parent handle is kept; the parent form is looked up again from it in
            // OnActivated.
            mainFormHandle = parentForm.Handle;

            this.SynchronizeBoundsWith(parentForm);
            this.Text = WindowTitle;
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            // The white background is opaque; only TransparentColor pixels become transparent.
            this.BackColor = Color.White;
            this.TransparencyKey = TransparentColor;

            // The busy overlay stays until the first DocumentCompleted, then it is disposed and
            // the handler removes itself so later loads do not dispose it again.
            var loadIndicator = new GifBusyOverlay(this);

            webBrowser = WebBrowserFactory.CreateWithFallback(url);
            webBrowser.DocumentMouseDown += WebBrowserDocumentMouseDown;
            EventHandler documentCompletedHandler = null;
            documentCompletedHandler = delegate(object sender, EventArgs args)
            {
                loadIndicator.Dispose();
                webBrowser.DocumentCompleted -= documentCompletedHandler;
            };
            webBrowser.DocumentCompleted += documentCompletedHandler;
            this.Controls.Add(BrowserControl);
            loadIndicator.Show();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Cleans up handles so they can be garbage collected.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && webBrowser != null)
            {
                webBrowser.DocumentMouseDown -= WebBrowserDocumentMouseDown;
                ((IDisposable)webBrowser).Dispose();
                webBrowser = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Delegates

        private void WebBrowserDocumentMouseDown(object sender, EventArgs e)
        {
            DocumentMouseDown?.Invoke(sender, e);
        }
        #endregion // End Delegates

        public IWebBrowser GetBrowser()
        {
            return webBrowser;
        }

        /// <summary>
        /// Update the window order of this form and its owner.
        /// </summary>
        /// <returns> <see langword="true"/> if the window order was updated; <see langword="false"/> otherwise.</returns>
        public bool UpdateWindowOrder()
        {
            // Skipped when the feature is off, the window is already gone, or the page has not
            // finished loading.
            if (!FeatureToggles.EnableWindowShuffle || this.IsDead())
            {
                return false;
            }

            if (!IsDocumentCompleted)
            {
                return false;
            }

            var thisHandle = Handle;

            var mainFormTopPopupHandle = NativeMethods.GetWindow(mainFormHandle, NativeMethods.GetWindowCommand.GW_ENABLEDPOPUP);
            // Only popups that are tool strip drop-downs are brought forward, and only when focus
            // is inside this window.
            if (mainFormTopPopupHandle != IntPtr.Zero && Control.FromHandle(mainFormTopPopupHandle) is ToolStripDropDown)
            {
                // activate the top most popup window, if it is a tool strip drow down and if
                // the handle of this form is the root of the focused control.
                var focusedControlParentHandle = NativeMethods.GetAncestor(NativeMethods.GetFocus(), 2);
                if (thisHandle == focusedControlParentHandle)
                {
                    NativeMethods.SetForegroundWindow(mainFormTopPopupHandle);
                }
            }

            var mainFormHandlePrev = NativeMethods.GetWindow(mainFormHandle, NativeMethods.GetWindowCommand.GW_HWNDPREV);
            // Already directly above the main window in z-order; nothing to change.
            if (mainFormHandlePrev == thisHandle)
            {
                // The window is already right above the parent window in the taskbar.
                return false;
            }

            // Places this window right above the main window's predecessor without moving,
            // resizing or activating it, and leaves owner z-order alone.
            return NativeMethods.SetWindowPos(thisHandle, mainFormHandlePrev, 0, 0, 0, 0, NativeMethods.SetWindowPosFlags.NOSIZE | NativeMethods.SetWindowPosFlags.NOMOVE | NativeMethods.SetWindowPosFlags.NOACTIVATE | NativeMethods.SetWindowPosFlags.NOOWNERZORDER);
        }

        private Control BrowserControl => webBrowser.AsControl();

        public bool IsDocumentCompleted => webBrowser.IsDocumentCompleted;

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activating this overlay reports the main form as activated, so the window manager
            // keeps treating the main form as the active one.
            var parentFormToActivate = (MainForm) FromHandle(mainFormHandle);
            MainFormManager.Singleton.OnActivated(parentFormToActivate);
        }
    }
}
