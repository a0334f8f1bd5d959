/*
 * Stores an immutable snapshot of a streaming query: its text, log context, status and data update
 * count. IncrementQueryDataUpdateCount and WithStatus return new copies that keep CreationTime and
 * the same LogContext reference.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access
{
	internal sealed class StreamingQueryInfo
	{
		/// <summary>
		/// A new query starts in Waiting with a count of 0, and both of its times are the current
		/// local time.
		/// </summary>
		public StreamingQueryInfo(string query, IDictionary<string, string> logContext)
			: this(query, logContext, StreamingQueryStatus.Waiting, 0, DateTime.Now)
		{
		}

		public StreamingQueryInfo(string query, IDictionary<string, string> logContext, StreamingQueryStatus status, int queryDataUpdateCount, DateTime creationTime)
		{
			this.Query = query;
			this.LogContext = logContext;
			Status = status;
			QueryDataUpdateCount = queryDataUpdateCount;
			CreationTime = creationTime;
			// Every instance, including each derived copy, stamps ModificationTime with the time
			// it was built.
			ModificationTime = DateTime.Now;
		}

		public StreamingQueryStatus Status { get; }

		public string Query { get; }

		public DateTime CreationTime { get; }

		public int QueryDataUpdateCount { get; }

		public DateTime ModificationTime { get; }

		public IDictionary<string, string> LogContext { get; }

		public StreamingQueryInfo IncrementQueryDataUpdateCount()
		{
			return new StreamingQueryInfo(this.Query, LogContext, Status, QueryDataUpdateCount + 1, CreationTime);
		}

		public StreamingQueryInfo WithStatus(StreamingQueryStatus newStatus)
		{
			return new StreamingQueryInfo(this.Query, LogContext, newStatus, QueryDataUpdateCount, CreationTime);
		}
	}
}
