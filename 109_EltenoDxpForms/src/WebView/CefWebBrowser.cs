using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Cef;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// The Chromium browser control as the <see cref="IWebBrowser"/> the web views are shown in,
	/// and as the <see cref="IForwardingWebBrowser"/> whose page is handed on as a bitmap.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CefWebBrowser : CefBrowserControl, IWebBrowser, IForwardingWebBrowser
	{
		/// <summary>
		/// How long a script or a PDF print may take before it counts as failed.
		/// </summary>
		private const int TimeoutMs = 30000;

		private bool isDocumentCompleted;

		/// <summary>
		/// Creates the browser; it loads <paramref name="url"/> once its window exists.
		/// </summary>
		public CefWebBrowser(Uri url)
		{
			DocumentCompleted += delegate { isDocumentCompleted = true; };
			if (url != null)
			{
				Url = url.AbsoluteUri;
			}
		}

		/// <summary>
		/// Raised when the user presses a mouse button in the page.
		/// </summary>
		public event EventHandler DocumentMouseDown;

		/// <summary>
		/// True once the current page has finished loading.
		/// </summary>
		public bool IsDocumentCompleted => isDocumentCompleted;

		/// <summary>
		/// Loads <paramref name="url"/>; the page counts as loading until DocumentCompleted.
		/// </summary>
		public void Navigate(Uri url)
		{
			Robustness.ValidateArgumentNotNull("url", url);
			isDocumentCompleted = false;
			Url = url.AbsoluteUri;
		}

		public bool PrintToPdf(string path)
		{
			return PrintToPdf(path, TimeoutMs);
		}

		public void SetFocus()
		{
			Focus();
		}

		/// <summary>
		/// Runs <paramref name="scriptCode"/> in the page. False, with no result, when the script
		/// threw.
		/// </summary>
		public bool TryEval(string scriptCode, out object result)
		{
			EvalResult evalResult = Eval(scriptCode, TimeoutMs);
			if (evalResult == null || evalResult.Error != null)
			{
				result = null;
				return false;
			}
			result = evalResult.Result;
			return true;
		}

		/// <summary>
		/// The last frame the browser painted, or null before the first frame.
		/// </summary>
		SfBitmap IForwardingWebBrowser.GetBitmap()
		{
			Bitmap frame = GetBitmap();
			if (frame == null)
			{
				return null;
			}
			using (SfImage image = frame.ConvertToSfImage(true))
			{
				return new SfBitmap(image);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			DocumentMouseDown?.Invoke(this, EventArgs.Empty);
		}
	}
}
