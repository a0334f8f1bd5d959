/*
 * Lets a web view read return quickly instead of blocking for the whole read. Read queues the real
 * read as a long-running task and waits up to ReadLongPollDurationMs for it; if it has not
 * finished, Read returns a PendingReadResult carrying an id. The caller then polls with
 * PollResults, which reports finished and vanished ids, and fetches each finished result by
 * calling Read with the __GetPendingReadResult method name, which routes to TryGetReadResult.
 * PendingReadsMap holds the outstanding PendingRead objects by id and groups them per web view, so
 * unregistering a web view disposes its outstanding reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;

using log4net;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// WebView decoupling helper.
	/// </summary>
	internal sealed class WebViewDecoupling
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(WebViewDecoupling));

		public const string ReadFailedLogFormat = "Decoupled WebViewRead failed for method '{0}' of '{1}': {2}";

		public const string GetPendingReadResultMethod = "__GetPendingReadResult";

		public const string PollPendingReadResultsMethod = "__PollPendingReadResults";


		public sealed class PendingRead : IDisposable
		{
			/// <summary>
			/// Manual reset, so once signaled it stays signaled, and PollResults and RemoveResult
			/// can observe completion any number of times.
			/// </summary>
			private readonly ManualResetEvent resetEvent;
			/// <summary>
			/// Guarded by lock(this); holds the result until RemoveResult takes it.
			/// </summary>
			private IReadResult result;
			private bool isDisposed;

			public Guid Id { get; }

			public WaitHandle WaitHandle
			{
				get { return this.resetEvent; }
			}

			public PendingRead()
			{
				this.Id = Guid.NewGuid();
				this.resetEvent = new ManualResetEvent(false);
			}

			public bool IsDisposed
			{
				get { lock (this) { return this.isDisposed; } }
			}

			/// <summary>
			/// Waits up to timeoutMs for SetResult, then takes the result and clears it, so a
			/// second call returns null. Returns null on timeout. If the event was already
			/// disposed, the wait is skipped and null comes back, because Dispose cleared the
			/// result first.
			/// </summary>
			public IReadResult RemoveResult(int timeoutMs)
			{
				try
				{
					this.resetEvent.WaitOne(timeoutMs);
				}
				catch (ObjectDisposedException ode)
				{
					Log.Debug($"Could not wait for disposed WaitHandle of {nameof(PendingRead)} with id '{this.Id}'. Exception: '{ode}'");
				}
				lock (this)
				{
					IReadResult result = this.result;
					this.result = null;
					return result;
				}
			}

			/// <summary>
			/// After Dispose the result is dropped and the event is not signaled.
			/// </summary>
			public void SetResult(IReadResult result)
			{
				lock (this)
				{
					if (this.isDisposed) return;

					this.result = result;
				}
				this.resetEvent.Set();
			}

			/// <summary>
			/// Can be called more than once. Any result that was never taken is disposed here, and
			/// the event is disposed last, outside the lock.
			/// </summary>
			public void Dispose()
			{
				lock (this)
				{
					if (this.isDisposed) return;

					this.isDisposed = true;
					this.result?.Dispose();
					this.result = null;
				}
				this.resetEvent.Dispose();
			}
		}

		public sealed class PendingReadsMap
		{
			/// <summary>
			/// Maps a web view id to the ids of its pending reads, so Remove(webView) can find and
			/// dispose exactly that view's reads.
			/// </summary>
			private readonly Dictionary<Guid, HashSet<Guid>> pendingReadsPerWebView;
			private readonly Dictionary<Guid, PendingRead> pendingReads = new Dictionary<Guid, PendingRead>();

			public PendingReadsMap(Dictionary<Guid, HashSet<Guid>> pendingReadsPerWebView = null)
			{
				this.pendingReadsPerWebView = pendingReadsPerWebView ?? new Dictionary<Guid, HashSet<Guid>>();
			}

			public void Add(IWebView webView, PendingRead pendingRead)
			{
				lock (this)
				{
					// Dictionary.Add throws on a duplicate id.
					this.pendingReads.Add(pendingRead.Id, pendingRead);

					HashSet<Guid> pendingReadsForWebView;
					if (!this.pendingReadsPerWebView.TryGetValue(webView.Id, out pendingReadsForWebView))
					{
						pendingReadsForWebView = new HashSet<Guid>();
						this.pendingReadsPerWebView.Add(webView.Id, pendingReadsForWebView);
					}
					pendingReadsForWebView.Add(pendingRead.Id);
				}
			}

			/// <summary>
			/// Removes the entry from both maps but does not dispose it; the caller owns the
			/// returned PendingRead from then on.
			/// </summary>
			public bool TryRemovePendingRead(IWebView webView, Guid pendingReadId, out PendingRead pendingRead)
			{
				lock (this)
				{
					if (this.pendingReads.TryGetValue(pendingReadId, out pendingRead))
					{
						this.pendingReads.Remove(pendingReadId);

						HashSet<Guid> pendingReadsForWebView;
						if (this.pendingReadsPerWebView.TryGetValue(webView.Id, out pendingReadsForWebView))
						{
							pendingReadsForWebView.Remove(pendingReadId);
						}
						return true;
					}
					return false;
				}
			}

			/// <summary>
			/// Leaves the entry in place; PollResults only inspects it.
			/// </summary>
			public bool TryGetPendingRead(Guid pendingReadId, out PendingRead pendingRead)
			{
				lock (this)
				{
					return this.pendingReads.TryGetValue(pendingReadId, out pendingRead);
				}
			}

			/// <summary>
			/// Disposes and drops every pending read of the view. Later polls for those ids report
			/// them under removedIds.
			/// </summary>
			public void Remove(IWebView webView)
			{
				lock (this)
				{
					HashSet<Guid> pendingReadsForWebView;
					if (this.pendingReadsPerWebView.TryGetValue(webView.Id, out pendingReadsForWebView))
					{
						foreach (var pendingReadId in pendingReadsForWebView)
						{
							this.pendingReads[pendingReadId].Dispose();
							this.pendingReads.Remove(pendingReadId);
						}
						this.pendingReadsPerWebView.Remove(webView.Id);
					}
				}
			}
		}


		public int ReadLongPollDurationMs { get; }

		public int ResultPollDurationMs { get; }
		
		private readonly Action<Action> enqueueLongRunningTask;

		private readonly PendingReadsMap pendingReadsMap = new PendingReadsMap();

		private WebViewDecoupling(int longPollDuration, int resultPollDurationMs, Action<Action> enqueueLongRunningTask)
		{
			this.ReadLongPollDurationMs = longPollDuration;
			this.ResultPollDurationMs = resultPollDurationMs;
			this.enqueueLongRunningTask = Robustness.ValidateNotNull(enqueueLongRunningTask);
		}

		public static WebViewDecoupling Create(Action<Action> enqueueLongRunningTask)
		{
			int longPollDurationMs = Settings.Default.WebViewDecouplingLongPollingDurationMilliseconds;
			int resultPollDurationMs = Settings.Default.WebViewDecouplingResultPollingDurationMilliseconds;
			return new WebViewDecoupling(longPollDurationMs, resultPollDurationMs, enqueueLongRunningTask);
		}

		public IReadResult Read(IWebView webView, string method, string args)
		{
			if (GetPendingReadResultMethod.EqualsOrdinal(method))
			{
				Guid id;
				IReadResult result;
				if (Guid.TryParse(args, out id) && this.TryGetReadResult(webView, id, out result))
				{
					return result;
				}
				else
				{
					return new ErrorReadResult(ReadResultStatus.Ignored, HttpStatusCode.OK);
				}
			}
			// Synchronous path when decoupling is switched off or the long-poll duration is
			// negative.
			if (!FeatureToggles.EnableWebViewDecoupling || this.ReadLongPollDurationMs < 0)
			{
				return ReadOnBackgroundThread();
			}

			PendingRead pendingRead = new PendingRead();
			// The task may finish before the Add below; the result is still kept, because it is
			// stored in the PendingRead itself.
			this.enqueueLongRunningTask(() => pendingRead.SetResult(ReadOnBackgroundThread()));
			pendingReadsMap.Add(webView, pendingRead);
			// Example: with a 500 ms long poll, a read taking 200 ms is returned directly, while
			// one taking 2 s yields a PendingReadResult.
			IReadResult readResult = pendingRead.RemoveResult(ReadLongPollDurationMs);
			if (readResult != null)
			{
				// The result is already taken, so the map entry and the event are no longer
				// needed.
				pendingReadsMap.TryRemovePendingRead(webView, pendingRead.Id, out _);
				pendingRead.Dispose();
				
				return readResult;
			}
			else
			{
				// The read keeps running, and its result waits in the PendingRead until fetched.
				return new PendingReadResult(pendingRead.Id);
			}

			// Runs the read under the web view's application thread settings, inside a use scope
			// of its document view. A missing settings object gives an Ignored result, and an
			// exception is logged and turned into an Error result.
			IReadResult ReadOnBackgroundThread()
			{
				var backgroundThread = webView.ApplicationThread.ApplicationThreadSettings;
				if (backgroundThread == null)
				{
					return new ErrorReadResult(ReadResultStatus.Ignored, HttpStatusCode.OK);
				}
				return backgroundThread.Impersonate(() =>
				{
					using (Framework.DocumentModel.DocumentView.BeginUse(webView.DocumentView))
					{
						try
						{
							return webView.InvokeReadOnBackgroundThread(method, args);
						}
						catch (Exception ex)
						{
							string logMessage = WebViewDecoupling.ReadFailedLogFormat.Printf(method, webView.GetType().FullName, ex.Message);
							Log.Warn(logMessage, ex);
							return new ErrorReadResult(ReadResultStatus.Error, HttpStatusCode.OK);
						}
					}
				});
			}
		}

		/// <summary>
		/// args is JSON with an "ids" array of GUID strings. A malformed GUID makes Guid.Parse
		/// throw.
		/// </summary>
		public IReadResult PollResults(string args)
		{
			JsonBundle bundle = JsonBundle.Deserialize(args);

			var pendingReadIds = bundle.GetArray("ids", o => Guid.Parse((string)o));

			List<Guid> removedIds = new List<Guid>();
			List<PendingRead> pendingReads = new List<PendingRead>();

			foreach (Guid id in pendingReadIds)
			{
				PendingRead pendingRead;
				if (pendingReadsMap.TryGetPendingRead(id, out pendingRead))
				{
					pendingReads.Add(pendingRead);
				}
				else
				{
					removedIds.Add(id);
				}
			}
			List<Guid> finishedReadIds = new List<Guid>();
			if (pendingReads.Count > 0)
			{
				// WaitHandle.WaitAny accepts at most 64 handles, so only the last 63 are waited
				// on. Example: with 100 reads, chunkStartIndex is 37 and indices 37 to 99 are
				// waited on. All 100 are still checked below.
				int chunkStartIndex = Math.Max(0, pendingReads.Count - 63);
				// Returns as soon as any handle signals, or after ResultPollDurationMs.
				WaitHandle.WaitAny(pendingReads.Skip(chunkStartIndex).Select(pr => pr.WaitHandle).ToArray(), ResultPollDurationMs);
				foreach (PendingRead pendingRead in pendingReads)
				{
					// Disposed since the lookup above, for example because its web view was
					// unregistered.
					if (pendingRead.IsDisposed)
					{
						removedIds.Add(pendingRead.Id);
					}
					else if (pendingRead.WaitHandle.WaitOne(0))
					{
						finishedReadIds.Add(pendingRead.Id);
					}
				}
			}
			// Ids still running appear in neither list, so the caller polls them again.
			return new JsonBundle()
				.Add("ids", finishedReadIds)
				.Add("removedIds", removedIds)
				.AsReadResult();
		}

		/// <summary>
		/// Tries to get the result of the pending read action. When the result is returned the internal storage is cleared.
		/// </summary>
		public bool TryGetReadResult(IWebView webView, Guid pendingReadId, out IReadResult result)
		{
			result = null;
			// The entry is removed even if the read has not finished. RemoveResult(0) then yields
			// null and the method returns false, so an early fetch discards that read.
			if (pendingReadsMap.TryRemovePendingRead(webView, pendingReadId, out var pendingRead))
			{
				result = pendingRead.RemoveResult(0);
				pendingRead.Dispose();
			}

			return result != null;
		}

		public void DiscardReadResults(IWebView webView)
		{
			pendingReadsMap.Remove(webView);
		}

		/// <summary>
		/// Matches the EventHandler&lt;IWebView&gt; signature, so it can be attached to an
		/// unregistration event.
		/// </summary>
		public void OnWebViewUnregistered(object sender, IWebView webView)
		{
			this.DiscardReadResults(webView);
		}
	}
}
