using System;
using System.Diagnostics;
using System.Globalization;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	/// <summary>
	/// Watches the execution of one native query: the adapter fills in the query, its field count
	/// and the records it read, and disposing the scope logs them with the time taken.
	/// </summary>
	internal sealed class QueryExecutionMonitoredScope : IDisposable {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(QueryExecutionMonitoredScope));

		private readonly Stopwatch stopwatch = Stopwatch.StartNew();
		private bool disposed;

		/// <summary>
		/// Gets or sets the native query being run.
		/// </summary>
		public string SqlQuery { get; set; }

		/// <summary>
		/// Gets or sets the number of fields of the result.
		/// </summary>
		public int FieldCount { get; set; }

		/// <summary>
		/// Gets or sets the number of records read.
		/// </summary>
		public int RecordsReturned { get; set; }

		/// <summary>
		/// Gets the time since the scope was opened.
		/// </summary>
		public TimeSpan Elapsed => stopwatch.Elapsed;

		/// <summary>
		/// Ends the scope and logs what was run.
		/// </summary>
		public void Dispose() {
			if (disposed) {
				return;
			}

			disposed = true;
			stopwatch.Stop();
			if (Logger.IsDebugEnabled) {
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query executed in {0} ms: {1} field(s), {2} record(s). Query: {3}",
					stopwatch.ElapsedMilliseconds, FieldCount, RecordsReturned, SqlQuery);
			}
		}
	}
}
