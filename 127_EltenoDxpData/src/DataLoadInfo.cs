using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// This class wraps the methods provided by <code>LoadInfo</code> class, so they can be easily called from data domain.
	/// </summary>
	internal sealed class DataLoadInfo {
		private readonly LoadInfo loadInfo;

		internal enum InfoType {
			TotalTableLoadTime,
			EmbeddedDataLoadTime,
			DocumentLoadTime
		}

		public DataLoadInfo(LoadInfo loadInfo) {
			this.loadInfo = loadInfo;
		}

		/// <summary>
		/// The enum member's name is used as the entry name in the load report.
		/// </summary>
		internal IDisposable BeginLoadBlock(InfoType entryName) {
			return BeginLoadBlock(entryName.ToString());
		}

		internal IDisposable BeginLoadBlock(string entryName) {
			return new DisposableStopwatch(this, entryName);
		}

		/// <summary>
		/// Call with using so the time, row count and column count are recorded when the block
		/// ends.
		/// </summary>
		internal IDisposable BeginLoadTableBlock(string tableName, DataColumnProducer producer) {
			return new DisposableTableStopwatch(this, tableName, producer);
		}

		#region private classes

		/// <summary>
		/// Helper stop watch intended to be used with <code>using</code> keyword.
		/// This way the stopwatch values are set automatically when the stopwatch
		/// instance is disposed.
		/// </summary>
		private class DisposableStopwatch : IDisposable {
			private readonly DataLoadInfo parent;

			internal DisposableStopwatch(DataLoadInfo parent, string name) {
				this.parent = parent;
				Name = name;
				// Timing begins at construction, so the block covers everything up to Dispose.
				Start();
			}

			private string Name { get; set; }
			private Stopwatch Stopwatch { get; set; }

			public void Dispose() {
				Stopwatch.Stop();
				try {
					// The entry reads like "DocumentLoadTime" with "1234 ms" as its value.
					parent.loadInfo.SetDocumentLoadInfo(Name, Stopwatch.ElapsedMilliseconds + " ms");
				}
				catch (ProgressCanceledException) {
					// This exception may come from SetDocumentLoadInfo(...)
				}
			}

			private void Start() {
				Stopwatch = new Stopwatch();
				Stopwatch.Start();
			}
		}

		/// <summary>
		/// Helper stop watch intended to be used with <code>using</code> keyword.
		/// This way the stopwatch values are set automatically when the stopwatch
		/// instance is disposed. Furthermore producer provides effective way for calculating table size.
		/// </summary>
		private class DisposableTableStopwatch : IDisposable {
			private readonly DataLoadInfo parent;
			private readonly DataColumnProducer producer;

			internal DisposableTableStopwatch(DataLoadInfo parent, string name, DataColumnProducer producer) {
				this.parent = parent;
				Name = name;
				this.producer = producer;
				Start();
			}

			private string Name { get; set; }
			private Stopwatch Stopwatch { get; set; }

			/// <summary>
			/// Unlike DisposableStopwatch, a ProgressCanceledException from SetTableLoadInfo is not
			/// caught here and reaches the code that disposes this block.
			/// </summary>
			public void Dispose() {
				// The clock stops before the table size is counted, so walking the columns is not
				// part of the reported time.
				Stopwatch.Stop();
				int[] tableSize = GetTableSize();
				parent.loadInfo.SetTableLoadInfo(GetTableName(), Stopwatch.ElapsedMilliseconds.ToString() + " ms, " + tableSize[0] + " rows, " + tableSize[1] + " cols");
			}

			private void Start() {
				Stopwatch = new Stopwatch();
				Stopwatch.Start();
			}

			private string GetTableName() {
				// The result is "Name (ProducerType)" or, for a source column producer, "Name
				// (ProducerType: flow name)".
				StringBuilder tableName = new StringBuilder(Name).Append(" (").Append(producer.GetType().Name);
				Producers.SourceColumnProducer sourceColumnProducer = producer as Producers.SourceColumnProducer;
				if (null != sourceColumnProducer) {
					DataFlow dataFlow = sourceColumnProducer.DataFlow;
					tableName.Append(": ").Append(dataFlow.Name);
				}
				tableName.Append(')');
				return tableName.ToString();
			}

			private int[] GetTableSize() {
				int rowCount = -1;
				int columnCount = 0;
				// Row count comes from the first column only, so a producer with no columns
				// reports -1 rows and 0 cols.
				foreach (IDataColumn c in producer) {
					columnCount++;
					if (-1 == rowCount) {
						rowCount = c.RowValues.Count;
					}
				}
				return new int[] { rowCount, columnCount };
			}
		}
		#endregion
	}
}
