/*
 * Tracks active streaming queries by Guid and counts open external connections. OnStarted adds an
 * entry, OnClosed removes one, OnDataUpdated raises the update count and sets Running, and OnError
 * sets Error. Every change to the map happens under a lock on the dictionary, and QueriesChanged
 * is raised after the lock is released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Elteno.Dxp.Data.Access
{
	internal sealed class StreamingQueryRegistry
	{
		private readonly Dictionary<Guid, StreamingQueryInfo> currentQueries;
		private int externalConnectionCount;

		public StreamingQueryRegistry()
		{
			this.currentQueries = new Dictionary<Guid, StreamingQueryInfo>();
		}

		public event EventHandler QueriesChanged;

		public int ExternalConnectionCount => externalConnectionCount;

		public void OnConnectionOpened()
		{
			// Interlocked keeps the increment and decrement atomic when connections open and close
			// on different threads.
			Interlocked.Increment(ref externalConnectionCount);
		}

		public void OnConnectionClosed()
		{
			Interlocked.Decrement(ref externalConnectionCount);
		}

		public void OnStarted(Guid queryId, string query, IDictionary<string, string> logContext)
		{
			var queryInfo = new StreamingQueryInfo(query, logContext);
			lock (currentQueries)
			{
				// Reusing an id replaces the old entry, which resets its count to 0 and its status
				// to Waiting.
				currentQueries[queryId] = queryInfo;
			}

			OnQueriesChanged();
		}

		public void OnClosed(Guid queryId)
		{
			lock (currentQueries)
			{
				currentQueries.Remove(queryId);
			}

			// The event is raised even when the id was not present.
			OnQueriesChanged();
		}

		public void OnDataUpdated(Guid queryId)
		{
			UpdateQuery(queryId, query => query.IncrementQueryDataUpdateCount().WithStatus(StreamingQueryStatus.Running));
		}

		public void OnError(Guid queryId)
		{
			UpdateQuery(queryId, query => query.WithStatus(StreamingQueryStatus.Error));
		}

		public IEnumerable<StreamingQueryInfo> GetAllQueries()
		{
			lock (currentQueries)
			{
				// The lock is held while a sorted array copy is made, so callers can enumerate it
				// after the lock is released. Entries are ordered by creation time, and ties are
				// ordered by query text.
				return currentQueries.ToArray().OrderBy(q => q.Value.CreationTime).ThenBy(q => q.Value.Query).Select(q => q.Value).ToArray();
			}
		}

		private void UpdateQuery(Guid id, Func<StreamingQueryInfo, StreamingQueryInfo> updater)
		{
			bool querySet = false;
			lock (currentQueries)
			{
				if (currentQueries.TryGetValue(id, out var query))
				{
					// The updater builds a new immutable instance, and the map entry is replaced
					// inside the lock.
					currentQueries[id] = updater(query);
					querySet = true;
				}
			}

			// Updates for an unknown or already closed id change nothing and raise no event.
			if (querySet)
			{
				OnQueriesChanged();
			}
		}

		private void OnQueriesChanged()
		{
			QueriesChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
