/*
 * Renders one export sheet per call into PNG or PDF bytes, by driving a reusable IHtmlRenderer
 * against an ExportRendererView registered in the web view registry. Render first attaches the
 * sheet's content views and navigates or resizes the browser. It then waits for the view's
 * initialization callback, applies the sheet stylesheet if it changed, sends the sheet settings,
 * waits for idle and captures the output. The browser, the last applied stylesheet and whether the
 * last render succeeded are kept between calls, so the next render can skip navigation. Cancel may
 * run on another thread and reaches the views held in cancelables during a render.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Application.Cef;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export {

	[DoNotUseOutsideAssembly]
	sealed internal class ExportRenderer : IDisposable {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ExportRenderer));
		/// <summary>
		/// Lazy, so DetermineInstanceCount runs once per process, on the first GetInstanceCount
		/// call.
		/// </summary>
		private static readonly Lazy<int> browserInstanceCount = new Lazy<int>(DetermineInstanceCount);
		/// <summary>
		/// Holds the renderer view and any content views that implement IRenderCancelable for the
		/// render in progress. It is locked on itself because Cancel can arrive from another
		/// thread. Render requires it to be empty at the start and clears it in its finally block.
		/// </summary>
		private readonly List<IRenderCancelable> cancelables = new List<IRenderCancelable>();

		private readonly Func<IHtmlRenderer> createBrowserCallback;
		private readonly WebServer webServer;
		private readonly WebViewRegistry webViewRegistry;
		/// <summary>
		/// Created on first use by EnsureBrowserCreated and kept across renders until Dispose.
		/// </summary>
		private IHtmlRenderer currentBrowser;
		/// <summary>
		/// Stylesheet JSON last applied successfully in the loaded page; null forces the next
		/// render to apply the sheet CSS again.
		/// </summary>
		private string currentStyleSheet;
		/// <summary>
		/// Set in Render's finally block; false makes the next render navigate afresh instead of
		/// reusing the loaded page.
		/// </summary>
		private bool previousRenderSuccessful;
		private ExportRendererView rendererView;

		public ExportRenderer(WebServer webServer, WebViewRegistry webViewRegistry, Func<IHtmlRenderer> createBrowserCallback) {
			Robustness.ValidateArgumentNotNull("webServer", webServer);
			Robustness.ValidateArgumentNotNull("webViewRegistry", webViewRegistry);
			Robustness.ValidateArgumentNotNull("createBrowserCallback", createBrowserCallback);

			this.webServer = webServer;
			this.webViewRegistry = webViewRegistry;
			this.createBrowserCallback = createBrowserCallback;
			rendererView = new ExportRendererView();
			this.webViewRegistry.Register(rendererView);
			rendererView.ImageUrlGeneratorFactory = WebServer.UrlGeneratorFactory;
		}

		/// <summary>
		/// A configured count below 1 becomes the core count when hardware acceleration is
		/// disabled, or at most 2 otherwise. A configured count above the core count is capped to
		/// it. A positive port allocation count then caps the result. Example: configured 0, GPU
		/// on, 8 cores, 4 ports gives Math.Min(2,8)=2, which stays 2. Configured 12, 8 cores, 6
		/// ports gives 8, then 6.
		/// </summary>
		private static int DetermineInstanceCount() {
			int instanceCount = Settings.Default.ExportRendererCount;
			int webServerPortRangeSize = Settings.Default.WebServerPortAllocationCount;
			int numberOfCores = Environment.ProcessorCount;

			if (instanceCount < 1) {
				if (CefRuntimeOptions.DisableHardwareAcceleration) {
					instanceCount = numberOfCores;
					Logger.InfoFormat("Export Renderer Count: No configured value. Using default (#no cores): {0}.", instanceCount);
				} else {
					// GPU is on - more instances just means more CPU usage.
					instanceCount = Math.Min(2, numberOfCores);
					Logger.InfoFormat("Export Renderer Count: GPU acceleration is enabled. Limiting to: {0}.", instanceCount);
				}
			} else {
				if (instanceCount > numberOfCores) {
					Logger.InfoFormat("Export Renderer Count: Configured value ({0}) exceeds the #no of cores. Using {1} renderers.", instanceCount, numberOfCores);
					instanceCount = numberOfCores;
				} else {
					Logger.InfoFormat("Export Renderer Count: Using configured value: {0}.", instanceCount);
				}
			}

			if (webServerPortRangeSize > 0 && instanceCount > webServerPortRangeSize) {
				Logger.WarnFormat("Export Renderer Count: The configured value ({0}) exceeds the number of ports allocated for the Web Server ({1}). Using {1} renderers.", instanceCount, webServerPortRangeSize);
				instanceCount = webServerPortRangeSize;
			}

			return instanceCount;
		}

		public static int GetInstanceCount() {
			return browserInstanceCount.Value;
		}

		/// <summary>
		/// Uses the same list that Render fills, so only the views of the running render are
		/// cancelled; between renders the list is empty and nothing happens.
		/// </summary>
		public void Cancel() {
			lock (cancelables) {
				foreach (var cancelable in cancelables) {
					cancelable.Cancel();
				}
			}
		}

		public void Dispose() {
			if (currentBrowser != null) {
				currentBrowser.Dispose();
				currentBrowser = null;
			}

			if (rendererView != null) {
				webViewRegistry.Unregister(rendererView);
				rendererView.Dispose();
				rendererView = null;
			}
		}

		public RenderSheetResult Render(ExportRenderContext renderContext, ExportSheet sheet, IWebView[] sheetContentViews) {
			Robustness.ValidateArgumentNotNull("renderContext", renderContext);
			Robustness.ValidateArgumentNotNull("sheet", sheet);
			Robustness.ValidateArgumentNotNull("sheetContentViews", sheetContentViews);

			DebugLog(rendererView, "Begin rendering of sheet {0}.", sheet.Id);
			Stopwatch sw = Stopwatch.StartNew();
			long sheetSetupTime = 0;
			long totalTime = 0;
			bool result = false;
			bool successfulInit = false;

			Progress progress = ProgressService.CurrentProgress;

			IHtmlRenderer browser = EnsureBrowserCreated();
			rendererView.ValidateNoEventHandlers();
			// Script pushed through Updated by the renderer view, or by any content view, is
			// evaluated in the browser; every subscription is removed again in the finally block.
			rendererView.Updated += ViewUpdated;

			// Logs only the first 150 characters of the script. On failure, the value from TryEval
			// is passed out as the error when it is a string, and as null otherwise.
			bool WebViewEval(string code, out string error) {
				string codeSnipet = code.Substring(0, Math.Min(code.Length, 150));

				object value;
				if (browser.TryEval(code, out value)) {
					DebugLog(rendererView, "Eval success!.\r\n\tCode: {0}", codeSnipet);
					error = null;
					return true;
				} else {
					DebugLog(rendererView, "Eval failed.\r\n\tCode: {0}\r\n\tError: {1}", codeSnipet, value);
					error = value as string;
					return false;
				}
			}

			void ViewUpdated(object sender, EventArgs<string> args) {
				string error;
				if (WebViewEval(args.Value, out error)) {
					DebugLog(rendererView, "ViewUpdated success!");
				} else {
					DebugLog(rendererView, "ViewUpdated failed: " + error);
				}
			}

			try {
				List<IRenderCancelable> localCancelables = cancelables;
				lock (localCancelables) {
					// A non-empty list means an earlier render did not clear its views, so this
					// render stops instead of mixing the two sets.
					if (cancelables.Count > 0) {
						throw ExceptionHelper.InvalidOperation("There are remaining cancelables. Cleanup has failed.");
					}

					cancelables.Add(rendererView);
					cancelables.AddRange(sheetContentViews.OfType<IRenderCancelable>());
				}

				// Each content view stays registered only for this render; the finally block
				// unregisters it.
				foreach (IWebView webView in sheetContentViews) {
					webViewRegistry.Register(webView);
					webView.ImageUrlGeneratorFactory = WebServer.UrlGeneratorFactory;
					webView.Updated += ViewUpdated;
				}

				rendererView.SetApplicationThread(renderContext.ApplicationThread);

				var viewSize = sheet.SheetSettings.SheetSizeInPixels;
				int pixelRatio = renderContext.DevicePixelRatio;

				// The page is reused only when the last render succeeded and the view was
				// initialized for this same context id; resizing then keeps the loaded page and
				// its stylesheet. Otherwise ResetInitialized records the new context id and clears
				// the flag, the browser navigates to the view's URL, and currentStyleSheet is
				// cleared because the new page has no stylesheet applied yet.
				if (previousRenderSuccessful && rendererView.InitializedUsingContext(renderContext)) {
					DebugLog(rendererView, "Reusing view");
					browser.Resize(viewSize, pixelRatio);
				} else {
					DebugLog(rendererView, "Resetting initialized");
					rendererView.ResetInitialized(renderContext);

					Uri url = webServer.GetUrl(rendererView);
					browser.NavigateTo(url, viewSize, pixelRatio);
					currentStyleSheet = null;
				}

				if (!browser.IsInitialized()) {
					return RenderSheetResult.CreateError("Failed to initialize browser.");
				}

				if (Logger.IsDebugEnabled) {
					Logger.Debug(String.Format(
						"Waiting for browser initialization. Elapsed: {0} ms of total timeout: {1} ms.",
						renderContext.Timer.ElapsedMs, renderContext.Timer.TimeoutDuration));
				}

				// On the reuse path the initialized flag was not cleared, so this wait can end at
				// once. After navigation it lasts until the page's initialized callback for the
				// current generation arrives or the timer expires.
				bool init = false;
				progress.ExecuteSubtask(WebControlResources.ExportRendererProgressMessageInitializingView,
					new SimpleIndeterminateProgressFormatter(WebControlResources.ExportRendererProgressMessageElapsedFormat),
					() => init = rendererView.WaitForInitialization(renderContext.Timer));

				if (Logger.IsDebugEnabled) {
					Logger.Debug(String.Format("Wait for browser initialization complete. Success: {0},  Elapsed: {1} ms.", init, renderContext.Timer.ElapsedMs));
				}

				if (!init) {
					return RenderSheetResult.CreateError("Failed to initialize rendererView.");
				}

				// Update stylesheet
				string stylesheet = sheet.CssJson;
				// An ordinal comparison with the last applied JSON skips an identical update. A
				// failed update resets the field so the next render tries again.
				if (!String.Equals(stylesheet, currentStyleSheet, StringComparison.Ordinal)) {
					string error;
					if (WebViewEval(StringExtensions.Printf("Elteno.StyleManager.update({0});", stylesheet), out error)) {
						DebugLog(rendererView, "Successfully applied stylesheet.");
						currentStyleSheet = stylesheet;
					} else {
						DebugLog(rendererView, "Failed to apply stylesheet: " + error);
						// Indicate to the next render that stylesheet might need to be applied.
						currentStyleSheet = null;
						return RenderSheetResult.CreateError("Failed to apply stylesheet: " + error);
					}
				}

				// Setup time covers everything up to here: browser setup, initialization wait and
				// stylesheet.
				sheetSetupTime = sw.ElapsedMilliseconds;

				successfulInit = true;
				DebugLog(rendererView, "ResetIdle of sheet {0}.", sheet.Id);
				// Idle is cleared before initializeSheet is sent, so an idle signal left from an
				// earlier sheet cannot end WaitForIdle early.
				rendererView.ResetIdle();

				var settingsBundle = CreateSettingsBundle(sheet, sheetContentViews);

				string error2;
				if (!WebViewEval(StringExtensions.Printf("Elteno.Export.Renderer.initializeSheet('{0}',{1});", rendererView.Id, settingsBundle.ToJson()), out error2)) {
					return RenderSheetResult.CreateError("Failed to initialize sheet: " + error2);
				}

				if (Logger.IsDebugEnabled) {
					Logger.Debug(String.Format(
						"Waiting for rendering. Elapsed: {0} ms of total timeout: {1} ms.",
						renderContext.Timer.ElapsedMs, renderContext.Timer.TimeoutDuration));
				}

				string warning = null;
				bool idle = false;
				progress.ExecuteSubtask(WebControlResources.ExportRendererProgressMessageRendering,
					new SimpleIndeterminateProgressFormatter(WebControlResources.ExportRendererProgressMessageElapsedFormat),
					() => idle = rendererView.WaitForIdle(renderContext.Timer));

				if (Logger.IsDebugEnabled) {
					Logger.Debug(String.Format("Wait for rendering complete. Reached Idle: {0},  Elapsed: {1} ms.", idle, renderContext.Timer.ElapsedMs));
				}

				// A timeout does not stop the export; the output is still captured and the result
				// carries the warning.
				if (!idle) {
					warning = "Rendering of the sheet timed out.";
				}

				if (renderContext.Format == OutputFormat.Png) {
					using (var imgStream = new ChunkedMemoryStream()) {
						HtmlRenderResult renderResult;

						try {
							renderResult = browser.WriteImageDataTo(imgStream);
						} catch (ProgressCanceledException) {
							DebugLog(rendererView, "RenderToGraphics of sheet {0} was cancelled.", sheet.Id);
							throw;
						}

						if (renderResult == HtmlRenderResult.Success) {
							result = true;
							return new RenderSheetResult(imgStream.ToArray(), OutputFormat.Png, warning);
						}
					}
					// Reached when WriteImageDataTo returns anything other than Success.
					return RenderSheetResult.CreateError("Failed to render PNG");
				} else if (renderContext.Format == OutputFormat.Pdf) {
					// The temp file exists before WriteToPdf runs and is deleted in the finally
					// block whatever the outcome.
					string tempFile = InternalIOUtilities.CreateEmptyTempFile("EltenoPdfExport-", ".pdf");
					try {
						if (!browser.WriteToPdf(tempFile)) {
							DebugLog(rendererView, "Rendering of sheet {0} failed. Could not create PDF.", sheet.Id);
							return RenderSheetResult.CreateError("Failed to write PDF");
						}

						// Opening the file is retried after an IOException while attempt++ < 20
						// holds. That allows 21 opens and 20 sleeps of 100 ms, about 2 s, before
						// the error result. CheckCancel runs on each pass so the wait can be
						// cancelled.
						var attempt = 0;

						while (true) {
							try {
								// doing extra check to have the possibility to cancel a hanging export.
								ProgressService.CurrentProgress.CheckCancel();
								using (var stream = new ChunkedMemoryStream()) {
									// The PDF might be locked for writing for a short period of time even if the CEF browser has returned.
									using (var fstr = new FileStream(tempFile, FileMode.Open)) {
										InternalIOUtilities.CopyContentTo(fstr, stream);
									}

									DebugLog(rendererView, "Rendering of sheet {0} completed successfully!.", sheet.Id);

									totalTime = sw.ElapsedMilliseconds;

									result = true;
									return new RenderSheetResult(stream.ToArray(), OutputFormat.Pdf, warning);
								}
							} /* IOException is thrown if the tempfile was written but is still locked for writing. */
							catch (IOException) {
								//wait to see if it can open again
								if (attempt++ < 20) {
									Thread.Sleep(100);
									continue;
								} else {
									break;
								}
							}
						}

						DebugLog(rendererView, "Rendering of sheet {0} failed.", sheet.Id);
						return RenderSheetResult.CreateError("Failed to read PDF from file");
					}
					finally {
						if (!InternalIOUtilities.TryDeleteFile(tempFile)) {
							DebugLog(rendererView, "Failed to remove temporary file '{0}'.", tempFile);
						}
					}
				}

				// Reached only for formats other than Png and Pdf.
				throw ExceptionHelper.InvalidOperation("Attempt to render with unknown output format: {0}", renderContext.Format);
			} catch (ProgressCanceledException) {
				// A cancel after setup still counts as success here, so the next render can reuse
				// the already loaded page.
				result = successfulInit;
				DebugLog(rendererView, "Rendering of sheet {0} was cancelled.", sheet.Id);
				throw;
			} finally {
				// Recording the result, detaching the handlers, clearing the application thread,
				// unregistering the content views and emptying cancelables all happen on every
				// exit path, including errors and cancellation.
				previousRenderSuccessful = result;
				rendererView.Updated -= ViewUpdated;
				rendererView.SetApplicationThread(null);

				foreach (IWebView webView in sheetContentViews) {
					webView.Updated -= ViewUpdated;
					webViewRegistry.Unregister(webView);
				}

				List<IRenderCancelable> localCancelableList = cancelables;
				lock (localCancelableList) {
					cancelables.Clear();
				}

				// totalTime is assigned only on the PDF success path, so only successful PDF
				// renders update these counters.
				if (totalTime > 0) { // only count successful rendering
					CorePerformanceCounters.Application.ExportRenderingSetupSheetRender(sheetSetupTime);
					CorePerformanceCounters.Application.ExportRenderingFullSheetRender(totalTime);
				}
			}
		}

		/// <summary>
		/// Combines the sheet settings bundle with an "elements" array that holds each content
		/// view's id and initialization scripts, in the order of sheetContentViews.
		/// </summary>
		private static JsonBundle CreateSettingsBundle(ExportSheet sheet, IEnumerable<IWebView> sheetContentViews) {
			var result = sheet.SheetSettings.ToBundle();

			var elements = sheetContentViews.Select(v =>
				new JsonBundle().Add("viewId", v.Id.ToString()).
					Add("script", v.GetInitializationScripts()))
				.ToArray();

			result.Add("elements", elements);

			return result;
		}

		/// <summary>
		/// Caches the callback's browser. A null result throws, and the next call asks the callback
		/// again.
		/// </summary>
		private IHtmlRenderer EnsureBrowserCreated() {
			if (currentBrowser != null) {
				return currentBrowser;
			}

			currentBrowser = createBrowserCallback();
			if (currentBrowser == null) {
				throw ExceptionHelper.InvalidOperation("Unable to create browser.");
			}

			return currentBrowser;
		}

		/// <summary>
		/// Formats the message only when trace logging or the debug toggle is on, and prefixes it
		/// with the view id.
		/// </summary>
		[StringFormatMethod("format")]
		public static void DebugLog(ExportRendererView view, string format, params object[] args) {
			// we skip the string.format if we do not log with trace.
			if (TraceLogger.IsTraceEnabled(Logger) || FeatureToggles.DebugExportRenderer) {
				string message = view.Id.ToString() + ": " + StringExtensions.Printf(format, args);
				TraceLogger.Trace(Logger, message);
			}
		}
	}
}
