using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components {
	/// <summary>
	/// Semi-immutable map class that encapsulates the sorting of categorical values in tables.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class CrossTableSortMap {
		readonly int colIndex;

		/// <summary>
		/// Entry i holds the original cell index of the item at sorted position i; it is filled
		/// once in the constructor and never changed after.
		/// </summary>
		readonly ImmutableChunkedArray<int> mapFromSorted; // the map for the cell data
		readonly int rowIndex;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sortMap">Sort map, i.e., a list of values and their corresponding sorted indeces.</param>
		/// <param name="rowIndex">Row index.</param>
		/// <param name="colIndex">Column index.</param>
		public CrossTableSortMap(IList<DataValueItem> sortMap, int rowIndex, int colIndex) {
			// The list is read in its current order, so it must already be sorted when passed in;
			// sorting it later does not update this map.
			var chunkedArrayMapFromSorted = CreateMapFromSortedArray(sortMap);
			mapFromSorted = new ImmutableChunkedArray<int>(chunkedArrayMapFromSorted);

			this.colIndex = colIndex;
			this.rowIndex = rowIndex;
		}

		/// <summary>
		/// ColIndex.
		/// </summary>
		public int ColIndex {
			get { return colIndex; }
		}

		/// <summary>
		/// RowIndex.
		/// </summary>
		public int RowIndex {
			get { return rowIndex; }
		}

		/// <summary>
		/// Verifies that the specified list is a range without holes.
		/// Throws an exception if there are holes in the range.
		/// </summary>
		/// <param name="indeces">Indeces to verify.</param>
		internal static void VerifyRange(IList<int> indeces) {
			// Sorts a copy so the caller's list keeps its order. An empty or one-element list
			// passes, and duplicates throw because the gap check sees a difference of zero.
			List<int> tmpSortMap = new List<int>(indeces);
			tmpSortMap.Sort();

			for (int i = 0; i < tmpSortMap.Count; ++i) {
				if (i > 0) {
					int curIndex = tmpSortMap[i];
					int prevIndex = tmpSortMap[i - 1];

					// For example 3, 4, 6 throws at 6 because 4 is not 6 - 1. The range may start
					// anywhere; only gaps are rejected.
					if (prevIndex != curIndex - 1)
						throw new ArgumentException("There is a missing index, current: " + curIndex + " previous: " + prevIndex);
				}
			}
		}

		#region public methods
		/// <summary>
		/// Sort the DataValues. 
		/// First sort on SufTotalLevel then sort on categorical value with SortOrder. 
		/// </summary>
		/// <param name="list">List over character values and their corresponding indeces.</param>
		/// <param name="rowMapper">The row mapping on which to sort.</param>
		/// <param name="sortOrder">Direction to sort the CategoryNodes.</param>
		/// <param name="sortMode">Indicates how categorical values shouldbe sorted.</param>
		/// <returns>Sorted CategoryNodes.</returns>
		public static IList<DataValueItem> Sort(IList<DataValueItem> list, CrossTableRowMapper rowMapper, SortOrder sortOrder, CrossTablePlot.SortMode sortMode) {
			using (Timing.BeginBlock("CrossTableSortMap.Sort")) {
				// Sorting within parents only makes sense with more than one level; otherwise the
				// whole list is sorted as one block.
				if (rowMapper.LevelCount > 1 && sortMode == CrossTablePlot.SortMode.Leaf) {
					SortListByCategory(list, rowMapper, sortOrder);
				} else {
					SortList(list, 0, list.Count, sortOrder);
				}
			}
			// The list is sorted in place; the return value is the same instance.
			return list;
		}

		/// <summary>
		/// Gets the corresponding cell map index for the given index in a sorted display list.
		/// </summary>
		/// <param name="sortedIndex">Sorted index.</param>
		/// <returns>Cell map index</returns>
		public int MapToCellMapIndex(int sortedIndex) {
			return mapFromSorted[sortedIndex];
		}
		#endregion // public methods

		#region public properties
		/// <summary>
		/// Gets the number of items in this map.
		/// </summary>
		public int Count {
			get { return mapFromSorted.Count; }
		}
		#endregion // public properties

		#region private methods
		/// <summary>
		/// Creates the map-from-sorted-array
		/// </summary>
		/// <param name="sortMap">List over categorical values and corresponding orginal indeces.</param>
		/// <returns>Chunked array with the sorted index as key and the orginal index as value.</returns>
		private static ChunkedArray<int> CreateMapFromSortedArray(IList<DataValueItem> sortMap) {

			ChunkedArray<int> mapFromSorted = new ChunkedArray<int>(0, sortMap.Count);

			for (int i = 0; i < sortMap.Count; i++) {
				mapFromSorted[i] = sortMap[i].Index;
			}
			return mapFromSorted;
		}

		/// <summary>
		/// Sorts a section of the list in place.
		/// </summary>
		private static void SortList(IList<DataValueItem> list, int index, int count, SortOrder sortOrder) {

			Internal.Utilities.Sorter.Sort(list, index, count, DataValueItem.Comparer(sortOrder), Internal.Utilities.SorterPolicy.Stable);
		}

		/// <summary>
		/// Sorts the list with respect to High level categories.
		/// </summary>
		/// <param name="list">List of characters and their corresponding indeces.</param>
		/// <param name="rowMapper">The row mapping on which to sort.</param>
		/// <param name="sortOrder">Direction to sort the CategoryNodes.</param>
		private static void SortListByCategory(IList<DataValueItem> list, CrossTableRowMapper rowMapper, SortOrder sortOrder) {
			// Nodes are assumed to be in the same order as the list, so the position of a node is
			// the position of its item.
			IndexSet nodes = rowMapper.CategoryNodes;
			// Int32.MinValue marks that no parent has been seen yet, so the first node never
			// closes a block.
			int parent = Int32.MinValue;
			int startIndex = 0;
			int index = 0;
			foreach (var node in nodes) {
				int newParent = rowMapper.GetParent(node);
				bool sub = rowMapper.IsSubTotalNode(node);

				// A block ends when the parent changes or a subtotal node appears. For example,
				// with nodes a1, a2, sub, b1, b2 the blocks [0,2) and [3,5) are sorted and the
				// subtotal at 2 keeps its place.
				if (parent != Int32.MinValue && newParent != parent || sub) {
					int count = index - startIndex;
					// A block of one item is already in order, so it is not sorted.
					if (count > 1) {
						SortList(list, startIndex, count, sortOrder);
					}
					startIndex = index;
				}
				parent = newParent;
				index++;
				if (sub) {
					// The next block starts after the subtotal, so the subtotal is never moved.
					startIndex = index;
				}
			}
			// The last block is sorted only when it holds at least two items.
			if (startIndex < index - 1) {
				SortList(list, startIndex, index - startIndex, sortOrder);
			}
		}

		#endregion // private methods
		/// <summary>
		/// Immutable chunked array.
		/// </summary>
		/// <typeparam name="T">T</typeparam>
		[Immutable]
		class ImmutableChunkedArray<T> {
			/// <summary>
			/// Only reads are exposed, so no one holding the wrapper can change the array.
			/// </summary>
			readonly ChunkedArray<T> array;

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="array">Chunked array to wrap.</param>
			public ImmutableChunkedArray(ChunkedArray<T> array) {
				this.array = array;
			}

			#region public properties
			/// <summary>
			/// Gets the number of items in this array.
			/// </summary>
			public int Count {
				get { return array.Count; }
			}

			/// <summary>
			/// Gets the item at the given index.
			/// </summary>
			/// <param name="index">Index of item to fetch.</param>
			/// <returns>Item at the given index.</returns>
			public T this[int index] {
				get { return array[index]; }
			}
			#endregion // public properties
		}
	}
}
