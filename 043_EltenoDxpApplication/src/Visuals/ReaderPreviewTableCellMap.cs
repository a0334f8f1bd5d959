/*
 * Builds a read-only grid of preview cells from a data row reader, in one of three layouts: data
 * values under name and type header rows, table-level result properties as name/value pairs, or
 * one row per reader column with one column per column property. The constructor picks the layout
 * and sets the header and frozen counts before calling the matching builder, which sizes and fills
 * a flat row-major cell array. Property filtering and display names come from a supplied registry
 * when there is one, otherwise from lazily built default maps. Callers read cells through the
 * indexer or GetCells, which never return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals
{
	#region Nested Rendering Support Classes / Interfaces

	internal sealed class ReaderPreviewTableCellMap : ITableCellMap
	{
		// Instance Members

		private readonly DataPropertyRegistry registry;
		private readonly int rowHeaderCount;
		private readonly int frozenColumnCount;
		
		private int columnCount;
		private int rowCount;
		
		/// <summary>
		/// Flat row-major store: the cell at (row, col) sits at index row * columnCount + col, so
		/// with 3 columns, row 2 column 1 is index 7.
		/// </summary>
		private ReaderPreviewTableCell[] cellMatrix;
		
		// Alternative way of mapping properties to their names. Used when no PropertyContext is available.
		private Dictionary<String, DataProperty> defaultColumnProperties;
		private Dictionary<String, DataProperty> defaultTableProperties;

		private readonly TableCellMapStyling styling;
		#region Constructors

		internal ReaderPreviewTableCellMap(DataRowReader reader, PreviewType type, DataPropertyRegistry registry, bool disableDataTypeHeader)
			: this(reader, type, registry, null, disableDataTypeHeader, new TableCellMapStyling())
		{
		}

		internal ReaderPreviewTableCellMap(DataRowReader reader, Set<DataColumnSignature> includedColumns)
			: this(reader, PreviewType.Values, null, includedColumns, false, new TableCellMapStyling())
		{
		}

		internal ReaderPreviewTableCellMap(DataRowReader reader, TableCellMapStyling styling)
			: this(reader, PreviewType.Values, null, null, false, styling)
		{
		}

		internal ReaderPreviewTableCellMap(DataRowReader reader)
			: this(reader, PreviewType.Values, null, null, false, new TableCellMapStyling())
		{
		}

		private ReaderPreviewTableCellMap()
			: this(null, PreviewType.Values, null, null, false, new TableCellMapStyling())
		{
		}

		/// <summary>
		/// Every public constructor funnels here; registry may be null, and includedColumns, when
		/// given, limits which reader columns the Values and ColumnProperties layouts use.
		/// </summary>
		private ReaderPreviewTableCellMap(DataRowReader reader, PreviewType type, DataPropertyRegistry registry, Set<DataColumnSignature> includedColumns, bool disableDataTypeHeader, TableCellMapStyling styling)
		{
			this.registry = registry;
			this.styling = styling;

			// A null reader, a reader with no columns or an empty inclusion set gives a 0 by 0
			// map, and rowHeaderCount and frozenColumnCount stay 0, so every cell lookup yields a
			// None cell.
			if (reader == null || reader.Columns.Count == 0 || (includedColumns != null && includedColumns.Count == 0))
			{
				this.columnCount = 0;
				this.rowCount = 0;
				this.cellMatrix = Array.Empty<ReaderPreviewTableCell>();
				return;
			}
			
			switch (type)
			{
				case PreviewType.Values:
					// Values layout uses two header rows (column name, then data type name) unless
					// the type row is disabled.
					rowHeaderCount = disableDataTypeHeader ? 1 : 2;
					this.frozenColumnCount = 0;
					this.BuildValuesMap(reader, includedColumns, disableDataTypeHeader);
					break;
				case PreviewType.ResultProperties:
					this.rowHeaderCount = 1;
					this.frozenColumnCount = 0;
					this.BuildResultPropertiesMap(reader);
					break;
				case PreviewType.ColumnProperties:
					this.rowHeaderCount = 1;
					// In the column-properties layout the first grid column is frozen.
					this.frozenColumnCount = 1;
					this.BuildColumnPropertiesMap(reader, includedColumns);
					break;
				default:
					throw new EnumNotImplementedException<PreviewType>(type);
			}
		}
		#endregion

		#region Statics

		/// <summary>
		/// Constructs an empty cell map (a dummy object).
		/// </summary>
		/// <returns></returns>
		public static ReaderPreviewTableCellMap CreateEmpty()
		{
			return new ReaderPreviewTableCellMap();
		}
		#endregion

		#region Interface Properties
		public Int32 RowCount
		{
			get { return this.rowCount; }
		}

		public Int32 ColumnCount
		{
			get { return this.columnCount; }
		}

		public Int32 RowHeaderCount
		{
			get { return this.rowHeaderCount; }
		}

		public Int32 FrozenColumnCount
		{
			get { return this.frozenColumnCount; }
		}

		public TableCellMapStyling Styling
		{
			get { return styling; }
		}
		#endregion

		#region ITableCellMap Members

		/// <summary>
		/// Retrieves cells of a range
		/// </summary>
		/// <returns>enumerable sequence of tuples (column, row, ReaderPreviewTableCell), 
		/// column and row being zero based column and row indices</returns>
		/// 
		public IEnumerable<Tuple<Int32, Int32, ReaderPreviewTableCell>> GetCells(CellRange cellRange)
		{
			// Walks column by column, yielding every row of one column before moving on; cells
			// outside the map come back as None cells rather than failing.
			for (int col = cellRange.FirstColumnIndex; col <= cellRange.LastColumnIndex; ++col)
			{
				for (int row = cellRange.FirstRowIndex; row <= cellRange.LastRowIndex; ++row)
				{
					yield return new Tuple<Int32, Int32, ReaderPreviewTableCell>(col, row, this[row, col]);
				}
			}
		}

		/// <summary>
		/// Takes row first, then column, the reverse of the tuple order GetCells yields.
		/// </summary>
		public ReaderPreviewTableCell this[Int32 row, Int32 col]
		{
			get { return this.GetCell(row, col); }
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Fills the cell map with property/value pairs of the result properties.
		/// </summary>
		private void BuildResultPropertiesMap(DataRowReader reader)
		{   
			// Only properties that IncludeProperty accepts get a row.
			List<String> rpProperties = new List<String>();
			foreach (String propertyName in reader.ResultProperties.PropertyNames)
			{
				if (this.IncludeProperty(DataPropertyClass.Table, propertyName))
				{
					rpProperties.Add(propertyName);
				}
			}

			// With three visible properties this gives 4 rows by 2 columns, so the array holds 8
			// cells and the data starts at index 2.
			this.rowCount = rpProperties.Count + 1; // Plus one for headers
			this.columnCount = 2; // Property name + value

			// layout data
			this.cellMatrix = new ReaderPreviewTableCell[this.rowCount * this.columnCount];
			this.cellMatrix[0] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol,
				Resources.ResultPropertiesPropertyHeader, false);
			this.cellMatrix[1] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol,
				Resources.ResultPropertiesValueHeader, false);

			int cellIndex = 2; // start after the header row
            foreach (var propertyName in rpProperties)
			{
				Object value = reader.ResultProperties.GetProperty(propertyName);

				// Write property
				this.cellMatrix[cellIndex++] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol,
					this.GetPropertyDisplayName(DataPropertyClass.Table, propertyName), false);

				// Format value into string
				String valueStr;
				// List values are joined with ", " and null items skipped, so a list of 1, null, 2
				// shows as "1, 2"; other values use ToString, and null shows as an empty string.
				IList listValue = value as IList;
				if (listValue != null)
				{
					StringBuilder s = new StringBuilder();
					bool first = true;
					foreach (object o in listValue)
					{
						if (o != null)
						{
							if (first)
							{
								first = false;
							}
							else
							{
								s.Append(", ");
							}

							s.Append(o);
						}
					}
					valueStr = s.ToString();
				}
				else
				{
					valueStr = value == null ? String.Empty : value.ToString();
				}

				this.cellMatrix[cellIndex++] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.ValueCell,
					valueStr, false);
			}
		}

		/// <summary>
		/// Fills cell map with column properties. 
		/// </summary>
		private void BuildColumnPropertiesMap(DataRowReader reader, Set<DataColumnSignature> includedColumns)
		{
			// Gathers the distinct user-visible property names across the included columns; each
			// becomes one grid column, in the order first met.
			Set<String> colProperties = new Set<String>();
			foreach (DataRowReaderColumn column in reader.Columns)
			{
				if (includedColumns == null || includedColumns.Contains(new DataColumnSignature(column)))
				{
					foreach (String propertyName in column.Properties.PropertyNames)
					{
						if (IncludeProperty(DataPropertyClass.Column, propertyName) && !colProperties.Contains(propertyName))
						{
							colProperties.Add(propertyName);
						}
					}
				}
			}

			// Grid rows are one header row plus one per counted reader column, and the property
			// count becomes the grid width.
			this.rowCount = (includedColumns != null ? includedColumns.Count : reader.Columns.Count) + 1; // Plus one for the header
			this.columnCount = colProperties.Count;

			// layout data
			this.cellMatrix = new ReaderPreviewTableCell[this.rowCount * this.columnCount];
			int cellIndex = 0;
			foreach (String propertyName in colProperties)
			{
				// Headers
				this.cellMatrix[cellIndex] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol,
					this.GetPropertyDisplayName(DataPropertyClass.Column, propertyName), false);

				// Row 0 holds the headers, so each reader column's values start at row 1 and are
				// written down the current property's grid column.
				int row = 1;
				foreach (DataRowReaderColumn column in reader.Columns)
				{
					String valueStr = String.Empty;
					// A column lacking the property, or holding null for it, gets an empty value
					// cell.
					if (column.Properties.PropertyExists(propertyName))
					{
						Object value = column.Properties.GetProperty(propertyName);
						valueStr = value == null ? String.Empty : value.ToString();
					}

					this.cellMatrix[row * this.ColumnCount + cellIndex] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.ValueCell,
						valueStr, false);
					row++;
				}

				cellIndex++;
			}
		}


		/// <summary>
		/// Fills data values
		/// </summary>
		private void BuildValuesMap(DataRowReader reader, Set<DataColumnSignature> includedColumns, bool disableDataTypeHeader)
		{
			using (Timing.BeginBlock("PivotPreviewTableCellMap.BuildValuesMap"))
			{
				int dataRowCount = 0;
				// The reader is enumerated once only to count rows, then reset so the second pass
				// can read it again from the start.
				while (reader.MoveNext())
				{
					++dataRowCount;
				}
				reader.Reset();
				this.rowCount = dataRowCount + this.rowHeaderCount;
				// The first header row starts at index 0 and the optional type row at index
				// columnCount, which is why the type header is placed one full row further on.
				this.columnCount = includedColumns != null ? includedColumns.Count : reader.Columns.Count;

				// layout data
				this.cellMatrix = new ReaderPreviewTableCell[this.rowCount * this.columnCount];
				int columnOffset = 0; 
				List<DataValueCursor<String>> cursors = new List<DataValueCursor<string>>();
				List<Boolean> isBoolColumns = new List<bool>();
                foreach (DataRowReaderColumn column in reader.Columns)
				{
					if (includedColumns == null || includedColumns.Contains(new DataColumnSignature(column)))
					{
						// Headers
						this.cellMatrix[columnOffset] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol,
							column.Name, false);
						if (!disableDataTypeHeader)
						{
							this.cellMatrix[this.columnCount + columnOffset] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol,
								column.DataType.Name, false);
						}

						// A formatter set on the column's properties wins over the data type's own
						// formatter.
						Data.Formatters.IDataFormatter formatter = column.Properties.Formatter ?? column.DataType.Formatter;
						formatter = new EmptyNullFormatterWrapper(formatter);
						// One string cursor per included column, kept in the same order as the
						// headers so that columnOffset lines up cursors, header cells and
						// isBoolColumns.
						cursors.Add(column.GetFormattedCursor(formatter));
						// The flag stored here is the column type's IsNumeric value and becomes
						// the third argument of each value cell in that column.
						isBoolColumns.Add(column.DataType.IsNumeric);
						columnOffset++;
					}
				}

				// Data rows
				int row = this.rowHeaderCount;
				// Each cursor's CurrentValue is read after the reader advances, filling the row
				// left to right starting below the header rows.
				while(reader.MoveNext())
				{   
					columnOffset = 0;
                    foreach (DataValueCursor<String> cursor in cursors)
					{
						int id = row * this.columnCount + columnOffset;
						this.cellMatrix[id] = new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.ValueCell,
							cursor.CurrentValue, isBoolColumns[columnOffset]);
						columnOffset++;
					}

					row++;
				}
			}
		}

		/// <summary>
		/// Falls back to the raw name when the property is unknown to the registry or the default
		/// maps.
		/// </summary>
		private String GetPropertyDisplayName(DataPropertyClass propertyClass, String propertyName)
		{
			if (this.registry == null)
			{
				this.BuildDefaultPropertyMaps();
				// The default maps ignore case and return the stored property's Name, so a name
				// spelled with different casing comes back in its registered spelling.
				if (propertyClass == DataPropertyClass.Column && this.defaultColumnProperties.ContainsKey(propertyName))
				{
					return defaultColumnProperties[propertyName].Name;
				}

				if (propertyClass == DataPropertyClass.Table && this.defaultTableProperties.ContainsKey(propertyName))
				{
					return defaultTableProperties[propertyName].Name;
				}
			}
			else if (this.registry.ContainsProperty(propertyClass, propertyName))
			{
				return registry.GetProperty(propertyClass, propertyName).Name;
			}

			return propertyName;
		}


		/// <summary>
		/// Runs its body only when both maps are unset, so repeated calls reuse the first build;
		/// Dictionary.Add throws if two default properties share a name ignoring case.
		/// </summary>
		private void BuildDefaultPropertyMaps()
		{
			if ((this.defaultColumnProperties == null) && (this.defaultTableProperties == null))
			{
				this.defaultColumnProperties = new Dictionary<String, DataProperty>(StringComparer.OrdinalIgnoreCase);
				foreach (DataProperty p in DataPropertyRegistry.ListDefaultColumnProperties())
				{
					this.defaultColumnProperties.Add(p.Name, p);
				}

				this.defaultTableProperties = new Dictionary<String, DataProperty>(StringComparer.OrdinalIgnoreCase);
				foreach (DataProperty p in DataPropertyRegistry.ListDefaultTableProperties())
				{
					this.defaultTableProperties.Add(p.Name, p);
				}
			}
		}

		private bool IncludeProperty(DataPropertyClass propertyClass, String propertyName)
		{
			// Lower-casing does not affect the default maps, which already ignore case, but the
			// lowered name is what the registry is queried with.
			propertyName = propertyName.ToLowerInvariant();
			if (this.registry == null)
			{
				this.BuildDefaultPropertyMaps();
				if (propertyClass == DataPropertyClass.Column && this.defaultColumnProperties.ContainsKey(propertyName))
				{
					return this.defaultColumnProperties[propertyName].IsUserVisible;
				}

				if (propertyClass == DataPropertyClass.Table && this.defaultTableProperties.ContainsKey(propertyName))
				{
					return this.defaultTableProperties[propertyName].IsUserVisible;
				}
			}
			else if (this.registry.ContainsProperty(propertyClass, propertyName))
			{
				DataProperty property = this.registry.GetProperty(propertyClass, propertyName);
				// A registry entry that resolves to null hides the property.
				if (property == null)
				{
					return false;
				}

				return property.IsUserVisible;
			}

			// Properties unknown to the registry or the default maps are shown.
			return true;
		}

		private ReaderPreviewTableCell GetCell(Int32 row, Int32 col)
		{
			// Out-of-range indices, including any lookup on an empty map, give a fresh None cell
			// instead of throwing.
			if (this.cellMatrix == null || row < 0 || col < 0 || row >= this.rowCount || col >= this.columnCount)
			{
				return new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.None, null, false);
			}

			var cell = this.cellMatrix[row * columnCount + col];
			// Slots never written by a builder also come back as None cells, so callers never
			// receive null.
			if (cell == null)
			{
				return new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.None, null, false);
			}

			return cell;
		}

		// Since we use string cursors as the data values, we need to handle empty/null
		// ourselves. I.e. empty/null should have empty string representation.
		private sealed class EmptyNullFormatterWrapper : Data.Formatters.IDataFormatter
		{
			private readonly Data.Formatters.IDataFormatter formatter;

			public EmptyNullFormatterWrapper(Data.Formatters.IDataFormatter formatter)
			{
				this.formatter = formatter;
			}

			/// <summary>
			/// Formatting, parsing and TryParse pass straight through to the wrapped formatter;
			/// only FormatInvalid changes behaviour.
			/// </summary>
			public string Format(object obj)
			{
				return formatter.Format(obj);
			}

			public string FormatInvalid(string error)
			{
				// A null or empty error text becomes an empty string without consulting the
				// wrapped formatter.
				if (string.IsNullOrEmpty(error))
				{
					return string.Empty;
				}

				return formatter.FormatInvalid(error);
			}

			public object Parse(string str)
			{
				return formatter.Parse(str);
			}

			public bool TryParse(string str, out object result)
			{
				return formatter.TryParse(str, out result);
			}
		}
		#endregion
	}

	#endregion
}
