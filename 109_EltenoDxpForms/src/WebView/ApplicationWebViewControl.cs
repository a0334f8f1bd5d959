using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The control that shows the application web view in the main form: a browser that fills the
	/// control and loads the view's page from the web server.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ApplicationWebViewControl : Control
	{
		private IWebBrowser webBrowser;

		/// <summary>
		/// Creates the control; its browser loads the page of <paramref name="applicationWebView"/>.
		/// </summary>
		public ApplicationWebViewControl(ApplicationWebView applicationWebView)
		{
			var webServer = (WebServer)applicationWebView.GetService(typeof(WebServer));
			webBrowser = WebBrowserFactory.CreateWithFallback(webServer.GetUrl(applicationWebView));
			webBrowser.DocumentMouseDown += WebBrowserDocumentMouseDown;
			webBrowser.DocumentCompleted += WebBrowserDocumentCompleted;
			Control browserControl = webBrowser.AsControl();
			browserControl.Dock = DockStyle.Fill;
			Controls.Add(browserControl);
		}

		/// <summary>
		/// Raised when the user presses a mouse button in the page.
		/// </summary>
		public event EventHandler DocumentMouseDown;

		/// <summary>
		/// Raised when the page has finished loading.
		/// </summary>
		public event EventHandler DocumentCompleted;

		/// <summary>
		/// Gets the browser that shows the page, or null once the control is disposed.
		/// </summary>
		public IWebBrowser GetBrowser()
		{
			return webBrowser;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && webBrowser != null)
			{
				webBrowser.DocumentMouseDown -= WebBrowserDocumentMouseDown;
				webBrowser.DocumentCompleted -= WebBrowserDocumentCompleted;
				webBrowser.Dispose();
				webBrowser = null;
			}
			base.Dispose(disposing);
		}

		private void WebBrowserDocumentMouseDown(object sender, EventArgs e)
		{
			DocumentMouseDown?.Invoke(this, e);
		}

		private void WebBrowserDocumentCompleted(object sender, EventArgs e)
		{
			DocumentCompleted?.Invoke(this, e);
		}
	}
}
