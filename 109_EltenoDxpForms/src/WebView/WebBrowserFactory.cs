using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// Creates the browsers the web views are shown in.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class WebBrowserFactory
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(WebBrowserFactory));

		/// <summary>
		/// A Chromium browser that loads <paramref name="url"/>.
		/// </summary>
		public static IWebBrowser Create(Uri url)
		{
			return new CefWebBrowser(url);
		}

		/// <summary>
		/// A Chromium browser that loads <paramref name="url"/>, or the Windows Forms browser when
		/// the Chromium one cannot be created.
		/// </summary>
		public static IWebBrowser CreateWithFallback(Uri url)
		{
			try
			{
				return Create(url);
			}
			catch (Exception e) when (e is DllNotFoundException || e is TypeInitializationException || e is BadImageFormatException || e is InvalidOperationException)
			{
				Logger.Warn("The Chromium browser could not be created; the Windows Forms browser is used instead.", e);
				return new WinFormsWebBrowser(url);
			}
		}

		/// <summary>
		/// The control that shows <paramref name="browser"/>.
		/// </summary>
		public static Control AsControl(this IWebBrowser browser)
		{
			Robustness.ValidateArgumentNotNull("browser", browser);
			return (Control)browser;
		}
	}
}
