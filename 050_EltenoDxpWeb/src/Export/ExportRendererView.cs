/*
 * Server side of the export page: it hands out an initialize script tagged with a rising
 * generation number, and turns the page's "initialized" and "idle" callbacks into flags that
 * ExportRenderer waits on. Each flag has its own lock, used with Monitor.Wait and PulseAll. The
 * waits wake at least every 100 ms to check the timer and cancellation. The view also records
 * which render context it was last initialized for, so the renderer can tell whether the loaded
 * page can be reused.
 */
using System;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export {
	sealed internal class ExportRendererView : NonDocumentWebView, IRenderCancelable {
		private readonly object idleLock = new object();
		private readonly object initializedLock = new object();
		private bool idle;
		private bool initialized;
		/// <summary>
		/// Incremented by each InitializeCore call; only an "initialized" callback carrying the
		/// current value sets the flag.
		/// </summary>
		private int initializationGeneration;
		/// <summary>
		/// Set by ResetInitialized, read by InitializedUsingContext, and reset to the empty Guid by
		/// SetApplicationThread(null) while the view is not initialized.
		/// </summary>
		private Guid currentRenderContextId;

		public ExportRendererView() : base(new NullServiceProvider()) {
		}

		[DoNotUseOutsideAssembly]
		internal void SetApplicationThread(ApplicationThread impl) {
			lock (initializedLock) {
				if (impl == null && !initialized) {
					// We must clear this id so the AbortPendingTasks that we are doing here get executed in a repeated run within the same initialization generation.
					// This would happen for instance when we do a short-running export of a heavy sheet prior to a long-running export of a lighter sheet (e.g. default sheet).
					currentRenderContextId = new Guid();
				}
			}

			ApplicationThread.SetImpl(impl);
		}

		public bool InitializedUsingContext(ExportRenderContext context) {
			return currentRenderContextId == context.Id;
		}

		public void ResetIdle() {
			lock (idleLock) {
				idle = false;
			}
		}

		public void ResetInitialized(ExportRenderContext context) {
			currentRenderContextId = context.Id;

			lock(initializedLock) {
				initialized = false;
			}
		}

		/// <summary>
		/// Returns false once the timer has timed out; CheckCancel ends the wait by throwing. Each
		/// loop pass sleeps until PulseAll or for up to 100 ms, and then reports progress.
		/// </summary>
		public bool WaitForIdle(RenderTimer timer) {
			try {
				ExportRenderer.DebugLog(this, "Now waiting for idle. Elapsed: {0} ms", timer.ElapsedMs);
				lock (idleLock) {
					while (!idle) {
						if (timer.TimedOut) {
							ExportRenderer.DebugLog(this, "Wait for idle timed out after: {0} ms", timer.ElapsedMs);
							return false;
						}

						ProgressService.CurrentProgress.CheckCancel();
						Monitor.Wait(idleLock, 100);
						ProgressService.CurrentProgress.TryReportProgress(100);
					}
				}

				ExportRenderer.DebugLog(this, "Now idle! Elapsed: {0} ms", timer.ElapsedMs);
				return true;
			} catch (ProgressCanceledException) {
				ExportRenderer.DebugLog(this, "Wait for idle was cancelled!");
				throw;
			}
		}

		/// <summary>
		/// Same loop as WaitForIdle, but on the initialized flag and its lock.
		/// </summary>
		public bool WaitForInitialization(RenderTimer timer) {
			try {
				ExportRenderer.DebugLog(this, "Now waiting for initialization. Elapsed: {0} ms", timer.ElapsedMs);
				lock (initializedLock) {
					while (!initialized) {
						if (timer.TimedOut) {
							ExportRenderer.DebugLog(this, "Initialization timed out after: {0} ms", timer.ElapsedMs);
							return false;
						}

						ProgressService.CurrentProgress.CheckCancel();
						Monitor.Wait(initializedLock, 100);
						ProgressService.CurrentProgress.TryReportProgress(100);
					}
				}

				ExportRenderer.DebugLog(this, "Now initialized! Elapsed: {0} ms", timer.ElapsedMs);
				return true;
			} catch (ProgressCanceledException) {
				ExportRenderer.DebugLog(this, "Wait for initialization was cancelled!");
				throw;
			}
		}

		protected override string GetContentCore() {
			return null;
		}

		/// <summary>
		/// The generation is incremented under the lock, so a callback can never match a value that
		/// has not yet been written into a script.
		/// </summary>
		protected override void InitializeCore(StringBuilder scriptBuilder) {
			lock (initializedLock) {
				initializationGeneration++;
				scriptBuilder.AppendFormat(
					"Elteno.Export.Renderer.initialize('{0}',{1});",
					Id, initializationGeneration);
			}
		}

		protected override void InvokeModifyCore(string method, string args) {
			throw ExceptionHelper.InvalidOperation("Unexpected call to InvokeModifyCore");
		}

		/// <summary>
		/// The "initialized" args are a JSON integer; a stale generation is logged and ignored.
		/// Other method names are ignored, and the result is always null.
		/// </summary>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args) {
			if ("initialized".Equals(method, StringComparison.Ordinal)) {
				int responseGeneration = JsonSerializer.Deserialize<Int32>(args);

				lock (initializedLock) {
					// Protect againt race conditions where both refresh and navigate is used and multiple initialize callbacks are issued.
					if (initializationGeneration == responseGeneration) {
						initialized = true;
						Monitor.PulseAll(initializedLock);
					} else {
						ExportRenderer.DebugLog(this, "Initialization race! Expected: {0} but got: {1}", initializationGeneration, responseGeneration);
					}
				}
			} else if ("idle".Equals(method, StringComparison.Ordinal)) {
				lock (idleLock) {
					idle = true;
					Monitor.PulseAll(idleLock);
				}
			}
			return null;
		}

		protected override void OnResize() {
		}

		/// <summary>
		/// Pulsing idleLock wakes WaitForIdle at once, so its next CheckCancel can throw without
		/// waiting out the rest of the 100 ms.
		/// </summary>
		void IRenderCancelable.Cancel() {
			CancelAllReadOperations();

			lock (idleLock) {
				Monitor.PulseAll(idleLock);
			}
		}

		/// <summary>
		/// Returns null for every requested service.
		/// </summary>
		private class NullServiceProvider : IServiceProvider {
			public object GetService(Type serviceType) {
				return null;
			}
		}
	}
}
