using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Numbers the data views a cross table reads its cells from, so that a cell of the cell
	/// matrix can name its view in one byte. Index 0 is the plot view; 1, 2 and 3 are the row,
	/// column and grand grand total views; subtotal level i has the index 4 + 2i and its grand
	/// subtotal 5 + 2i. These indices name the totals calculated from the underlying rows; the
	/// same totals calculated as the sum of the cell values have the index plus
	/// <see cref="SumOfCellValuesOffset"/>, and their views the prefix "SumOfCellValues".
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CrossTableDataViewMap
	{
		private const byte PlotViewIndex = 0;
		private const byte RowGrandTotalViewIndex = 1;
		private const byte ColGrandTotalViewIndex = 2;
		private const byte GrandGrandTotalViewIndex = 3;
		private const byte FirstSubtotalViewIndex = 4;
		private const byte SumOfCellValuesOffset = 128;
		private const string SumOfCellValuesPrefix = "SumOfCellValues";

		private readonly List<int> underlyingRowValuesParts = new List<int>();
		private readonly List<int> sumOfCellValuesParts = new List<int>();

		/// <summary>
		/// Sorts the measures of the plot by how their totals are calculated.
		/// </summary>
		internal CrossTableDataViewMap(CrossTablePlot plot)
		{
			var expressions = plot.MeasureAxis.PlotExpression.AxisExpressions;
			for (int i = 0; i < expressions.Count; i++)
			{
				var categoryKey = new CategoryKey(expressions[i].GetDisplayName());
				if (plot.Totals.IndexedTotalsCalculationMode[categoryKey] == CrossTableTotals.CalculationMode.SumOfCellValues)
				{
					sumOfCellValuesParts.Add(i);
				}
				else
				{
					underlyingRowValuesParts.Add(i);
				}
			}
		}

		/// <summary>
		/// Gets the indices of the measures whose totals are calculated in <paramref name="calculationMode"/>.
		/// </summary>
		internal List<int> GetExpressionPartIndeces(CrossTableTotals.CalculationMode calculationMode)
		{
			return calculationMode == CrossTableTotals.CalculationMode.SumOfCellValues ? sumOfCellValuesParts : underlyingRowValuesParts;
		}

		/// <summary>
		/// Gets the view with the index, or null when the plot has no such view.
		/// </summary>
		internal DataView2 GetDataView(CrossTablePlot plot, int dataViewIndex)
		{
			if (dataViewIndex == PlotViewIndex)
			{
				return plot.PlotDataModel.View;
			}

			return plot.PlotDataModel.GetGrandTotalView(GetTotalsDataViewName(dataViewIndex));
		}

		/// <summary>
		/// Gets the name of the totals view with the index, as the plot configures it.
		/// </summary>
		internal string GetTotalsDataViewName(int dataViewIndex)
		{
			int index = dataViewIndex % SumOfCellValuesOffset;
			string name;
			switch (index)
			{
				case RowGrandTotalViewIndex:
					name = "Rows";
					break;
				case ColGrandTotalViewIndex:
					name = "Columns";
					break;
				case GrandGrandTotalViewIndex:
					name = "Grand";
					break;
				default:
					int level = (index - FirstSubtotalViewIndex) / 2;
					name = ((index - FirstSubtotalViewIndex) % 2 == 0 ? "Level_" : "GrandLevel_") + level;
					break;
			}

			return dataViewIndex >= SumOfCellValuesOffset ? SumOfCellValuesPrefix + name : name;
		}

		/// <summary>
		/// Gets how the totals of the view with the index are calculated.
		/// </summary>
		internal CrossTableTotals.CalculationMode GetTotalsCalculationMode(int dataViewIndex)
		{
			return dataViewIndex >= SumOfCellValuesOffset ? CrossTableTotals.CalculationMode.SumOfCellValues : CrossTableTotals.CalculationMode.UnderlyingRowValues;
		}

		/// <summary>
		/// Whether the index names a totals view rather than the plot view.
		/// </summary>
		internal bool IsTotalsViewIndex(int dataViewIndex)
		{
			return dataViewIndex % SumOfCellValuesOffset != PlotViewIndex;
		}

		/// <summary>
		/// Whether the index names a subtotal or grand subtotal view.
		/// </summary>
		internal bool IsSubtotalsViewIndex(int dataViewIndex)
		{
			return dataViewIndex % SumOfCellValuesOffset >= FirstSubtotalViewIndex;
		}

		/// <summary>
		/// Gets the index of the same totals calculated as the sum of the cell values.
		/// </summary>
		internal byte GetUseSumOfCellValuesDataViewIndex(byte dataViewIndex)
		{
			return (byte)(dataViewIndex % SumOfCellValuesOffset + SumOfCellValuesOffset);
		}

		internal byte GetRowGrandTotalViewIndex(CrossTableTotals.CalculationMode calculationMode)
		{
			return WithMode(RowGrandTotalViewIndex, calculationMode);
		}

		internal byte GetColGrandTotalViewIndex(CrossTableTotals.CalculationMode calculationMode)
		{
			return WithMode(ColGrandTotalViewIndex, calculationMode);
		}

		internal byte GetGrandGrandTotalViewIndex(CrossTableTotals.CalculationMode calculationMode)
		{
			return WithMode(GrandGrandTotalViewIndex, calculationMode);
		}

		/// <summary>
		/// Gets the index of the subtotal view of row level <paramref name="subtotalLevel"/>.
		/// </summary>
		internal byte SubtotalsDataViewIndex(int subtotalLevel, CrossTableTotals.CalculationMode calculationMode)
		{
			return WithMode((byte)(FirstSubtotalViewIndex + 2 * subtotalLevel), calculationMode);
		}

		/// <summary>
		/// Gets the index of the grand subtotal view (across all columns) of row level
		/// <paramref name="subtotalLevel"/>.
		/// </summary>
		internal byte GrandSubtotalsDataViewIndex(int subtotalLevel, CrossTableTotals.CalculationMode calculationMode)
		{
			return WithMode((byte)(FirstSubtotalViewIndex + 2 * subtotalLevel + 1), calculationMode);
		}

		private static byte WithMode(byte index, CrossTableTotals.CalculationMode calculationMode)
		{
			return calculationMode == CrossTableTotals.CalculationMode.SumOfCellValues ? (byte)(index + SumOfCellValuesOffset) : index;
		}
	}
}
