/*
 * Renders HTML in an off-screen CEF browser that is created on the first NavigateTo, once the size
 * is known, and reused afterwards by resizing it in place. Scripts run through TryEval, which
 * wraps them with Eval.GetEvalString and reads the "v" entry of the returned JSON; WaitForIdle
 * polls the page through TryEval. Output is a PNG screenshot or a PDF, and while no browser exists
 * the other operations do nothing or report failure.
 */
using System;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Cef;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Cef
{
	/// <summary>
	/// Dispose and Exit both release the browser, returning the renderer to its uninitialized
	/// state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CefHtmlRenderer : IHtmlRenderer
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(CefHtmlRenderer));

		private CefOffScreenBrowser browser;

		/// <summary>
		/// Random 32-digit hex id used only to tell renderer instances apart in log lines.
		/// </summary>
		private readonly string instanceId = Guid.NewGuid().ToString("N");

		public CefHtmlRenderer(Uri uri)
		{
			// We don't actually create the browser instance here, since we don't know the intended size of it yet.
			// Resizing an off-screen browser seems to create a lot of issues where it fails to render its content and needs to restart.
			if(Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "Created {0}", instanceId);
			}
		}

		public void Dispose()
		{
			if(browser != null)
			{
				if(Log.IsDebugEnabled)
				{
					Log.DebugFormat(CultureInfo.InvariantCulture, "Disposing {0}", instanceId);
				}
				browser.Dispose();
				// Clearing the field makes a repeated Dispose harmless, makes IsInitialized report
				// false, and lets a later NavigateTo build a fresh browser.
				browser = null;
			}
		}

		public void Exit()
		{
			if(Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "Exit {0}", instanceId);
			}
			Dispose();
		}

		public bool IsInitialized()
		{
			return browser != null;
		}

		public void NavigateTo(Uri uri, Size size, int devicePixelRatio)
		{
			if(Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "NavigateTo {0}. Uri: {1} Size: {2} devicePixelRatio: {3}", instanceId, uri, size, devicePixelRatio);
			}
			// The first navigation creates the browser at the requested size, but only while
			// CefRuntimeService's reference count is positive; after an InvalidOperationException
			// the field stays null, so the next NavigateTo tries again.
			if(browser == null)
			{
				try
				{
					if(!CefRuntimeService.ValidateRunning())
					{
						Log.Error("The CEF runtime has not been started");
						return;
					}
					// The callback lets the browser check the current progress for cancellation
					// while it works.
					browser = new CefOffScreenBrowser(uri, size, () => Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel(), devicePixelRatio);
					if(Log.IsDebugEnabled)
					{
						Log.Debug("Created new CefOffScreenBrowser. " + instanceId);
					}
				}
				catch(InvalidOperationException e)
				{
					Log.Error("Failed to create CEF browser", e);
				}
			}
			else
			{
				// Resizing before navigating lets the new page lay out at the new size.
				browser.Resize(size, devicePixelRatio);
				browser.NavigateTo(uri);
				if(Log.IsDebugEnabled)
				{
					Log.Debug("NavigateTo performed on existing browser. " + instanceId);
				}
			}
		}

		public void Resize(Size size, int devicePixelRatio)
		{
			if(Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "Resize {0}. Size: {1} devicePixelRatio: {2}", instanceId, size, devicePixelRatio);
			}
			if(browser != null)
			{
				browser.Resize(size, devicePixelRatio);
			}
		}

		public bool TryEval(string scriptCode, out object result)
		{
			if(Log.IsDebugEnabled)
			{
				// At most the first 50 characters are logged; Math.Min keeps shorter scripts whole
				// and avoids a Substring range error.
				Log.DebugFormat(CultureInfo.InvariantCulture, "TryEval {0}. Script: {1}", instanceId, scriptCode.Substring(0, Math.Min(50, scriptCode.Length)));
			}

			if(browser == null)
			{
				result = null;
				return false;
			}
			// The wrapped script makes the page return JSON text of the form {"v": value}.
			EvalResult evalResult = browser.Eval(Eval.GetEvalString(scriptCode), 120000);
			if(evalResult.Success)
			{
				if(JsonBundle.TryDeserialize(evalResult.Result, out var bundle))
				{
					result = bundle.GetObject("v");
					return true;
				}
			}
			else
			{
				// A failing script returns its error text through result, while a missing browser
				// or unreadable JSON returns null; all three cases return false.
				Log.InfoFormat("Eval failed {0}. Script: '{1}' Error: '{2}'", instanceId, scriptCode, evalResult.Error);
				result = evalResult.Error;
				return false;
			}
			result = null;
			return false;
		}

		public void WaitForIdle()
		{
			if(browser == null)
			{
				return;
			}

			// Polls every 250 ms for at most 60 seconds, about 240 attempts, and stops early when
			// the page reports idle or an evaluation fails; a page without Elteno.Busy hits the
			// catch and returns false, so polling continues until the deadline.
			var now = DateTime.UtcNow.AddSeconds(60);
			while(now > DateTime.UtcNow)
			{
				if(TryEval("(function() { try { return Elteno.Busy.idle(); } catch(e) { return false; } })();", out var timerElapsed))
				{
					bool idle = (bool)timerElapsed;
					if(idle)
					{
						break;
					}
				}
				else
				{
					break;
				}
				Thread.Sleep(250);
			}
		}

		public HtmlRenderResult WriteImageDataTo(Stream targetStream)
		{
			if(Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "WriteImageDataTo {0}", instanceId);
			}

			if(browser != null)
			{
				// The screenshot waits up to ExportRendererTimeoutMs, which is 10000 ms unless the
				// settings file overrides it.
				using(BrowserScreenshot screenshot = browser.TakeScreenshot(CefRuntimeOptions.ExportRendererTimeoutMs))
				{
					Log.DebugFormat(CultureInfo.InvariantCulture, "TakeScreenshot '{0}' {1}", screenshot.CurrentStatus, instanceId);

					if(screenshot.HasBitmapData)
					{
						using(screenshot.ReadUnmanagedBitmapData(out var bits))
						{
							// The raw bits are read as premultiplied 32-bit ARGB rows, each Stride
							// bytes long, and re-encoded as PNG into the caller's stream.
							using(SfBitmap bitmap = new SfBitmap(
								screenshot.Width,
								screenshot.Height,
								screenshot.Stride,
								SfPixelFormat.Format32bppPArgb,
								bits))
							{
								bitmap.Save(targetStream, SfImageFormat.Png);
							}
						}
					}

					// A screenshot taken while still waiting for the page's handshake is written out
					// but reported as Incomplete; any other status falls through to Failed.
					switch(screenshot.CurrentStatus)
					{
						case BrowserScreenshot.Status.WaitForHandshake: return HtmlRenderResult.Incomplete;
						case BrowserScreenshot.Status.Complete: return HtmlRenderResult.Success;
					}
				}
			}
			return HtmlRenderResult.Failed;
		}

		public bool WriteToPdf(String path)
		{
			if(Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "WriteToPdf {0}", instanceId);
			}
			if(browser == null)
			{
				return false;
			}
			return browser.PrintToPdf(path, 60000);
		}
	}
}
