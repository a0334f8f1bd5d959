using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Export {

	/// <summary>
	/// Abstract class for implementations of data writers.
	/// </summary>
	[ApiVersion("2.0")]
	[ApiExtendable]
	public abstract class DataWriter {

		/// <summary>
		/// Initializes a new instance of the <see cref="DataWriter"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		protected DataWriter() {
		}


		/// <summary>
		/// Gets a boolean indicating if the data writer implementation can be used to export from a <see cref="DataRowReader"/>.
		/// </summary>
		public bool CanWriteFromReader {
			// Subclasses that override the reader-based WriteCore must also override
			// CanWriteFromReaderCore to return true. Otherwise the public reader overloads throw
			// NotSupportedException before WriteCore is reached.
			[ApiVersion("2.2.0")]
			get { return CanWriteFromReaderCore(); }
		}


		/// <summary>
		/// Writers whose MaxRows or MaxColumns are finite report true here, as ExcelDataWriter
		/// does.
		/// </summary>
		internal virtual bool HasLimitations { get { return false; } }


		/// <summary>
		/// Writes data from the provided <see cref="DataTable"/>
		/// until a row index not present in the provided collection is reached.
		/// The writer will reset its internal state at the end of this method.
		/// </summary>
		/// <param name="stream">A stream to write the data to.</param>
		/// <param name="dataTable">The data table.</param>
		/// <param name="rowIndexes">An enumerable of row indexes to export.</param>
		/// <param name="columnNames">An enumerable of the names of the columns to write.</param>
		/// <exception cref="NotSupportedException">Thrown if the method is not supported by the file format.</exception>
		/// <exception cref="IOException">Thrown if an issue occurs while accessing the given output stream.</exception>
		/// <exception cref="ArgumentException">Thrown if an issue occurs with an argument passed to the method.</exception>
		/// <exception cref="DataException">Thrown if an issue occurs when reading or writing data in the format.</exception>
		[ApiVersion("2.0")]
		public void Write(Stream stream, DataTable dataTable, IEnumerable<int> rowIndexes, IEnumerable<string> columnNames) {

			Robustness.ValidateArgumentNotNull("stream", stream);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
			Robustness.ValidateArgumentNotNull("columnNames", columnNames);

			WriteCore(stream, dataTable, rowIndexes, columnNames);
		}

		/// <summary>
		/// Writes data from the provided <see cref="DataRowReader"/>
		/// until the reader does not have any more rows.
		/// The writer will reset its internal state at the end of this method.
		/// </summary>
		/// <param name="stream">A stream to write the data to.</param>
		/// <param name="dataRowReader">The reader from where to read data.</param>
		/// <exception cref="NotSupportedException">Thrown if the data writer implementation does not support <see cref="DataRowReader"/> as input.</exception>
		/// <exception cref="IOException">Thrown if an issue occurs while accessing the given output stream.</exception>
		/// <exception cref="ArgumentException">Thrown if an issue occurs with an argument passed to the method.</exception>
		/// <exception cref="DataException">Thrown if an issue occurs when reading or writing data in the format.</exception>
		[ApiVersion("2.2.0")]
		public void Write(Stream stream, DataRowReader dataRowReader) {
			Robustness.ValidateArgumentNotNull("stream", stream);
			Robustness.ValidateArgumentNotNull("dataRowReader", dataRowReader);

			// Passes the reader's own column collection, so every reader column is written.
			// Arguments are validated again in the three-argument overload.
			Write(stream, dataRowReader, dataRowReader.Columns);
		}

		/// <summary>
		/// Writes data from the provided <see cref="DataRowReader"/>
		/// until the reader does not have any more rows.
		/// The writer will reset its internal state at the end of this method.
		/// </summary>
		/// <param name="stream">A stream to write the data to.</param>
		/// <param name="dataRowReader">The reader from where to read data.</param>
		/// <param name="columns">An enumerable of the columns to include in the write.</param>
		/// <exception cref="NotSupportedException">Thrown if the data writer implementation does not support <see cref="DataRowReader"/> as input.</exception>
		/// <exception cref="IOException">Thrown if an issue occurs while accessing the given output stream.</exception>
		/// <exception cref="ArgumentException">Thrown if an issue occurs with an argument passed to the method.</exception>
		/// <exception cref="DataException">Thrown if an issue occurs when reading or writing data in the format.</exception>
		[ApiVersion("2.2.0")]
		public void Write(Stream stream, DataRowReader dataRowReader, DataRowReaderColumnCollection columns) {
			Robustness.ValidateArgumentNotNull("stream", stream);
			Robustness.ValidateArgumentNotNull("dataRowReader", dataRowReader);
			Robustness.ValidateArgumentNotNull("columns", columns);

			// Checked after the null checks, so a null argument raises ArgumentException even on a
			// writer that cannot read from a reader.
			if (!CanWriteFromReader)
				throw ExceptionHelper.NotSupported("This data writer does not support a data row reader as input.");

			WriteCore(stream, dataRowReader, columns);
		}

		/// <summary>
		/// This overload does no argument validation. dataTable must be non-null because both
		/// branches dereference it. A null selection falls back to an IndexSet sized by the table's
		/// row count.
		/// </summary>
		internal void Write(Stream stream, DataTable dataTable, Selection selection, IEnumerable<string> columnNames) {
			IndexSet indexSet = selection != null ? selection.GetIndexSet(dataTable) : new IndexSet(dataTable.RowCount, false);
			WriteCore(stream, dataTable, indexSet, columnNames);
		}


		[ApiVersion("2.0")]
		protected abstract void WriteCore(Stream stream, DataTable dataTable, IEnumerable<int> rowIndexes, IEnumerable<string> columnNames);

		[ApiVersion("2.2.0")]
		protected virtual bool CanWriteFromReaderCore() {
			return false;
		}

		/// <summary>
		/// Writes data from the provided <see cref="DataRowReader"/>
		/// until the reader does not have any more rows. Only columns
		/// that are present in the list are written.
		/// The writer will reset its internal state at the end of this method.
		/// </summary>
		/// <param name="stream">The stream to write to.</param>
		/// <param name="dataRowReader">The reader from where to read data.</param>
		/// <param name="columns">An enumerable of the columns to include in the write.</param>
		[ApiVersion("2.2.0")]
		protected virtual void WriteCore(Stream stream, DataRowReader dataRowReader, DataRowReaderColumnCollection columns) {
			// Reached only when a subclass returns true from CanWriteFromReaderCore without
			// overriding this method.
			throw ExceptionHelper.NotSupported("Not supported.");
		}
		
		internal bool IncludeMetadata {
			get { return includeMetadata; }
			set { includeMetadata = value; }
		}
		bool includeMetadata = true;

		/// <summary>
		/// int.MaxValue stands for no limit. Writers compare their running column count against
		/// this value and stop once it is reached.
		/// </summary>
		internal virtual int MaxColumns {
			get {
				// unlimited
				return int.MaxValue;
			}
		}

		internal virtual int MaxRows {
			get {
				// unlimited
				return int.MaxValue;
			}
		}

		#region RowEnumerators

		[DoNotUseOutsideAssembly]
		internal abstract class RowEnumerator {
			public abstract bool MoveNext();
		}

		[DoNotUseOutsideAssembly]
		internal class DataRowReaderRowEnumerator : RowEnumerator {

			readonly DataRowReader reader;

			/// <summary>
			/// The wrapper does not dispose the reader; its lifetime stays with the caller.
			/// </summary>
			public DataRowReaderRowEnumerator(DataRowReader reader) {
				this.reader = reader;
			}

			public override bool MoveNext() {
				return reader.MoveNext();
			}
		}

		[DoNotUseOutsideAssembly]
		internal class DataRowCursorRowEnumerator : RowEnumerator {

			readonly DataRowCursor2 rowCursor;

			/// <summary>
			/// The cursor is not disposed here. ExcelDataWriter disposes it in a using block around
			/// the write.
			/// </summary>
			public DataRowCursorRowEnumerator(DataRowCursor2 rowCursor) {
				this.rowCursor = rowCursor;
			}

			public override bool MoveNext() {
				return rowCursor.MoveNext();
			}
		}

		#endregion
	}
}
