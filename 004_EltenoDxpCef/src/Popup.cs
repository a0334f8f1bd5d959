using System;
using System.Drawing;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef;

/// <summary>
/// Content of a native popup window.
/// </summary>
internal class Popup : Form
{
    private readonly Control contentControl;

    /// <summary>
    /// Creates a new instance of the <see cref="Popup"/> class.
    /// </summary>
    /// <param name="owner">Form that owns this popup.</param>
    /// <param name="browserControl">Browser control that this popup belongs to.</param>
    /// <param name="browserHost">Browser host that created this popup.</param>
    public Popup(Form owner, Control browserControl, CefBrowserHost browserHost)
    {
        Owner = owner;

        ResizeRedraw = true;
        ShowInTaskbar = false;
        FormBorderStyle = FormBorderStyle.None;

        contentControl = new BrowserPopupControl(browserControl, browserHost);
        contentControl.Dock = DockStyle.Fill;
        Controls.Add(contentControl);
    }

    /// <summary>
    /// Shows or hides the popup.
    /// </summary>
    /// <param name="show">If true, popup is shown, otherwise, popup is hidden and invalidated.</param>
    public void Show(bool show)
    {
        if (show)
        {
            // The blocker wraps only the show step so that making the popup visible does not leave
            // the owner form looking deactivated.
            using var _ = new DeactivationBlocker((Control)Owner);

            Visible = true;
        }
        else if (IsHandleCreated)
        {
            Close();
        }
    }

    /// <summary>
    /// Updates popup image.
    /// </summary>
    /// <param name="bitmap">An image to update. May be null.</param>
    public void UpdateImage(Bitmap bitmap)
    {
        // The old image is read before the new one is assigned and disposed only after, so the
        // control never paints a disposed bitmap.
        var oldBitmap = contentControl.BackgroundImage;

        contentControl.BackgroundImage = bitmap;

        oldBitmap?.Dispose();
    }

    /// <summary>
    /// Clicking anywhere outside the popup closes it, matching how native dropdowns behave.
    /// </summary>
    protected override void OnDeactivate(EventArgs e)
    {
        Close();
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        // Hiding drops and disposes the last image, so a popup that is shown again does not flash
        // stale content.
        if (!Visible)
        {
            UpdateImage(null);
        }
    }

    private class BrowserPopupControl : CefForwardingControl
    {
        private readonly Control browserControl;
        private readonly CefBrowserHost browserHost;

        public BrowserPopupControl(Control browserControl, CefBrowserHost browserHost)
        {
            this.browserControl = browserControl;
            this.browserHost = browserHost;

            ResizeRedraw = true;
            DoubleBuffered = true;
        }

        protected override CefBrowserHost BrowserHost => browserHost;

        protected override Point PointToBrowser(Point point)
        {
            // Popup-local coordinates go through screen space to land in the browser control's
            // client space, which is what the browser host expects.
            return browserControl.PointToClient(PointToScreen(point));
        }
    }
}
