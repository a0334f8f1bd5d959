using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The Chromium browser in a window of its own, as the <see cref="IWindowedWebBrowser"/> that
	/// web views shown outside the main form use. The window hosts a <see cref="CefWebBrowser"/>
	/// that fills it and does the browsing.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CefWindowWebBrowser : Form, IWindowedWebBrowser
	{
		private readonly CefWebBrowser browser;

		/// <summary>
		/// Creates the window; its browser loads <paramref name="url"/> once it exists.
		/// </summary>
		public CefWindowWebBrowser(Uri url)
		{
			browser = new CefWebBrowser(url) { Dock = DockStyle.Fill };
			Controls.Add(browser);
		}

		/// <summary>
		/// Raised when the page has finished loading.
		/// </summary>
		public event EventHandler DocumentCompleted
		{
			add { browser.DocumentCompleted += value; }
			remove { browser.DocumentCompleted -= value; }
		}

		/// <summary>
		/// Raised when the user presses a mouse button in the page.
		/// </summary>
		public event EventHandler DocumentMouseDown
		{
			add { browser.DocumentMouseDown += value; }
			remove { browser.DocumentMouseDown -= value; }
		}

		public bool IsDocumentCompleted => browser.IsDocumentCompleted;

		public string Url => ((IWebBrowser)browser).Url;

		public void Copy()
		{
			((IWebBrowser)browser).Copy();
		}

		public void Navigate(Uri url)
		{
			browser.Navigate(url);
		}

		public bool PrintToPdf(string path)
		{
			return browser.PrintToPdf(path);
		}

		public void Reload()
		{
			((IWebBrowser)browser).Reload();
		}

		public void SetFocus()
		{
			browser.SetFocus();
		}

		public void ShowDevTools()
		{
			((IWebBrowser)browser).ShowDevTools();
		}

		public void Stop()
		{
			((IWebBrowser)browser).Stop();
		}

		public bool TryEval(string scriptCode, out object result)
		{
			return browser.TryEval(scriptCode, out result);
		}
	}
}
