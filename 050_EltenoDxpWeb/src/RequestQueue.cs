/*
 * Batches incoming JSON requests and runs them on the application thread. Enqueue drops "QFC"
 * requests, adds the rest to a locked list, and schedules one asynchronous invocation only when
 * the list goes from empty to one item. That invocation drains the whole list and rebuilds chunked
 * "WVM" arguments. It then passes each request to handleRequest, running consecutive requests that
 * share a sticky Guid inside one sticky transaction on the document. queueEmptied fires only when
 * nothing new arrived during processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
	internal sealed class RequestQueue : IDisposable
	{
		private readonly AnalysisApplication analysisApplication;
		private readonly AnalysisView analysisView;
		public RequestQueue(ApplicationThread applicationThread, AnalysisApplication application, AnalysisView analysisView,
			Action<JsonBundle> handleRequest, Action queueEmptied = null)
		{
			this.applicationThread = applicationThread;
			this.analysisApplication = application;
			this.analysisView = analysisView;
			this.handleRequest = handleRequest;
			this.queueEmptied = queueEmptied;
		}

		public int Count { get { lock (this) return this.pendingRequests.Count; } }

		private readonly ApplicationThread applicationThread;
		private readonly Action<JsonBundle> handleRequest;
		private readonly Action queueEmptied;

		private readonly List<JsonBundle> pendingRequests = new List<JsonBundle>();
		private bool disposed = false;
		/// <summary>
		/// Keyed by "waid" plus "wavid"; holds the arguments gathered so far and the index of the
		/// last chunk added.
		/// </summary>
		private readonly ConcurrentDictionary<string, (string, int)> partialRequestArgs = new ConcurrentDictionary<string, (string, int)>();

		public void Dispose()
		{
			// Only sets the flag: an invocation that is already scheduled returns without handling
			// or clearing the pending requests.
			this.disposed = true;
		}

		public void Enqueue(JsonBundle data)
		{
			var nodeId = data.GetString("nodeId");
			if ("QFC".Equals(nodeId, StringComparison.Ordinal))
				return;

			var shouldInvoke = false;
			lock (this.pendingRequests)
			{
				this.pendingRequests.Add(data);
				// Later requests need no invocation of their own, because the scheduled one drains
				// everything queued before it runs. A request added after that drain finds the
				// list empty again and schedules a new invocation.
				shouldInvoke = (this.pendingRequests.Count == 1);
			}
			if (!shouldInvoke)
				return;

			var invocation = new ApplicationInvocation(() =>
			{
				if (disposed)
				{
					return;
				}

				using (AnalysisView.BeginUse(analysisView))
				using (Timing.BeginBlock("WebSocket.Modify"))
				{
					JsonBundle[] requests;
					var document = analysisApplication?.Document;

					lock (pendingRequests)
					{
						requests = pendingRequests.ToArray();
						pendingRequests.Clear();
					}

					// Partial chunks are withheld here, so `requests` only holds complete
					// requests.
					requests = CollectChunks(requests).ToArray();
					var i = 0;
					while (i < requests.Length)
					{
						JsonBundle request;
						if (document != null && IsStickyRequest(requests[i], out var stickyGuid))
						{
							// The inner loop advances the shared index and stops at the first
							// non-sticky request or one with another Guid. For example, A(g1),
							// B(g1), C(none) runs A and B in one transaction with g1, then C on
							// its own.
							document.Transactions.ExecuteStickyTransaction(stickyGuid, () => {
								while (i < requests.Length)
								{
									var isStickyRequest = IsStickyRequest(requests[i], out var thisStickyGuid);
									if (!isStickyRequest || stickyGuid != thisStickyGuid)
										break;

									request = requests[i];
									handleRequest(request);
									i++;
								}
							});
						}
						else
						{
							request = requests[i];
							handleRequest(request);
							i++;
						}
					}

					// A non-zero count means a newer invocation is already scheduled, so emptying
					// is reported only by the last invocation.
					if (Count != 0)
						return;

					queueEmptied?.Invoke();
				}
			});
			applicationThread.InvokeAsynchronously(invocation);
		}

		private IEnumerable<JsonBundle> CollectChunks(JsonBundle[] requests)
		{
			foreach (var request in requests)
			{
				if ("WVM".Equals(request.GetString("nodeId"), StringComparison.Ordinal))
				{
					var args = request.GetString("args");
					var partRequestId = request.GetString("waid") + request.GetString("wavid");
					if (!string.IsNullOrEmpty(partRequestId))
					{
						var chunkIndex = request.GetInt("chunkIndex");
						partialRequestArgs.AddOrUpdate(partRequestId, _ =>
						{ return (args, chunkIndex); }, (_, current) =>
						{
							// Appends only when chunks arrive in sequence: index 0 "ab" then index
							// 1 "cd" gives "abcd". An unexpected index, such as 3 after 1,
							// restarts the buffer with just the new arguments.
							return chunkIndex == current.Item2 + 1 ? (current.Item1 + args, chunkIndex) : (args, chunkIndex);
						});
						var hasMore = request.GetBool("hasMore");
						// Not yielded, so no handler sees a chunk that still has more to follow.
						if (hasMore)
						{
							continue;
						}
						// The final chunk takes the assembled arguments and clears the entry for
						// the next message with the same id.
						partialRequestArgs.TryRemove(partRequestId, out var item);
						request["args"] = item.Item1;
					}
				}

				yield return request;
			}
		}

		/// <summary>
		/// True only for "WVM" requests whose args parse as JSON holding a "stickyGuid". Parse
		/// failures are swallowed and yield false with Guid.Empty.
		/// </summary>
		private static bool IsStickyRequest(JsonBundle request, out Guid stickyGuid)
		{
			var nodeId = request.GetString("nodeId");
			try
			{
				if ("WVM".Equals(nodeId, StringComparison.Ordinal))
				{
					var requestArgsBundle = JsonBundle.Deserialize(request.GetString("args"));
					if (requestArgsBundle.TryGetGuid("stickyGuid", out stickyGuid))
						return true;
				}
			}
			catch
			{
				// Do not care, stickyGuid will be Guid.Empty and method returns false
			}
			stickyGuid = Guid.Empty;
			return false;
		}
	}
}
