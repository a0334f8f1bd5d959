using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Used to build a rows output.
	/// </summary>
	[ApiVersion("3.1.0")]
	public sealed class RowsOutputBuilder : DataFunctionOutputBuilder
	{
		private readonly IDictionary<DataColumnSignature, DataColumnSignature> map;
		private readonly IList<DataColumnSignature> ignoredColumns;

		private DocumentNodeHandle<DataTable> dataTable;
		private string rowSourceColumn;
		private string newRowSourceValue;
		private string originalRowSourceValue;
		private bool replaceRowsWhenUpdating;
		private readonly DocumentNodeHandle<DataColumnProducer> producerToAddRowsTo;

		/// <summary>
		/// Creates a new rows output builder using default settings.
		/// </summary>
		/// <remarks>Using the output builder you can control behavior of the add rows operation</remarks>
		[ApiVersion("3.1.0")]
		public RowsOutputBuilder(DataTable dataTable)
			: this(dataTable, null, new Dictionary<DataColumnSignature, DataColumnSignature>(),
				new List<DataColumnSignature>(), string.Empty, string.Empty, null)
		{
		}

		/// <summary>
		/// Rebuilds a builder from existing add-rows settings so a function can target a given
		/// producer; ReplaceRowsWhenUpdating still starts as true.
		/// </summary>
		internal RowsOutputBuilder(DataTable dataTable, DataColumnProducer producerToAddRowsTo, AddRowsSettings settings)
			: this(dataTable, producerToAddRowsTo, settings.Map, settings.IgnoredColumns, settings.RowSourceColumnName, settings.NewRowSourceValue,
				settings.OriginalRowSourceValue)
		{
		}

		private RowsOutputBuilder(DataTable dataTable, DataColumnProducer producerToAddRowsTo,
			IDictionary<DataColumnSignature, DataColumnSignature> map, IReadOnlyList<DataColumnSignature> ignoredColumns, string rowSourceColumnName,
			string newRowSourceValue, string originalRowSourceValue)
		{
			// Only the table is checked; map and ignoredColumns must be non-null because they are
			// copied on the next lines.
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
			// Copies the map and list so later edits through Map or IgnoredColumns do not alter
			// the caller's collections.
			this.map = new Dictionary<DataColumnSignature, DataColumnSignature>(map);
			this.ignoredColumns = new List<DataColumnSignature>(ignoredColumns);

			rowSourceColumn = rowSourceColumnName;
			this.newRowSourceValue = newRowSourceValue;
			this.originalRowSourceValue = originalRowSourceValue;

			// Replacing previously added rows is the default on every construction path.
			replaceRowsWhenUpdating = true;
			// A null producer gives a handle whose Node is null, which Build passes on as "no
			// specific producer".
			this.producerToAddRowsTo = new DocumentNodeHandle<DataColumnProducer>(producerToAddRowsTo);
		}

		#region Public properties

		/// <summary>
		/// Gets or sets the target datatable.
		/// </summary>
		public DataTable DataTable
		{
			[ApiVersion("3.1.0")]
			get { return dataTable.Node; }
			[ApiVersion("3.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("dataTable", value);
				dataTable = new DocumentNodeHandle<DataTable>(value);
			}
		}

		/// <summary>
		/// Gets the mapping of columns from the data source to the data table.
		/// </summary>
		public IDictionary<DataColumnSignature, DataColumnSignature> Map
		{
			[ApiVersion("3.1.0")]
			get { return map; }
		}

		/// <summary>
		/// Gets the list of columns from the update statement that should not be added.
		/// </summary>
		public IList<DataColumnSignature> IgnoredColumns
		{
			[ApiVersion("3.1.0")]
			get { return ignoredColumns; }
		}

		/// <summary>
		/// Gets or sets the update behavior. By default, rows are replaced when being updated,
		/// when this is <code>false</code> new rows are added each time the information is updated.
		/// </summary>
		public bool ReplaceRowsWhenUpdating
		{
			[ApiVersion("3.1.0")]
			get { return replaceRowsWhenUpdating; }
			[ApiVersion("3.1.0")]
			set { replaceRowsWhenUpdating = value; }
		}

		/// <summary>
		/// Gets or sets the name of the source column where the resulting rows are added. If not
		/// present then this will not be <code>null</code> but an empty string.
		/// </summary>
		public string RowSourceColumn
		{
			[ApiVersion("3.1.0")]
			get { return rowSourceColumn; }
			[ApiVersion("3.1.0")]
			set
			{
				// Null is rejected so "no source column" is always the empty string, the value the
				// impl checks with IsNullOrEmpty.
				Robustness.ValidateArgumentNotNull("rowSourceColumn", value);
				rowSourceColumn = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the source column where the rows of the result is added.
		/// </summary>
		public string NewRowSourceValue
		{
			[ApiVersion("3.1.0")]
			get { return newRowSourceValue; }
			[ApiVersion("3.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("rowSourceColumn", value);
				newRowSourceValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the source column where the original rows of the data table are maintained.
		/// </summary>
		public string OriginalRowSourceValue
		{
			[ApiVersion("3.1.0")]
			get { return originalRowSourceValue; }
			[ApiVersion("3.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("rowSourceColumn", value);
				originalRowSourceValue = value;
			}
		}

		#endregion

		[DoNotUseOutsideAssembly]
		internal RowsOutputImpl Build()
		{
			// Also covers a table whose handle no longer resolves to a node, since DataTable reads
			// dataTable.Node.
			Robustness.Validate(DataTable != null, "A datatable must be set for the builder to be valid.");
			return new RowsOutputImpl(DataTable, Map, IgnoredColumns, RowSourceColumn,
				NewRowSourceValue, OriginalRowSourceValue, Transformations, ReplaceRowsWhenUpdating, InputToAdaptSelectionsFrom,
				producerToAddRowsTo.Node);
		}
	}
}
