using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components {
	/// <summary>
	/// Represents the map for a top/bottom configured cross table.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class CrossTableTopBottomMap {
		readonly ReadOnlyCollection<int> indexMap;
		readonly int colIndex;
		readonly int rowIndex;
		readonly int[] hiddenCellCount;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="sortMap">Sorted mapped indexes.</param>
		/// <param name="rowIndex">Index of the cross table row.</param>
		/// <param name="colIndex">Index of the cross table column.</param>
		/// <param name="hiddenCellCount">Array containing the number of "hidden" cells between visible cells. Null if "hide hidden cells" is checked.</param>
		internal CrossTableTopBottomMap(ReadOnlyCollection<int> sortMap, int rowIndex, int colIndex, int[] hiddenCellCount) {
			this.indexMap = sortMap;
			this.colIndex = colIndex;
			this.rowIndex = rowIndex;
			this.hiddenCellCount = hiddenCellCount;
		}

		
		#region internal properties

		/// <summary>
		/// Gets the Top N map.
		/// </summary>
		internal ReadOnlyCollection<int> Map {
			get {
				return indexMap;
			}
		}

		/// <summary>
		/// Gets the column index.
		/// </summary>
		internal int ColIndex {
			get { return colIndex; }
		}

		/// <summary>
		/// Gets the row index.
		/// </summary>
		internal int RowIndex {
			get { return rowIndex; }
		}

		/// <summary>
		/// Gets the array containing the number of "hidden" cells.
		/// </summary>
		internal int[] HiddenCellCount {
			get { return hiddenCellCount; }
		}
		#endregion

		#region private methods

		/// <summary>
		/// Fills the given map with indices of the cells to display in the cross table.
		/// </summary>
		/// <param name="map">Map to populate with indices.</param>
		/// <param name="startIndex">Start index in sorted map to populate mapped indices from.</param>
		/// <param name="mapper">Row mapping where CategoryNodes in map is ordered.</param> 
		/// <param name="topNCells">Top N cells per subtotal level to display in the cross table.</param>
		/// <param name="showHiddenCells">Indicates whether we should show hidden cells in the Top/Bottom cross table or not.</param>
		/// <param name="visibleSubtotals">Indicates how many rows of subtotals that are visible.</param>
		internal static int[] PopulateMap(IList<int> map, int startIndex, CrossTableRowMapper mapper, int topNCells, bool showHiddenCells, int visibleSubtotals) {
			// Each visible node adds its position plus startIndex to the map. A -1 entry is a
			// placeholder for a run of hidden cells.
			IndexSet nodes = mapper.CategoryNodes;
			int parent = -1;
			int count = 0;
			int hiddenCells = 0;
			int subtotalsAdded = 0;
			bool subtotal = true;

			// One count for each hidden run, in the same order as the -1 placeholders added to the
			// map.
			List<int> intHiddenCells = new List<int>(); // Create a collection that only contains the number of hidden cells.
			foreach (var node in nodes) {
				var newParent = mapper.GetParent(node);

				// A new parent restarts the top-N count and closes the hidden run of the previous
				// parent.
				if (newParent != parent) {
					parent = newParent;
					count = 0;
					if (hiddenCells > 0) {
						intHiddenCells.Add(hiddenCells);
						hiddenCells = 0;
					}
				}

				// Subtotal nodes are always shown and do not count toward the top N.
				if (mapper.IsSubTotalNode(node)) {
					map.Add(subtotalsAdded + startIndex);
					subtotal = true;
				} else {
					if (count < topNCells) {
						map.Add(subtotalsAdded + startIndex);
					} else {
						if (showHiddenCells) {
							// Only the first cell past the limit adds a placeholder; the later
							// ones in the same group only raise the hidden count.
							if (count == topNCells) {
								// && binds tighter than ||, so with topNCells of 0 a placeholder
								// is added only when subtotals are visible and a subtotal came
								// before; any nonzero topNCells adds one.
								if (topNCells != 0 || (topNCells == 0 && visibleSubtotals > 0) && subtotal) {
									map.Add(-1);
									hiddenCells++;
									subtotal = false;
								}
							} else {
								hiddenCells++;
							}
						} else {
							hiddenCells++;
						}
					}
					count++;
				}
				// Counts every node, so map values are positions in the node order, not in the
				// visible rows.
				subtotalsAdded++;
			}

			// With no top cells and no visible subtotals nothing else can show, so a single
			// placeholder stands for the whole table.
			if (visibleSubtotals == 0 && topNCells == 0 && showHiddenCells) { 
				map.Add(-1);
				hiddenCells++;
			}

			if (hiddenCells > 0) {
				intHiddenCells.Add(hiddenCells);
			}
			// The result has one entry per map entry, zero except at placeholders.
			return PopulateHiddenCellMap(map, intHiddenCells);
		}

		/// <summary>
		/// Creates an array with the number of hidden cells for each cell in the 'map'.
		/// </summary>
		/// <param name="map">Map to create an array for.</param>
		/// <param name="hiddenCells">A collection containing the number of hidden cells at the places where we have "borders".</param>
		private static int[] PopulateHiddenCellMap(IList<int> map, List<int> hiddenCells) {
			int[] intHiddenCellsArray = new int[map.Count];
			int borderCounter = 0;

			for (int i = 0; i < intHiddenCellsArray.Length; i++) {
				// Counts are given to placeholders in order; placeholders beyond the available
				// counts get zero.
				if (map[i] == -1 && borderCounter < hiddenCells.Count) {
					intHiddenCellsArray[i] = hiddenCells[borderCounter];
					borderCounter++;
				} else {
					intHiddenCellsArray[i] = 0;
				}
			}
			return intHiddenCellsArray;
		}
		#endregion // private methods
	}
}
