/*
 * Handles CEF request callbacks for a browser control: navigation checks go to the owner,
 * render-process termination is logged, and HTTP or proxy authentication is answered through a
 * dialog on the control's UI thread. Authentication requests with the same host, port, realm,
 * scheme and proxy flag are merged, so one dialog answers all of them. The pending map, guarded by
 * a lock on itself, tracks which prompts are still open.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef;

/// <summary>
/// Allows handling requests sent to a browser.
/// </summary>
internal sealed class RequestHandler : CefRequestHandler
{
    private readonly ICefBrowserControl owner;
    /// <summary>
    /// Maps a prompt description to every callback waiting on it; an entry exists only while its
    /// dialog is queued or open.
    /// </summary>
    private readonly Dictionary<string, List<CefAuthCallback>> pending = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="RequestHandler"/> class.
    /// </summary>
    /// <param name="owner">Owner of the request handler.</param>
    public RequestHandler(ICefBrowserControl owner)
    {
        this.owner = owner;
    }

    /// <inheritdoc />
    protected override CefResourceRequestHandler GetResourceRequestHandler(CefBrowser? browser, CefFrame? frame, CefRequest? request, bool isNavigation, bool isDownload, string? requestInitiator, ref bool disableDefaultHandling)
    {
        // Not implemented.
        return null;
    }

    /// <inheritdoc />
    protected override bool GetAuthCredentials(CefBrowser? browser, string? originUrl, bool isProxy, string? host, int port, string? realm, string? scheme, CefAuthCallback? callback)
    {
        string description = string.Format(
            CultureInfo.InvariantCulture,
            "host: {0}:{1}\r\nrealm: {2}\r\nscheme: {3}\r\nisProxy: {4}",
            host,
            port,
            realm,
            scheme,
            isProxy);

        // The lock spans both lookup and insert, so two CEF threads asking for the same
        // credentials cannot both create an entry and open two dialogs.
        lock (this.pending)
        {
            // Example: a second request to the same host, port and realm arrives while the first
            // dialog is open; it is only appended here and later gets the same username and
            // password, or the same cancel.
            if (this.pending.TryGetValue(description, out var callbacks))
            {
                callbacks.Add(callback);
                return true;
            }

            callbacks = new List<CefAuthCallback>(1) { callback };
            this.pending.Add(description, callbacks);
            var control = (Control)owner;

            // The dialog runs later on the control's thread; returning true tells CEF the callback
            // will be answered asynchronously.
            control.SafeBeginInvoke(() =>
            {
                using AuthDialog dialog = new AuthDialog(description);

                bool success = dialog.ShowDialog(control) == DialogResult.OK;

                // Relocked because other threads may have appended callbacks while the dialog was
                // open; removing the entry afterwards lets a later request open a fresh dialog.
                lock (this.pending)
                {
                    foreach (var item in callbacks)
                    {
                        if (success)
                        {
                            item.Continue(dialog.Username, dialog.Password);
                        }
                        else
                        {
                            item.Cancel();
                        }
                    }

                    this.pending.Remove(description);
                }
            });
        }

        return true;
    }

    /// <inheritdoc />
    protected override void OnRenderProcessTerminated(CefBrowser? browser, CefTerminationStatus status)
    {
        // Passing a delegate lets DebugLog decide whether the message is built at all.
        RuntimeOptions.DebugLog(() => $"The render process terminated unexpectedly for #{browser.Identifier} status: {status}");
        base.OnRenderProcessTerminated(browser, status);
    }

    /// <inheritdoc />
    protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest? request, bool userGesture, bool isRedirect)
    {
        // The owner gets the URL, whether this is the main frame and whether it is a redirect; its
        // answer goes back to CEF, where true cancels the navigation.
        return owner.HandleRequestBeforeBrowse(request.Url, frame.IsMain == true, isRedirect);
    }
}
