/*
 * Owns the temporary resources of one query execution against a session: a metadata-callbacks
 * builder, every callbacks object read from it, and one-row tables that carry binary blobs.
 * Dispose releases the builder and then the built callbacks. It then removes the temporary tables
 * from the session's table collection. If the session, its column manager or its table collection
 * is missing, it logs an error instead of throwing.
 */
using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	internal sealed class CxxQueryExecutionContext : IDisposable
	{
		private readonly CxxSession session;

		private bool disposed;
		private DisposeTracker disposeTracker;

		private readonly CxxMetaDataCallbacksBuilder callbacksBuilder = new CxxMetaDataCallbacksBuilder();
		private readonly List<CxxTableId> tempTables = new List<CxxTableId>();
		private readonly List<IDisposable> toDispose = new List<IDisposable>();

		private static readonly ILog Log = LogManager.GetLogger(typeof(CxxQueryExecutionContext));

		public CxxQueryExecutionContext(CxxSession session) {
			this.disposeTracker = DisposeTrackerLog<CxxQueryExecutionContext>.CreateDisposeTracker();
			this.session = session;
		}

		public CxxMetaDataCallbacksBuilder CallbacksBuilder
		{
			get
			{
				return this.callbacksBuilder;
			}
		}

		/// <summary>
		/// Each read builds a new callbacks object and registers it for disposal, so reading the
		/// property twice creates two objects.
		/// </summary>
		public CxxMetaDataCallBacks Callbacks
		{
			get
			{
				var tid = this.callbacksBuilder.Build(this.session);
				this.toDispose.Add(tid);
				return tid;
			}
		}

		/// <summary>
		/// Builds a table with one binary column and one row holding the blob, and records the
		/// table for removal on Dispose. It returns the id of that table's only column.
		/// </summary>
		public CxxColumnId AddBlobReference(byte[] blob) {
			using (var builder = new CxxTableBuilder(session)) {
				var writer = builder.GetRowValuesWriter(CxxDataType.Binary);
				writer.WriteBinary(0, blob, 0);
				// Advance(1) commits row 0 before SetEndOfStream closes the stream at one row.
				writer.Advance(1);
				writer.SetEndOfStream();
				var table = builder.BuildTable();
				this.tempTables.Add(table);
				return this.session.ColumnManager.Tables.GetFirstColumnId(table);
			}
		}

		public void Dispose() {
			if (this.disposed)
				return;
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			this.callbacksBuilder.Dispose();
			foreach (IDisposable x in this.toDispose)
				x.Dispose();
			if (this.session == null)
				Log.Error("this.session is null!");
			else if (this.session.ColumnManager == null)
				Log.Error("this.session.ColumnManager is null!");
			else if (this.session.ColumnManager.Tables == null) {
				Log.Error("this.session.ColumnManager.Tables is null!");
			} else {
				CxxTableCollection tables = this.session.ColumnManager.Tables;
				foreach (CxxTableId cxxTableId in this.tempTables)
					tables.Remove(cxxTableId);
			}
			this.disposed = true;
		}
	}
}
