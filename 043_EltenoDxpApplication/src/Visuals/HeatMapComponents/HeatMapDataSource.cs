/*
 * Builds a dense matrix of doubles from a heat map's plot data, with Y-axis categories as rows and
 * X-axis categories times the included measures as columns. The public constructor reads the view
 * through cursors, fills a sparse grid, compacts it to the rows and columns that occur, and
 * replaces empty cells by the chosen strategy. The result is held in a read-only pageable list
 * that HeatMapDataRowReader reads through ConnectCore. Serialization either packs the cells as
 * 8-byte doubles into an embedded resource for persistence, or stores the list and origin
 * directly.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Expressions;
using System.IO;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Matrix data source
	/// </summary>
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal sealed class HeatMapDataSource : DataSource, IDisposable
	{
		#region Constants

		// For larger heat maps ctrl-R or scroll becomes sluggish (loop over all displayed cells)
		// and saving, zooming, etc. about 50 seconds for 200MB document
		private const long MaxCells = 100000000;
		#endregion

		// Data
		private readonly int rowCount;
		private readonly int colCount;

		private readonly ColumnOrigin allDataOrigin;

		/// <summary>
		/// Stays null when the matrix would be too large, and is set to null by Dispose; IsValid
		/// reports this.
		/// </summary>
		private PageableList<double> cells;

		/// <summary>
		/// Constructs a new HeatMapDataSource from a HeatMap
		/// </summary>
		/// <param name="heatMap">the underlying heatmap to read data from</param>
		/// <param name="emptyValueReplacement">specify how to replace empty values.</param>
		public HeatMapDataSource(HeatMap heatMap, HeatMapEmptyValueReplacement emptyValueReplacement)
		{
			Robustness.ValidateArgumentNotNull("heatMap", heatMap);
			Robustness.ValidateArgumentNotNull("emptyValueReplacement", emptyValueReplacement);

			// Capacity is the number of all measures and Count the number that are included; both
			// feed the column arithmetic below.
			IndexSet included = heatMap.ComputeIncludedMeasures();

			int totalMeasureCount = included.Capacity;
			int includedMeasureCount = included.Count;

			// A matrix over MaxCells leaves zero rows and columns and no cells; allDataOrigin is
			// then never assigned.
			if (IsTooLarge(heatMap, included))
			{
				this.rowCount = 0;
				this.colCount = 0;
				this.cells = null;
				return;
			}

			DataRowCursorBuilder builder = new DataRowCursorBuilder(heatMap.PlotDataModel.View);
			List<ExpressionCursor<double>> measureCursors = new List<ExpressionCursor<double>>();

			IDataRowCompatibleCursor<int> xCursor = ((CategoryMapper)heatMap.XAxis.RawRowMapper).CreateCategoryIndicesCursor(builder);
			IDataRowCompatibleCursor<int> yCursor = ((CategoryMapper)heatMap.YAxis.RawRowMapper).CreateCategoryIndicesCursor(builder);

			ImmutableListBuilder<ColumnOrigin> measureOriginBuilder = new ImmutableListBuilder<ColumnOrigin>();
			int index = 0;

			// index follows every measure expression in axis order, so included[index] matches the
			// right measure even when the view has no column for an earlier one.
			foreach (AxisExpressionParsed measure in heatMap.MeasureAxis.PlotExpression.AxisExpressions)
			{
				string displayName = measure.GetDisplayName(null, false, false, null);
				string plotViewColumnName = heatMap.PlotDataModel.GetPlotViewColumnNameFromDisplayName(displayName);
				IDataColumn plotViewDataColumn;

				if (heatMap.PlotDataModel.View.TryGetColumn(plotViewColumnName, out plotViewDataColumn) && included[index])
				{
					ExpressionCursor<double> measureCursor = builder.CreateNumeric(DataColumn.GetImplementationColumn(plotViewDataColumn));
					measureCursors.Add(measureCursor);
					measureOriginBuilder.Add(measureCursor.Origin);
				}
				index++;
			}

			// Every reader column reports this combined origin of the measures that got a cursor.
			this.allDataOrigin = ColumnOrigin.Combine(new[] { measureOriginBuilder.Build() });

			// Calculate number of rows and columns of the heat map...
			this.rowCount = ((CategoryMapper)heatMap.YAxis.RawRowMapper).FilteredLeafNodes.Count;
			// The X leaves hold every measure per category, so the count is scaled to the included
			// ones: 12 leaves for 4 categories and 3 measures, with 2 included, give 12 * 2 / 3 =
			// 8 columns.
			this.colCount = ((CategoryMapper)heatMap.XAxis.RawRowMapper).FilteredLeafNodes.Count * includedMeasureCount / totalMeasureCount;

			// These span the full numeric ranges of the category mappers (width + 1) and size the
			// sparse grid that FillMatrix later compacts to the filtered rowCount by colCount.
			int crossRowCount = (int) heatMap.YAxis.RawRowMapper.NumericRange.Width + 1;
			int crossColCount = (int) (heatMap.XAxis.RawRowMapper.NumericRange.Width + 1) * includedMeasureCount / totalMeasureCount;

			// Load data...
			using (DataRowCursor2 rowCursor = builder.Build())
			{
				DeterminateProgressFormatter progressFormatter = new SimpleDeterminateProgressFormatter(Resources.HeatMapDataSource_ProgressDescription);
				// The total is computed in long so that large row and column counts do not
				// overflow; FillMatrix runs while the row cursor is still open in the using block.
				ProgressService.CurrentProgress.ExecuteSubtask(Resources.HeatMapDataSource_AllocatingCells_Title,
					(long)rowCount * (long)colCount, progressFormatter,
					() => this.FillMatrix(rowCursor, xCursor, yCursor, measureCursors, emptyValueReplacement, crossRowCount, crossColCount, totalMeasureCount));
			}

		}

		/// <summary>
		/// Reads the same keys that GetObjectData writes; a persisted matrix gets a new persistence
		/// source origin, because the measure origins are not stored in that mode.
		/// </summary>
		private HeatMapDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.rowCount = info.GetInt32("RowCount");
			this.colCount = info.GetInt32("ColCount");

			if (context.State == StreamingContextStates.Persistence)
			{
				this.UnpackMatrix((EmbeddedResource)info.GetValue("Cells", typeof(EmbeddedResource)));
				this.allDataOrigin = ColumnOrigin.SourceColumn("HeatMapDataSource.AllData", string.Empty, DataOrigin.Persistence);
			}
			else
			{
				this.cells = (PageableList<double>)info.GetValue("Cells", typeof(PageableList<double>));
				this.allDataOrigin = info.GetValue<ColumnOrigin>("allDataOrigin");
			}
		}

		#region DataSource
		/// <inheritdoc />
		public override bool IsLinkable
		{
			get
			{
				return false;
			}
		}
		#endregion


		#region Public properties

		public bool IsValid
		{
			get
			{
				return this.cells != null;
			}
		}

		/// <summary>
		/// Row-major order: the cell at row r and column c is at r * ColumnCount + c.
		/// </summary>
		public IList<double> CellValues
		{
			get
			{
				return this.cells;
			}
		}

		/// <summary>
		/// Gets the amount of rows in this matrix.
		/// </summary>
		/// <value>The row count.</value>
		public int RowCount
		{
			get { return this.rowCount; }
		}

		/// <summary>
		/// Gets the amount of columns in this matrix.
		/// </summary>
		/// <value>The column count.</value>
		public int ColumnCount
		{
			get { return this.colCount; }
		}

		public ColumnOrigin AllDataOrigin
		{
			get { return this.allDataOrigin; }
		}
		#endregion

		#region Public / Internal
		/// <summary>
		/// This source only reuses existing column origins, so it always throws.
		/// </summary>
		internal override DataOrigin CreateOrigin()
		{
			throw ExceptionHelper.InvalidOperation("Does not create new column origins so no new dataorigin needed or possible");
		}

		/// <summary>
		/// Calculating whether the heatmap would be larger than max cells
		/// </summary>
		public static bool IsTooLarge(HeatMap heatMap, IndexSet includedMeasures)
		{
			int totalMeasureCount = includedMeasures.Capacity;
			int includedMeasureCount = includedMeasures.Count;

			int crossRowCount = (int) heatMap.YAxis.RawRowMapper.NumericRange.Width + 1;
			// Repeats the constructor's cross-size arithmetic, so the same heat map is judged the
			// same way in both places.
			int crossColCount = (int) (heatMap.XAxis.RawRowMapper.NumericRange.Width + 1) * includedMeasureCount / totalMeasureCount;

			// The product is taken in long: 20001 rows times 5000 columns is 100005000, which
			// exceeds MaxCells.
			if ((long) crossRowCount * (long) crossColCount > MaxCells)
			{
				return true;
			}
			return false;
		}

		#region Dispose

		/// <summary>
		/// Disposes this instance of the HeatMapDataSource class
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Serialization
		/// <inheritdoc />
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("RowCount", this.rowCount);
			info.AddValue("ColCount", this.colCount);

			// Persistence writes the cells as a packed resource and no origin; every other context
			// stores the list and the origin as objects.
			if (context.State == StreamingContextStates.Persistence)
			{
				EmbeddedResource resource = this.PackMatrix();
				info.AddValue("Cells", resource, typeof(EmbeddedResource));
			}
			else
			{
				info.AddValue("Cells", this.cells, typeof(PageableList<double>));
				info.AddValue("allDataOrigin", this.allDataOrigin);
			}
		}
		#endregion
		#endregion // Public

		#region Interpolation

		/// <summary>
		/// Performs a linear interpolation of the values 
		/// </summary>
		internal static double?[] PerformRowInterpolation(double?[] row)
		{
			// Fills nulls in place: leading nulls take the first value, trailing nulls the last,
			// and inner gaps are linear. For example [null, 2, null, null, 8, null] becomes [2, 2,
			// 4, 6, 8, 8]; a row of only nulls becomes all 0.0. The row must not be empty.
			int lastNonNullValueIndex = 0;

			if (row[0] == null)
			{
				double? value = null;
				while (value == null)
				{
					if (lastNonNullValueIndex == row.Length - 1) //entire row is null
					{
						value = 0.0;
					}
					else
					{
						value = row[++lastNonNullValueIndex];
					}
				}
				//set all the null values in the beginning to be equal to the first non-null value.
				for (int i = 0; i <= lastNonNullValueIndex; i++)
				{
					row[i] = (double)value;
				}
			}

			// After this block lastValue is the index of the last non-null value, which bounds the
			// interpolation loop.
			int lastValue = row.Length - 1;
			if (row[lastValue] == null)
			{
				double? value = null;
				while (value == null)
				{
					// This stops, because after the leading step row[0] holds a value.
					value = row[--lastValue];
				}
				//set all the null values at the end to be equal to the last nonnull value.
				for (int i = lastValue; i < row.Length; i++)
				{
					row[i] = (double)value;
				}
			}

			//start inpterpolating null values
			for (int i = lastNonNullValueIndex; i < lastValue; i++)
			{
				if (row[i] == null)
				{
					int valuesAhead = 0;
					double? endValue = null;
					while (endValue ==null)
					{
						// Searches forward for the end of the gap; the end exists, since every
						// position from lastValue on is filled.
						endValue = row[i + ++valuesAhead];
					}

					double startValue = (double)row[i - 1];
					double endingValue = (double)row[i + valuesAhead];

					// Together with the sign flip this equals (end - start) / (gap length + 1);
					// for 2 to 8 over a gap of 2, the step is 2.
					double delta = Math.Abs(endingValue - startValue) / (valuesAhead + 1);
					delta = endingValue > startValue ? delta : -delta;
					for (int j = i; j < i + valuesAhead; j++)
					{
						row[j] = startValue + (delta * (j - i + 1));
					}

					// Skips the filled gap; the loop's own increment moves past its last cell.
					i += valuesAhead - 1;
				}
			}
			return row;
		}

		#endregion

		#region Overridden methods
		/// <inheritdoc />
		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			return DataSourceNode.Create("DataFunction.svg", this.DocumentTitle);
		}

		/// <inheritdoc />
		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			return DataSourceConnection.CreateConnection2(
					this,
					this.CreateReader,
					serviceProvider);
		}
		#endregion

		#region Private/Internal

		/// <summary>
		/// Averages only the non-null cells and returns 0.0 when none are present.
		/// </summary>
		private static double ComputeRowAverage(double?[] rowData)
		{
			double totalRowValue = 0;
			int valueCount = 0;
			foreach (var cellValue in rowData)
			{
				if (cellValue != null)
				{
					totalRowValue += (double)cellValue;
					valueCount++;
				}
			}

			if (valueCount > 0)
			{
				return totalRowValue / valueCount;
			}
			return 0.0;
		}

		/// <summary>
		/// Each connection gets a new reader with its own row position over the same cells.
		/// </summary>
		private DataRowReader CreateReader(IServiceProvider serviceProvider)
		{
			return new HeatMapDataRowReader(this);
		}

		/// <summary>
		/// Works in two phases: data rows are written into a crossRowCount by crossColCount grid
		/// addressed by raw category indices, with the used rows and columns marked; that grid is
		/// then compacted to rowCount by colCount and its empty cells are replaced.
		/// </summary>
		private void FillMatrix(DataRowCursor2 rowCursor,IDataRowCompatibleCursor<int> xCursor, IDataRowCompatibleCursor<int> yCursor, IList<ExpressionCursor<double>> doubleCursors,
			HeatMapEmptyValueReplacement emptyValueReplacement, int crossRowCount, int crossColCount, int totalMeasureCount)
		{
			IndexSet rows = new IndexSet(crossRowCount);
			IndexSet columns = new IndexSet(crossColCount);
			ChunkedArray<double?> interimCellValues = new ChunkedArray<double?>(0, crossRowCount * crossColCount);

			// Fill cells with own data...
			while (rowCursor.MoveNext())
			{
				int column = xCursor.CurrentValue;
				int row = yCursor.CurrentValue;
				rows[row] = true;
				for (int i = 0; i < doubleCursors.Count; i++)
				{
					// Moves the X index to the start of its category group and places the included
					// measures side by side: with 3 measures of which 2 are included, X index 7 is
					// in group 2 and maps to columns 4 and 5.
					int c = column / totalMeasureCount * doubleCursors.Count + i;
					columns[c] = true;
					int index = row * crossColCount + c;
					if (doubleCursors[i].IsCurrentValueValid)
					{
						double v = doubleCursors[i].CurrentValue;
						interimCellValues[index] = v;
					}
					else
					{
						interimCellValues[index] = null;
					}
				}

				// Reports progress in steps of colCount, matching the rowCount * colCount total
				// given to the subtask.
				ProgressService.CurrentProgress.TryReportProgress(this.colCount);
			}

			// Create the output PageableArray from the partially sparse values in interimCellValues
			ChunkedArray<double?> rawCellValues = new ChunkedArray<double?>(0, rowCount * colCount);

			ChunkedArray<double> rowValuesSum = new ChunkedArray<double>(0, colCount);
			ChunkedArray<int> rowValuesCount = new ChunkedArray<int>(0, colCount);

			// Copies only the marked rows and columns, in the order the index sets enumerate them,
			// so their counts must match rowCount and colCount.
			int newRow = 0;
			foreach (int row in rows)
			{
				int copyColumn = 0;
				foreach (int column in columns)
				{
					int oldIndex = row * crossColCount + column;
					int newIndex = newRow * this.colCount + copyColumn;

					double? val = interimCellValues[oldIndex];
					if (val != null)
					{
						rawCellValues[newIndex] = val;
						// Despite their names, these totals are kept per column; the column
						// average strategy reads them.
						rowValuesSum[copyColumn] += (double)val;
						rowValuesCount[copyColumn] += 1;
					}
					else
					{
						rawCellValues[newIndex] = null;
					}

					copyColumn++;
				}
				newRow++;
			}

			ChunkedArray<double> finalCellValues = new ChunkedArray<double>(0, rowCount * colCount);

			// The replacement type decides how each null cell is filled; non-null cells are copied
			// unchanged in every strategy.
			if (emptyValueReplacement is HeatMapEmptyValueReplacementConstant)
			{
				HeatMapEmptyValueReplacementConstant typedReplacement = (HeatMapEmptyValueReplacementConstant)emptyValueReplacement;
				for (int index = 0; index < rowCount * colCount; index++)
				{
					double? res = rawCellValues[index];
					finalCellValues[index] = res == null ? typedReplacement.Value : (double)res;
				}
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementColumnAverage)
			{
				ChunkedArray<double> avgRowValues = new ChunkedArray<double>(0, colCount);
				for (int i = 0; i < colCount; i++)
				{
					if (rowValuesCount[i] > 0)
					{
						avgRowValues[i] = rowValuesSum[i] / rowValuesCount[i];
					}
					else
					{
						avgRowValues[i] = 0;
					}
				}

				for (int index = 0; index < rowCount * colCount; index++)
				{
					double? res = rawCellValues[index];
					if (res == null)
					{
						// The column comes from the flat index: with 6 columns, index 14 is column
						// 2.
						int column = index % colCount;
						double val = avgRowValues[column];
						finalCellValues[index] = val;
					}
					else
					{
						finalCellValues[index] = (double)res;
					}
				}
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementRowAverage)
			{
				// One buffer is reused for every row, since ComputeRowAverage only reads it.
				double?[] rowdata = new double?[this.colCount];
				for (int currentRow = 0; currentRow < rowCount; currentRow++)
				{
					int rowOffset = colCount * currentRow;
					for (int i = 0; i < colCount; i++)
					{
						rowdata[i] = rawCellValues[rowOffset + i];
					}
					double rowAverage = ComputeRowAverage(rowdata);

					for (int i = 0; i < colCount; i++)
					{
						if (rawCellValues[rowOffset + i] == null)
						{
							finalCellValues[rowOffset + i] = rowAverage;
						}
						else
						{
							finalCellValues[rowOffset + i] = (double)rawCellValues[rowOffset + i];
						}
					}
				}
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementRowInterpolation)
			{
				for (int currentRow = 0; currentRow < rowCount; currentRow++)
				{
					int rowOffset = currentRow * colCount;
					// A new array is made for each row, because PerformRowInterpolation overwrites
					// its input.
					double?[] origrow = new double?[this.colCount];
					for (int i = 0; i < colCount; i++)
					{
						origrow[i] = rawCellValues[rowOffset + i];
					}

					double?[] newrow = HeatMapDataSource.PerformRowInterpolation(origrow);

					for (int i = 0; i < colCount; i++)
					{
						finalCellValues[rowOffset + i] = (double)newrow[i];
					}
				}
			}

			PageableListSettings settings = new PageableListSettings();
			// Replacement is enabled and the list is then locked, so the finished matrix cannot be
			// changed through CellValues.
			settings.CanReplaceValue = true;
			this.cells = new PageableList<double>(settings, finalCellValues);
			this.cells.SetReadOnly();
		}

		/// <summary>
		/// Reads 8 bytes per cell until the stream ends and appends each decoded double, so cells
		/// come back in the row-major order PackMatrix wrote.
		/// </summary>
		private void UnpackMatrix(EmbeddedResource embeddedResource)
		{
			PageableListSettings settings = new PageableListSettings();
			settings.CanReplaceValue = true;
			this.cells = new PageableList<double>(settings);

			using (Stream resourceStream = embeddedResource.OpenRead())
			{
				int index = 0;
				byte[] buffer = new byte[8];
				DeterminateProgressFormatter progressFormatter = new SimpleDeterminateProgressFormatter(Resources.HeatMapDataSource_ProgressDescription);
				ProgressService.CurrentProgress.ExecuteSubtask(Resources.HeatMapDataSource_UnpackingCells_Title,
					(long) rowCount * (long) colCount, progressFormatter, delegate
					{
						while (resourceStream.Read(buffer, 0, 8) > 0)
						{
							// The converter advances index, so it is reset before each value is
							// decoded from the start of the buffer.
							index = 0;
							double result = 0.0;
							ByteArrayConverter.FromByteArray(buffer, out result, ref index);
							this.cells.Add(result);
							ProgressService.CurrentProgress.TryReportProgress();
						}
					});

				this.cells.SetReadOnly();
			}
		}

		/// <summary>
		/// Writes every cell as 8 bytes in CellValues order into a new embedded resource and closes
		/// the stream once the subtask finishes.
		/// </summary>
		private EmbeddedResource PackMatrix()
		{
			EmbeddedResource embeddedResource = new EmbeddedResource("cellValues");
			byte[] buffer = new byte[8];
			int index = 0;
			Stream resourceStream = embeddedResource.OpenWrite();
			DeterminateProgressFormatter progressFormatter = new SimpleDeterminateProgressFormatter(Resources.HeatMapDataSource_ProgressDescription);
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.HeatMapDataSource_PackingCells_Title,
				(long) rowCount*(long) colCount, progressFormatter, delegate
				{
					foreach (double value in this.CellValues)
					{
						index = 0;
						ByteArrayConverter.ToByteArrayDouble(value, buffer, ref index);
						resourceStream.Write(buffer, 0, 8);
						ProgressService.CurrentProgress.TryReportProgress();
					}
				});

			resourceStream.Close();

			return embeddedResource;
		}

		/// <summary>
		/// Disposes the cells and clears the field, so IsValid becomes false and later calls do
		/// nothing more.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.cells != null)
				{
					this.cells.Dispose();
					this.cells = null;
				}
			}
		}

		#endregion
	}
}
