/*
 * Lays out categorical and measure columns across plot axes. Create orders the non-time
 * categorical columns by ascending distinct-value count, puts the time columns after them, and
 * keeps a map from sorted position back to the original index. AreConstrained runs a query to test
 * whether one column is a parent level of another and caches the answer.
 * GenerateColumnPermutations lazily combines every split of measure columns over the axes with
 * every categorical ordering that VarolRotemAlgorithm yields. GenerateBestPermutation takes the
 * identity ordering and the first measure split. In both, axis slots are handed out in
 * axisHierarchyOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class ColumnConstraints
	{
		/// <summary>
		/// Trailing digits are stripped from measure names to test whether the names share a base
		/// such as "Sales".
		/// </summary>
		private static readonly char[] digits = "0123456789".ToCharArray();

		private readonly int[] axisHierarchyOrder;
		/// <summary>
		/// Keyed by the (i, j) positions in the sorted list. Only answers from the query are
		/// stored; early false returns are not cached.
		/// </summary>
		private readonly Dictionary<Tuple<int, int>, bool> cachedConstraints;
		private readonly List<DataColumn> categoricalColumns;
		/// <summary>
		/// Maps a sorted position to an index in categoricalColumns. The non-time columns come
		/// first by distinct count, then the time columns in their original order.
		/// </summary>
		private readonly int[] columnIndices;
		/// <summary>
		/// Each tuple holds (original index, column, distinct-value count), and the list is sorted
		/// by count.
		/// </summary>
		private readonly List<Tuple<int, DataColumn, int>> columnsSortedByUniqueCount;
		private readonly DataTable dataTable;
		private readonly List<DataColumn> measureColumns;

		public ColumnConstraints(DataTable dataTable, List<DataColumn> categoricalColumns, int[] columnIndices, List<Tuple<int, DataColumn, int>> columnsSortedByUniqueCount, List<DataColumn> measureColumns, int[] axisHierarchyOrder)
		{
			this.dataTable = dataTable;
			this.categoricalColumns = categoricalColumns;
			this.columnIndices = columnIndices;
			this.columnsSortedByUniqueCount = columnsSortedByUniqueCount;
			cachedConstraints = new Dictionary<Tuple<int, int>, bool>();
			this.measureColumns = measureColumns;
			this.axisHierarchyOrder = axisHierarchyOrder;
		}

		public static ColumnConstraints Create(DataTable dataTable, List<DataColumn> categoricalColumns, List<DataColumn> measureColumns, int[] axisHierarchyOrder)
		{
			var columnsSortedByUniqueCount = new List<Tuple<int, DataColumn, int>>();
			var timeColumns = new List<Tuple<int, DataColumn>>();
			for (int i = 0; i < categoricalColumns.Count; i++)
			{
				DataColumn column = categoricalColumns[i];
				if (column.DataType.IsTime)
				{
					timeColumns.Add(new Tuple<int,DataColumn>(i, column));
				}
				else
				{
					// int.MaxValue as the limit means the full distinct count is used for sorting.
					int uniqueCount = SelectedColumns.GetCategoryCountWithLimit(dataTable, column, int.MaxValue);
					columnsSortedByUniqueCount.Add(new Tuple<int, DataColumn, int>(i, column, uniqueCount));
				}
			}
			// OrderBy is a stable sort, so columns with equal counts keep their original order.
			// Example: [A(5 values), T(time), B(2 values)] gives sorted [B, A], and indexArray
			// becomes [2, 0, 1].
			List<Tuple<int, DataColumn, int>> sortedList = new List<Tuple<int, DataColumn, int>>(columnsSortedByUniqueCount.OrderBy(tuple => tuple.Item3));
			int[] indexArray = new int[categoricalColumns.Count];
			int j = 0;
			foreach (Tuple<int, DataColumn, int> item in sortedList)
			{
				indexArray[j] = item.Item1;
				j++;
			}
			foreach (Tuple<int, DataColumn> timeColumn in timeColumns)
			{
				indexArray[j] = timeColumn.Item1;
				j++;
			}
			return new ColumnConstraints(dataTable, categoricalColumns, indexArray, sortedList, measureColumns, axisHierarchyOrder);
		}

		/// <summary>
		/// i and j are sorted positions. A position at or past the non-time count, such as a time
		/// column, is never constrained.
		/// </summary>
		public bool AreConstrained(int i, int j)
		{
			Tuple<int, int> key = new Tuple<int, int>(i, j);
			bool isConstrained;
			if (cachedConstraints.TryGetValue(key, out isConstrained))
			{
				return isConstrained;
			}
			if (i < columnsSortedByUniqueCount.Count && j < columnsSortedByUniqueCount.Count)
			{
				int iUnique = columnsSortedByUniqueCount[i].Item3;
				int jUnique = columnsSortedByUniqueCount[j].Item3;
				// Cannot force an increasing number of categories.
				if (iUnique >= jUnique)
				{
					return false;
				}
				string alias1 = SelectedColumns.GetExpressionForCountingCategories(dataTable, columnsSortedByUniqueCount[i].Item2);
				string alias2 = SelectedColumns.GetExpressionForCountingCategories(dataTable, columnsSortedByUniqueCount[j].Item2);
				StringBuilder query = new StringBuilder();
				query.AppendFormat("SELECT _InternalIsParentLevelOf({0}, {1}) FROM ", alias1, alias2);
				Utilities.AppendIdentifier(query, dataTable.Name);
				// The query returns a single value, which is cast to bool and cached for the pair.
				isConstrained = (bool)QueryExecutionUtilities.CalculateSingleRowOneColumn(query.ToString(), dataTable);
				cachedConstraints.Add(key, isConstrained);
				return isConstrained;
			}
			return false;
		}

		/// <summary>
		/// Generates the best permutation of the distribution.
		/// </summary>
		/// <param name="columnDistribution">The column distribution.</param>
		/// <returns>The best permutation.</returns>
		public ColumnPermutation GenerateBestPermutation(ColumnDistribution columnDistribution)
		{
			// With the identity ordering, sorted position k fills the k-th axis slot, so columns
			// with fewer distinct values go to axes earlier in the hierarchy order.
			int[] indexPermutation = GenerateBestIndexPermutation();
			int[][] axesPositions = ComputeAxesPositions(columnDistribution.CategoricalDistribution);
			List<DataColumn>[] permutation = TranslateIndexPermutation(axesPositions, indexPermutation);
			List<DataColumn>[] measurePermutations = GenerateBestMeasurePermutation(columnDistribution.MeasureDistribution);
			return new ColumnPermutation(permutation, measurePermutations);
		}

		public IEnumerable<ColumnPermutation> GenerateColumnPermutations(IEnumerable<ColumnDistribution> columnDistributions)
		{
			foreach (ColumnDistribution columnDistribution in columnDistributions)
			{
				int[] categoricalDistribution = columnDistribution.CategoricalDistribution;
				int[][] axesPositions = ComputeAxesPositions(categoricalDistribution);
				IEnumerable<List<DataColumn>[]> measurePermutations = GenerateMeasurePermutations(columnDistribution.MeasureDistribution);
				foreach (List<DataColumn>[] measurePermutation in measurePermutations)
				{
					// The categorical orderings are regenerated for every measure split, because
					// each enumeration is consumed in full.
					IEnumerable<int[]> indexPermutations = GenerateIndexPermutations();
					foreach (int[] index in indexPermutations)
					{
						List<DataColumn>[] permutation = TranslateIndexPermutation(axesPositions, index);
						var columnPermutation = new ColumnPermutation(permutation, measurePermutation);
						yield return columnPermutation;
					}
				}
			}
		}

		public bool GeneratesMultipleCategoricalPermutations()
		{
			// HasMultipleEntries stops after the second item, so the whole permutation set is
			// never enumerated.
			return HasMultipleEntries(GenerateIndexPermutations());
		}

		public bool GeneratesMultipleMeasurePermutations(int[] measureDistribution)
		{
			return HasMultipleEntries(GenerateMeasurePermutations(measureDistribution));
		}

		private static List<DataColumn> SortMeasureColumns(List<DataColumn> columns)
		{
			// Lists of fewer than two columns are returned as the same instance.
			if (columns.Count < 2)
			{
				return columns;
			}

			// Ensure that these are ordered numerically if they have the same name.
			string columnBaseName = columns[0].Name.TrimEnd(digits);
			for (int i = 1; i < columns.Count; i++)
			{
				string otherColumnBaseName = columns[i].Name.TrimEnd(digits);
				if (!columnBaseName.EqualsOrdinal(otherColumnBaseName))
				{
					// They do not have the same prefix.
					return columns;
				}
			}
			// Reached only when every name shares the same base after trimming. Sales2 and Sales10
			// are sorted here, while Sales and Cost are returned unchanged.
			var comparer = new NaturalStringNonDataComparer(StringComparer.CurrentCulture);
			return new List<DataColumn>(columns.OrderBy(column => column.Name, comparer));
		}

		/// <summary>
		/// For the axis at axisIndex, each subset of distribution[axisIndex] columns is chosen from
		/// the columns still free, and the recursion continues with the complement. prefix is one
		/// shared list that grows and shrinks around each recursion, so the leaf yields a ToArray
		/// snapshot of it.
		/// </summary>
		private static IEnumerable<List<DataColumn>[]> GenerateMeasurePermutations(int[] distribution, int axisIndex, List<DataColumn> columns,
			List<List<DataColumn>> prefix)
		{
			if (axisIndex == distribution.Length)
			{
				yield return prefix.ToArray();
				yield break;
			}

			var subsets = GenerateSubsetsOfSize(distribution[axisIndex], columns, 0, new List<DataColumn>(), new List<DataColumn>());

			foreach (Tuple<List<DataColumn>, List<DataColumn>> tuple in subsets)
			{
				List<DataColumn> current = SortMeasureColumns(tuple.Item1);
				prefix.Add(current);
				IEnumerable<List<DataColumn>[]> subPermutations = GenerateMeasurePermutations(distribution, axisIndex + 1, tuple.Item2,
					prefix);
				foreach (List<DataColumn>[] subPermutation in subPermutations)
				{
					yield return subPermutation;
				}
				prefix.RemoveAt(prefix.Count - 1);
			}
		}

		/// <summary>
		/// Yields (subset, complement) pairs in index order. For size 1 over [A, B, C] it yields (A
		/// | B, C), (B | A, C) and (C | A, B). candidate is shared and changed in place, so each
		/// yield copies it.
		/// </summary>
		private static IEnumerable<Tuple<List<DataColumn>, List<DataColumn>>> GenerateSubsetsOfSize(int size, List<DataColumn> columns, int index,
			List<DataColumn> candidate, List<DataColumn> candidateComplement)
		{
			if (size == 0)
			{
				var items = new List<DataColumn>(candidateComplement);
				items.AddRange(columns.Skip(index));
				yield return new Tuple<List<DataColumn>, List<DataColumn>>(new List<DataColumn>(candidate), items);
				yield break;
			}

			// A local copy, so columns skipped at this level grow the complement only for later
			// siblings and never leak into the caller's list.
			List<DataColumn> comp = new List<DataColumn>(candidateComplement);

			// The upper bound leaves at least size - 1 columns after i to complete the subset.
			for (int i = index; i < ((columns.Count - size) + 1); i++)
			{
				candidate.Add(columns[i]);
				IEnumerable<Tuple<List<DataColumn>, List<DataColumn>>> subsets = GenerateSubsetsOfSize(size - 1, columns, (i + 1), candidate, comp);
				foreach (Tuple<List<DataColumn>, List<DataColumn>> subset in subsets)
				{
					yield return subset;
				}
				candidate.RemoveAt(candidate.Count - 1);
				comp.Add(columns[i]);
			}
		}

		private static bool HasMultipleEntries<T>(IEnumerable<T> enumerable)
		{
			int iterationCount = 0;
			foreach (T element in enumerable)
			{
				iterationCount++;
				if (iterationCount > 1)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Slot indexes are given out consecutively, axis by axis, in axisHierarchyOrder. Example:
		/// distribution [1, 2] with order [1, 0] gives axis 1 the slots [0, 1] and axis 0 the slot
		/// [2].
		/// </summary>
		private int[][] ComputeAxesPositions(int[] categoricalDistribution)
		{
			int[][] axesPositions = new int[categoricalDistribution.Length][];
			int index = 0;
			for (int i = 0; i < axisHierarchyOrder.Length; i++)
			{
				int axis = axisHierarchyOrder[i];
				int numCategories = categoricalDistribution[axis];
				int[] axisIndexes = new int[numCategories];
				for (int j = 0; j < numCategories; j++)
				{
					axisIndexes[j] = index;
					index++;
				}
				axesPositions[axis] = axisIndexes;
			}
			return axesPositions;
		}

		private int[] GenerateBestIndexPermutation()
		{
			int[] indexArray = new int[categoricalColumns.Count];
			for (int i = 0; i < indexArray.Length; i++)
			{
				indexArray[i] = i;
			}
			return indexArray;
		}

		/// <summary>
		/// Returns the first split yielded and throws InvalidOperationException when there is none.
		/// </summary>
		private List<DataColumn>[] GenerateBestMeasurePermutation(int[] measureDistribution)
		{
			foreach (List<DataColumn>[] measurePermuation in GenerateMeasurePermutations(measureDistribution))
			{
				return measurePermuation;
			}
			throw new InvalidOperationException("Attempt to get the best permutation from an empty set of permutations");
		}

		private IEnumerable<int[]> GenerateIndexPermutations()
		{
			// The algorithm receives the column count and this ColumnConstraints instance.
			VarolRotemAlgorithm algorithm = new VarolRotemAlgorithm(categoricalColumns.Count, this);
			return algorithm.Compute();
		}

		private IEnumerable<List<DataColumn>[]> GenerateMeasurePermutations(int[] distribution)
		{
			// Above 15 measure columns no splits are enumerated; a single split takes the columns
			// in order. Example: distribution [10, 6] over 16 columns gives the first 10 to axis 0
			// and the next 6 to axis 1.
			if (measureColumns.Count > 15)
			{
				int columnIndex = 0;
				var outer = new List<DataColumn>[distribution.Length];
				for (int j = 0; j < distribution.Length; j++)
				{
					outer[j] = measureColumns.Skip(columnIndex).Take(distribution[j]).ToList();
					columnIndex += distribution[j];
				}
				return new[] { outer };
			}

			var prefix = new List<List<DataColumn>>();
			return GenerateMeasurePermutations(distribution, 0, measureColumns, prefix);
		}

		/// <summary>
		/// Each slot goes through three lookups: slot index to sorted position (through the
		/// permutation), sorted position to original index (through columnIndices), and original
		/// index to the column. With indexArray [2, 0, 1] and the identity permutation, slot 0
		/// resolves to categoricalColumns[2].
		/// </summary>
		private List<DataColumn>[] TranslateIndexPermutation(int[][] axesPositions, int[] indexPermutation)
		{
			var permutation = new List<DataColumn>[axesPositions.Length];
			for (int i = 0; i < axesPositions.Length; i++)
			{
				int[] positions = axesPositions[i];
				var columns = new List<DataColumn>();
				for (int j = 0; j < positions.Length; j++)
				{
					int positionIndex = positions[j];
					int sortedColumnIndex = indexPermutation[positionIndex];
					int columnIndex = columnIndices[sortedColumnIndex];
					DataColumn column = categoricalColumns[columnIndex];
					columns.Add(column);
				}
				permutation[i] = columns;
			}
			return permutation;
		}
	}
}
