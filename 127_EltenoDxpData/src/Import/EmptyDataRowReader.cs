namespace Elteno.Dxp.Data.Import
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Empty dataReader
	/// </summary>
	internal sealed class EmptyDataRowReader : DataRowReader
	{
		/// <summary>
		/// Supplied by the caller so that table-level properties survive even though there are no
		/// columns or rows.
		/// </summary>
		private readonly ResultProperties resultProperties;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmptyDataRowReader"/> class
		/// </summary>
		public EmptyDataRowReader() : this(new ResultProperties())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmptyDataRowReader"/> class
		/// </summary>
		public EmptyDataRowReader(ResultProperties resultProperties)
		{
			// No check is made, so a null passed here is what GetResultPropertiesCore returns.
			this.resultProperties = resultProperties;
		}

		/// <summary>
		/// When overridden in a derived class, allows for the collection of data about each column.
		/// </summary>
		/// <returns>A collection of DataRowReaderColumns.</returns>
		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			// Reports no columns, which lets this reader stand in for a source with no schema at
			// all.
			return Array.Empty<DataRowReaderColumn>();
		}

		/// <summary>
		/// When overridden in a derived class, gets <see cref="ResultProperties"/> for the data reader.
		/// </summary>
		/// <returns>The properties associated with the reader's data.</returns>
		protected override ResultProperties GetResultPropertiesCore()
		{
			return resultProperties;
		}

		/// <summary>
		/// When overridden in a derived class, allows for processing of a new data row.
		/// </summary>
		/// <returns>True if a new data row was available to process; otherwise false.</returns>
		protected override bool MoveNextCore()
		{
			// Always false, so the first read already signals the end of the data and ResetCore
			// has nothing to undo.
			return false;
		}

		/// <summary>
		/// When overridden in a derived class, resets the reader to its initial state.
		/// </summary>
		protected override void ResetCore()
		{
		}
	}
}
