using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// In- memory representation of the first max 100 rows form the Excel data source.
	/// </summary>
	internal class Excel2PreviewDataTable
	{
		/// <summary>
		/// Upper bound on rows passed to LoadPreviewTable.
		/// </summary>
		private const int maxNumPreviewRows = 100;

		private int numPreviewRows;

		private int columnCount;
		private readonly Excel2PromptModel settings;
		private readonly List<string> columnNames = new List<string>();
		private readonly List<DataType> fieldTypes = new List<DataType>();

		private readonly List<List<DataValue>> values = new List<List<DataValue>>();

		/// <summary>
		/// ExcelPreviewDataTable constructor
		/// </summary>
		/// <param name="excelSettings">Settings for the dialog</param>
		public Excel2PreviewDataTable(Excel2PromptModel excelSettings)
		{
			settings = excelSettings;
			ReadPreviewData();
		}

		/// <summary>
		/// Reads in the preview data
		/// </summary>
		private void ReadPreviewData()
		{
			// clear the wrapped table
			fieldTypes.Clear();
			values.Clear();
			columnNames.Clear();

			// The user's settings are swapped out while loading and restored at the end, so the
			// preview always shows every row and column with the settings unchanged afterwards.
			bool oldIncludeIndexValue = settings.IncludeColumnIndexProperty;
			settings.IncludeColumnIndexProperty = true;
			try
			{
				// first load the table without any rows ignored, to get the proper column indexes (we can't get the column indexes
				// out again in any other way)
				var nameMapping = new Dictionary<int, string>();
				// The first load, with maxRows 0, only gathers header names keyed by the Excel column
				// index, including names from the user's name rows.
				using (DataRowReader reader = settings.LoadPreviewTable(0))
				{
					foreach (var column in reader.Columns)
					{
						// The ColumnIndex property exists only because IncludeColumnIndexProperty was
						// forced to true above; the cast fails if it is missing.
						nameMapping[(int)column.Properties.GetProperty("ExcelDataSource.ColumnIndex")] = column.Name;
					}

					// The reader is drained before it is disposed.
					while (reader.MoveNext())
					{
					}
				}

				var columnIndices = new List<int>(settings.ExcludedColumnIndices);
				var rowIndices = new List<int>(settings.ExcludedRowIndexes);
				var nameRowIndices = new List<int>(settings.NameRows);
				int typeRowIndex = settings.TypeRowIndex;

				// Exclusions, name rows and the type row are cleared so that the second load returns
				// raw rows with every column and row in place, whose indexes line up with the ones the
				// user marks.
				settings.TypeRowIndex = -1;
				settings.ExcludedColumnIndices.Clear();
				settings.ExcludedRowIndexes.Clear();
				settings.NameRows.Clear();
				this.numPreviewRows = 0;

				try
				{
					using (DataRowReader reader = settings.LoadPreviewTable(maxNumPreviewRows))
					{
						columnCount = reader.Columns.Count;
						int i = 0;
						foreach (DataRowReaderColumn column in reader.Columns)
						{
							var columnIndex = (int)column.Properties.GetProperty("ExcelDataSource.ColumnIndex");
							string columnName;
							if (!nameMapping.TryGetValue(columnIndex, out columnName))
							{
								// A column with no name from the first load gets a default name numbered
								// from 1, so the third column becomes the default name formatted with 3.
								columnName = Localization.Format(Resources.DefaultColumnName, i + 1);
							}
							columnNames.Add(columnName);

							DataType type = column.DataType;
							this.fieldTypes.Add(type);

							i++;
						}

						while (reader.MoveNext())
						{
							var row = new List<DataValue>();
							for (int column = 0; column < columnCount; column++)
							{
								// The current value is cloned before the reader moves on, so the stored
								// copy stays fixed.
								row.Add(reader.Columns[column].Cursor.CurrentDataValue.Clone());
							}
							numPreviewRows++;
							this.values.Add(row);
						}
					}
				}
				finally
				{
					// The saved copies are added back after the cleared lists, also when the load fails.
					settings.ExcludedColumnIndices.AddRange(columnIndices);
					settings.ExcludedRowIndexes.AddRange(rowIndices);
					settings.NameRows.AddRange(nameRowIndices);
					settings.TypeRowIndex = typeRowIndex;
				}
			}
			finally
			{
				settings.IncludeColumnIndexProperty = oldIncludeIndexValue;
			}
		}

		/// <summary>
		/// Call this function when the data is changed to update the wrapped data table.
		/// </summary>
		public void Refresh()
		{
			// User types are applied to the old list, which ReadPreviewData clears and refills
			// from the reader right after.
			foreach (var entry in settings.UserDefinedColumnDataTypes)
			{
				if (entry.Key < fieldTypes.Count)
					fieldTypes[entry.Key] = entry.Value;
			}
			this.ReadPreviewData();
		}

		/// <summary>
		/// Accessor for the table's column data type.
		/// </summary>
		/// <param name="i">The index of the column.</param>
		/// <returns>The column's DataType.</returns>
		public DataType GetColumnType(int i)
		{
			return this.fieldTypes[i];
		}

		/// <summary>
		/// Accessor for the name of the table's column.
		/// </summary>
		/// <param name="i">The index of the column.</param>
		/// <returns>The name of the DataColumn.</returns>
		public string GetColumnName(int i)
		{
			return this.columnNames[i];
		}

		/// <summary>
		/// Indicates whether a table's column should be ignored when the file is being read.
		/// </summary>
		/// <param name="i">The column index of the prospective column to be checked.</param>
		/// <returns>True if the column is ignored on read.</returns>
		public bool IsIgnoredColumn(int i)
		{
			return this.settings.ExcludedColumnIndices.Contains(i);
		}

		/// <summary>
		/// Identifies what a given table's row represents.
		/// </summary>
		/// <param name="i">The row index of the prospective row to be checked.</param>
		/// <returns>An instance of the RowType enumeration.</returns>
		public RowType GetRowType(int i)
		{
			// Checks run in priority order: name row, then type row, then ignored row; a row in
			// more than one list reports the first match.
			if (settings.NameRows.Contains(i))
				return RowType.NameRow;
			else if (!settings.HasTypeRow && i == this.TypeRowIndex)
				return RowType.TypesRow;
			else if (settings.ExcludedRowIndexes.Contains(i))
				return RowType.IgnoredRow;
			return RowType.DataRow;
		}

		/// <summary>
		/// Gets the string representation of a value.
		/// </summary>
		/// <param name="row">Specifies the row.</param>
		/// <param name="column">Specifies the column.</param>
		/// <returns>Returns the string representation of the given value.</returns>
		public string GetStringRepresentation(int row, int column)
		{
			var value = this.values[row][column];
			return value.IsNullValue ? null : value.ValidValue.ToString();
		}

		/// <summary>
		/// Get a specific value from the wrapped data table.
		/// </summary>
		/// <param name="row">The row of the value to retrieve.</param>
		/// <param name="column">The column of the value to retrieve.</param>
		/// <returns>The value, represented as an object.</returns>
		public DataValue GetValue(int row, int column)
		{
			return this.values[row][column];
		}

		/// <summary>
		/// Sets the name of a table's column.
		/// </summary>
		/// <param name="i">The column index.</param>
		/// <param name="columnName">The prospective column name.</param>
		public void SetColumnName(int i, string columnName)
		{
			// no change in value.
			if (GetColumnName(i).Equals(columnName))
				return;
			// Overrides are stored by preview column index and take effect on the next load.
			if (settings.UserDefinedColumnNames.ContainsKey(i))
				settings.UserDefinedColumnNames[i] = columnName;
			else
				settings.UserDefinedColumnNames.Add(i, columnName);
		}

		/// <summary>
		/// Sets the type of a table's column.
		/// </summary>
		/// <param name="i">The column index.</param>
		/// <param name="columnType">The type that the column should be set to.</param>
		public void SetColumnType(int i, DataType columnType)
		{
			// no change in type.
			if (this.fieldTypes[i].Equals(columnType))
				return;
			if (settings.UserDefinedColumnDataTypes.ContainsKey(i))
				settings.UserDefinedColumnDataTypes[i] = columnType;
			else
				settings.UserDefinedColumnDataTypes.Add(i, columnType);
		}

		/// <summary>
		/// Marks a row as a name row for the next read.
		/// </summary>
		/// <param name="i">The row index.</param>
		public void AddNameRowIndex(int i)
		{
			// A row has a single role, so its old type, name or ignored marking is removed before
			// the new one is added.
			ClearRowType(i);
			settings.NameRows.Add(i);
		}

		/// <summary>
		/// Clears all name rows.
		/// </summary>
		public void ClearNameRowIndexes()
		{
			settings.NameRows.Clear();
		}

		public void ResetColumnTypes()
		{
			settings.UserDefinedColumnDataTypes.Clear();
		}

		/// <summary>
		/// Ignores a row for the next read.
		/// </summary>
		/// <param name="i">The row index.</param>
		public void AddIgnoreRowIndex(int i)
		{
			ClearRowType(i);
			settings.ExcludedRowIndexes.Add(i);
		}

		internal void ClearIgnoreRowIndexes()
		{
			settings.ExcludedRowIndexes.Clear();
		}

		/// <summary>
		/// Ignores a column for the next read.
		/// </summary>
		/// <param name="i">The column index to ignore.</param>
		public void AddIgnoreColumnIndex(int i)
		{
			// Columns are not deduplicated; adding an index twice counts it twice in
			// IgnoredColumnsCount.
			settings.ExcludedColumnIndices.Add(i);
		}

		internal void ClearIgnoreColumnIndexes()
		{
			settings.ExcludedColumnIndices.Clear();
		}

		/// <summary>
		/// Ignored columns count.
		/// </summary>
		public int IgnoredColumnsCount
		{
			get { return this.settings.ExcludedColumnIndices.Count; }
		}

		private void ClearRowType(int i)
		{
			// -1 means no type row.
			if (settings.TypeRowIndex == i)
				settings.TypeRowIndex = -1;
			if (settings.NameRows.Contains(i))
				settings.NameRows.Remove(i);
			if (settings.ExcludedRowIndexes.Contains(i))
				settings.ExcludedRowIndexes.Remove(i);
		}

		/// <summary>
		/// Gets or sets the index of the type row.
		/// </summary>
		/// <value>the index of the type row</value>
		public int TypeRowIndex
		{
			get { return settings.TypeRowIndex; }
			set { settings.TypeRowIndex = value; }
		}

		/// <summary>
		/// Gets the column count.
		/// </summary>
		/// <value>the column count</value>
		public int ColumnCount
		{
			get { return this.columnCount; }
		}

		/// <summary>
		/// Gets the row count.
		/// </summary>
		/// <value>the row count</value>
		public int RowCount
		{
			get { return this.numPreviewRows; }
		}
	}
}
