/*
 * Translates a row or column index in the cross table's final cell layout into an index in the
 * cell map by passing it through a chain of small mappers. Each mapper applies its own DoMapping
 * and hands the result to its nextMapper, so the mapper created last runs first. For rows, the
 * chain runs a global TopN sort step, then a top/bottom step, then a row sort step. For columns,
 * it runs a top/bottom step, then either a column sort step or the identity. Indices before the
 * value cell range, such as header rows, are left as they are by the shown steps.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// Represents class that maps an index of a row or colums in the RTP cellmap.
	/// 
	/// The cell map produces a cell map that reflects how many rows we have BEFORE doing topN sorting - but we cannot use 
	/// data twice and therefore the sorting has done to throw away the rows we do not need based on the topN setting.
	/// This mapper will map a row index in the final cell map to a row index in the normal cell map.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CrossTableIndexMapper
	{
		/// <summary>
		/// This step reorders only indices inside the value cell range, using a sort map. Indices
		/// outside that range are returned unchanged.
		/// </summary>
		private class SortRowIndexMapper : CrossTableIndexMapper
		{
			private readonly CrossTableSortMap sortRowsMap;

			public SortRowIndexMapper(CrossTableIndexMapper nextMapper, CrossTableSortMap sortRowsMap, CellRange valueCellRange) : base(nextMapper, valueCellRange)
			{
				this.sortRowsMap = sortRowsMap;
			}

			protected override int DoMapping(int mappedRowIndex)
			{
				int rowIndex = mappedRowIndex;
				// The sort map works on offsets within the value area, so the first value row is
				// subtracted first. For example, with FirstRowIndex 2, row 5 is looked up as
				// offset 3.
				if (valueCellRange.ContainsRow(mappedRowIndex))
					rowIndex = sortRowsMap.MapToCellMapIndex(mappedRowIndex - valueCellRange.FirstRowIndex);
				return rowIndex;
			}
		}

		private class SortColumnIndexMapper : CrossTableIndexMapper
		{
			private readonly CrossTableSortMap sortColumnsMap;

			public SortColumnIndexMapper(CrossTableIndexMapper nextMapper, CrossTableSortMap sortColumnsMap, CellRange valueCellRange) : base(nextMapper, valueCellRange)
			{
				this.sortColumnsMap = sortColumnsMap;
			}

			protected override int DoMapping(int mappedColumnIndex)
			{
				// Same as the row case: a column inside the range becomes an offset from
				// FirstColumnIndex before the lookup.
				if (valueCellRange.ContainsColumn(mappedColumnIndex))
					mappedColumnIndex = sortColumnsMap.MapToCellMapIndex(mappedColumnIndex - valueCellRange.FirstColumnIndex);
				return mappedColumnIndex;
			}
		}

		/// <summary>
		/// This step handles the top/bottom filter. Every index at or after the first value row is
		/// looked up in the map's array by its absolute index, so the map has to hold an entry for
		/// each such index.
		/// </summary>
		private class TopBottomRowIndexMapper : CrossTableIndexMapper
		{
			private readonly CrossTableTopBottomMap topBottomRowsMap;


			public TopBottomRowIndexMapper(CrossTableIndexMapper nextMapper, CrossTableTopBottomMap topBottomRowsMap, CellRange valueCellRange) : base(nextMapper, valueCellRange)
			{
				this.topBottomRowsMap = topBottomRowsMap;
			}


			protected override int DoMapping(int mappedRowIndex)
			{
				if (mappedRowIndex >= valueCellRange.FirstRowIndex)
					return topBottomRowsMap.Map[mappedRowIndex];
				return mappedRowIndex;
			}
		}


		private class TopBottomColumnIndexMapper : CrossTableIndexMapper
		{
			private readonly CrossTableTopBottomMap topBottomColumnsMap;

			public TopBottomColumnIndexMapper(CrossTableIndexMapper nextMapper, CrossTableTopBottomMap topBottomColumnsMap, CellRange valueCellRange) : base(nextMapper, valueCellRange)
			{
				this.topBottomColumnsMap = topBottomColumnsMap;
			}


			protected override int DoMapping(int mappedColumnIndex)
			{
				if (mappedColumnIndex >= valueCellRange.FirstColumnIndex)
				{
					return topBottomColumnsMap.Map[mappedColumnIndex];
				}
				return mappedColumnIndex;
			}
		}

		/// <summary>
		/// This mapper receives this one's output. Null marks the end of the chain.
		/// </summary>
		private readonly CrossTableIndexMapper nextMapper;
		private readonly CellRange valueCellRange;

		#region public


		public CrossTableIndexMapper(CrossTableIndexMapper nextMapper, CellRange valueCellRange)
		{
			this.nextMapper = nextMapper;
			this.valueCellRange = valueCellRange;
		}

		public CellRange ValueCellRange => valueCellRange;

		/// <summary>
		/// The global TopN sort wraps the chain from CreateTopNRowIndexMapper, so it runs first.
		/// When no step applies, the identity mapper is returned, so this method never returns
		/// null.
		/// </summary>
		public static CrossTableIndexMapper CreateRowIndexMapper(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			CrossTableIndexMapper rowIndexMapper = CreateTopNRowIndexMapper(plot, cellMapRtp);
			if (plot.TopNGlobalSortMap != null)
			{
				rowIndexMapper = new SortRowIndexMapper(rowIndexMapper, plot.TopNGlobalSortMap, cellMapRtp.ValueCellRange);
			}
			rowIndexMapper = rowIndexMapper ?? CreateDummyMapper(cellMapRtp.ValueCellRange);

			return rowIndexMapper;
		}

		/// <summary>
		/// Create a chain of row index mappers which consists of a small mapper for each of the sort/TopN cases or just a dummy mapper if no TopN rows is used
		/// </summary>
		public static CrossTableIndexMapper CreateTopNRowIndexMapper(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			// This stays null, and is returned as null, when there is no row sort map and TopN
			// rows are not shown or have no map.
			CrossTableIndexMapper rowIndexMapper = null;
			if (plot.SortRowsMap != null)
			{
				// The sort step uses the cell matrix's value range, falling back to
				// CellRange.Empty when there is no matrix. The top/bottom step uses the cell map's
				// own ValueCellRange.
				var valueRange = cellMapRtp.CellMatrix != null ? cellMapRtp.CellMatrix.ValueCellRange : CellRange.Empty;
				rowIndexMapper = new SortRowIndexMapper(null, plot.SortRowsMap, valueRange);
			}

			// Top/bottom wraps the sort step, so Map applies the top/bottom lookup first and the
			// row sort second.
			if (plot.ShowTopNRows && cellMapRtp.TopNRowsMap != null)
			{
				rowIndexMapper = new TopBottomRowIndexMapper(rowIndexMapper, cellMapRtp.TopNRowsMap, cellMapRtp.ValueCellRange);
			}
			return rowIndexMapper;
		}


		public static CrossTableIndexMapper CreateColumnIndexMapper(CrossTablePlot plot, CrossTableCellMapRtp cellMapRtp)
		{
			var valueRange = cellMapRtp.CellMatrix != null ? cellMapRtp.CellMatrix.ValueCellRange : CellRange.Empty;

			// Unlike the row chain, the column chain always starts from a concrete mapper, so this
			// method never returns null.
			CrossTableIndexMapper columnIndexMapper = plot.SortColumnsMap != null ? new SortColumnIndexMapper(null, plot.SortColumnsMap, valueRange) : CreateDummyMapper(valueRange);

			if (plot.ShowTopNColumns && cellMapRtp.TopNColumnsMap != null)
			{
				columnIndexMapper = new TopBottomColumnIndexMapper(columnIndexMapper, cellMapRtp.TopNColumnsMap, cellMapRtp.ValueCellRange);
			}
			return columnIndexMapper;
		}


		#endregion
		#region internal


		/// <summary>
		/// Writes the value range of each mapper in the chain to the console. Then, for each row of
		/// this mapper's value range, it writes the row followed by the index produced at each
		/// step.
		/// </summary>
		internal void DebugRowMapper()
		{
			Console.WriteLine("Row mapper: ");
			DebugRanges(this);
			Console.WriteLine();
			this.ValueCellRange.ForEachRow((row) =>
				{
					var numbers = new List<int>();
					DebugMap(numbers, row);
					Console.Write(row);
					foreach (var i in numbers)
					{
						Console.Write(", " + i);
					}
					Console.WriteLine(string.Empty);
				});
			Console.WriteLine(string.Empty);
		}

		#endregion

		#region private

		public static CrossTableIndexMapper CreateDummyMapper(CellRange valueCellRange)
		{
			return new CrossTableIndexMapper(null, valueCellRange);
		}

		private static void DebugRanges(CrossTableIndexMapper mapper)
		{
			Console.WriteLine("Value Cell Range: " + mapper.ValueCellRange);
			if (mapper.nextMapper != null)
			{
				DebugRanges(mapper.nextMapper);
			}
		}

		/// <summary>
		/// Walks the same chain as Map but keeps every intermediate index. If a step throws, -666
		/// is recorded and the walk stops there. Unlike Map, it does not stop on -1.
		/// </summary>
		private void DebugMap(List<int> list, int mappedIndex)
		{
			int mapped;
			try
			{
				mapped = this.DoMapping(mappedIndex);
			}
			catch (Exception)
			{
				list.Add(-666);
				return;
			}

			list.Add(mapped);
			if (nextMapper != null)
			{
				nextMapper.DebugMap(list, mapped);
			}
		}

		/// <summary>
		/// A -1 from any step except the last ends the walk and is returned as -1. The last step's
		/// result is returned as it is.
		/// </summary>
		public int Map(int mappedIndex)
		{
			if (nextMapper != null)
			{
				var currentMapper = nextMapper;
				var nextIndex = DoMapping(mappedIndex);
				if (nextIndex == -1)
				{
					return -1;
				}

				return currentMapper.Map(nextIndex);
			}
			return DoMapping(mappedIndex);
		}

		/// <summary>
		/// Identity by default, which makes a plain CrossTableIndexMapper a pass-through step.
		/// </summary>
		protected virtual int DoMapping(int mappedIndex)
		{
			return mappedIndex;
		}

		#endregion
	}
}
