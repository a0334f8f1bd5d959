using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The Windows Forms web browser as an <see cref="IWebBrowser"/>: the fallback where the
	/// Chromium browser cannot be started. It prints no PDF and has no developer tools.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class WinFormsWebBrowser : WebBrowser, IWebBrowser
	{
		private EventHandler documentCompleted;

		/// <summary>
		/// Creates the browser and starts loading <paramref name="url"/>.
		/// </summary>
		public WinFormsWebBrowser(Uri url)
		{
			ScriptErrorsSuppressed = true;
			base.DocumentCompleted += (sender, e) =>
			{
				if (Document != null)
				{
					Document.MouseDown += (s, args) => DocumentMouseDown?.Invoke(this, EventArgs.Empty);
				}
				documentCompleted?.Invoke(this, EventArgs.Empty);
			};
			if (url != null)
			{
				Navigate(url);
			}
		}

		event EventHandler IWebBrowser.DocumentCompleted
		{
			add { documentCompleted += value; }
			remove { documentCompleted -= value; }
		}

		/// <summary>
		/// Raised when the user presses a mouse button in the page.
		/// </summary>
		public event EventHandler DocumentMouseDown;

		public bool IsDocumentCompleted => ReadyState == WebBrowserReadyState.Complete;

		string IWebBrowser.Url => Url?.AbsoluteUri;

		public void Copy()
		{
			Document?.ExecCommand("Copy", false, null);
		}

		public bool PrintToPdf(string path)
		{
			return false;
		}

		public void Reload()
		{
			Refresh();
		}

		public void SetFocus()
		{
			Focus();
		}

		public void ShowDevTools()
		{
		}

		public bool TryEval(string scriptCode, out object result)
		{
			result = null;
			if (Document == null)
			{
				return false;
			}
			result = Document.InvokeScript("eval", new object[] { scriptCode });
			return true;
		}
	}
}
