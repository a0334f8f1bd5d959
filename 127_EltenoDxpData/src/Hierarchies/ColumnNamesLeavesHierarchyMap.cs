/*
 * Builds and answers the parent, child, level and row structure for measure names placed under the
 * leaves of an optional wrapped hierarchy. Wrapped nodes keep their indices. From firstNewLeaf on,
 * each wrapped leaf, in the order Leaves enumerates them, gets a contiguous block of
 * columnNamesCount new leaves. Two lookup lists record each new leaf's parent and each wrapped
 * leaf's block start; queries on wrapped nodes are delegated and widened to nodeCount, while
 * queries on new leaves use the lists. Without a wrapped hierarchy the map is one level of
 * columnNamesCount root leaves covering all rows.
 */
namespace Elteno.Dxp.Data.Hierarchies {
	using System.Collections.Generic;


	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// This class is used for hierarchies to keep track of leaves, parents etc.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal class ColumnNamesLeavesHierarchyMap {
		private readonly int columnNamesCount;
		private readonly int firstNewLeaf;
		/// <summary>
		/// One entry per node; -1 except for new leaves, which hold their wrapped parent leaf.
		/// </summary>
		private readonly IList<int> leafToParent;
		private readonly IndexSet leaves;
		private readonly int nodeCount;
		private readonly int rowCount;
		/// <summary>
		/// One entry per wrapped node; -1 unless the node is a wrapped leaf, in which case it holds
		/// that leaf's first new leaf.
		/// </summary>
		private readonly IList<int> wrappedLeafToFirstNewLeaf;
		private readonly CxxDataHierarchy wrappedMap;
		public ColumnNamesLeavesHierarchyMap(int rowCount, CxxDataHierarchy wrappedMap, int columnNamesCount) {
			this.rowCount = rowCount;
			this.wrappedMap = wrappedMap;
			this.columnNamesCount = columnNamesCount;
			if (this.wrappedMap == null) {
				firstNewLeaf = 0;
				nodeCount = this.columnNamesCount;
			} else {
				firstNewLeaf = this.wrappedMap.NodeCount;
				// Example: a wrapped hierarchy of 5 nodes with leaves 3 and 4 and two names gives
				// firstNewLeaf 5 and nodeCount 5 + 2 * 2 = 9.
				nodeCount = firstNewLeaf + this.wrappedMap.Leaves.Count * this.columnNamesCount;
			}
			wrappedLeafToFirstNewLeaf = new ChunkedList<int>(firstNewLeaf);
			for (int i = 0; i < firstNewLeaf; i++) {
				wrappedLeafToFirstNewLeaf.Add(-1);
			}
			leafToParent = new ChunkedList<int>(nodeCount);
			for (int i = 0; i < nodeCount; i++) {
				leafToParent.Add(-1);
			}
			leaves = new IndexSet(nodeCount, false);
			if (this.wrappedMap == null) {
				for (int k = 0; k < this.columnNamesCount; k++) {
					leaves[k] = true;
					leafToParent[k] = -1;
				}
				return;
			} else {
				int blockStart = firstNewLeaf;
				// In the example above, leaf 3 gets block 5..6 and leaf 4 gets block 7..8.
				foreach (int leaf in this.wrappedMap.Leaves) {
					wrappedLeafToFirstNewLeaf[leaf] = blockStart;
					for (int j = 0; j < this.columnNamesCount; j++) {
						leaves[blockStart + j] = true;
						leafToParent[blockStart + j] = leaf;
					}
					blockStart += this.columnNamesCount;
				}
			}
		}

		public int FirstNewLeaf {
			get { return firstNewLeaf; }
		}

		public IndexSet Leaves {
			get { return leaves; }
		}

		public int LevelCount {
			get {
				if (wrappedMap == null) return 1;
				else return wrappedMap.LevelCount + 1;
			}
		}

		public int NodeCount {
			get { return nodeCount; }
		}

		public IndexSet RootNodes {
			get {
				if (wrappedMap == null) {
					// The leaves field itself is returned here, so a caller that changes the set
					// must clone it first, as Siblings does.
					return this.leaves;
				}
				IndexSet result = new IndexSet(nodeCount, false);
				foreach (int root in wrappedMap.Roots) {
					result[root] = true;
				}
				return result;
			}
		}

		/// <summary>
		/// Result sets are sized to NodeCount so wrapped and new indices both fit. A wrapped node
		/// without wrapped children is a wrapped leaf and gets its measure block.
		/// </summary>
		public IndexSet Children(int nodeIndex) {
			IndexSet result = new IndexSet(NodeCount, false);
			if (wrappedMap == null) {
				return result;
			}
			if (nodeIndex >= firstNewLeaf) {
				return result;
			}
			IndexSet children = wrappedMap.GetChildren(nodeIndex);
			if (!children.IsEmpty) {
				foreach (int child in children) {
					result[child] = true;
				}
			} else {
				for (int i = 0; i < columnNamesCount; i++) {
					result[wrappedLeafToFirstNewLeaf[nodeIndex] + i] = true;
				}
			}
			return result;
		}

		public IndexSet GetNodesForLevel(int levelIndex) {
			if (wrappedMap != null && levelIndex < wrappedMap.LevelCount) {
				IndexSet wrapped = wrappedMap.GetNodesForLevel(levelIndex);
				IndexSet result = new IndexSet(NodeCount, false);
				foreach (int index in wrapped) {
					result[index] = true;
				}
				return result;
			} else return Leaves;
		}

		public IndexSet GetNodesForRows(IndexSet rowIndexSet) {
			if (wrappedMap == null) {
				// Every measure applies to every row, so any non-empty row set selects all nodes.
				return new IndexSet(nodeCount, !rowIndexSet.IsEmpty);
			}
			IndexSet result = new IndexSet(nodeCount, false);
			foreach (int wrappedLeaf in wrappedMap.GetNodesForRows(rowIndexSet)) {
				result[wrappedLeaf] = true;
				// Inner wrapped nodes hold -1 here and add no measure leaves.
				int leaf = wrappedLeafToFirstNewLeaf[wrappedLeaf];
				if (leaf >= 0) {
					for (int i = 0; i < columnNamesCount; i++) {
						result[leaf + i] = true;
					}
				}
			}
			return result;
		}

		public int GetParent(int nodeIndex) {
			if (wrappedMap == null || nodeIndex >= firstNewLeaf) {
				return leafToParent[nodeIndex];
			}
			return wrappedMap.GetParent(nodeIndex);
		}

		/// <summary>
		/// A measure leaf covers the same rows as its wrapped parent leaf.
		/// </summary>
		public IndexSet GetRowsForNode(int nodeIndex) {
			if (wrappedMap == null) {
				return new IndexSet(rowCount, true);
			}
			if (nodeIndex >= firstNewLeaf) {
				nodeIndex = leafToParent[nodeIndex];
			}
			return wrappedMap.GetRowsForNode(nodeIndex);
		}

		public bool HasParent(int nodeIndex) {
			if (wrappedMap == null) {
				return false;
			}
			if (nodeIndex >= firstNewLeaf) {
				return true;
			}
			return !(wrappedMap.GetParent(nodeIndex) == -1);
		}

		public int LevelIndex(int nodeIndex) {
			if (wrappedMap == null) {
				return 0;
			}
			if (nodeIndex >= FirstNewLeaf) {
				return wrappedMap.LevelCount;
			}
			return wrappedMap.GetLevel(nodeIndex);
		}

		public IndexSet Siblings(int nodeIndex) {
			if (wrappedMap != null && nodeIndex < firstNewLeaf) {
				IndexSet wrapped = wrappedMap.Siblings(nodeIndex);
				IndexSet result = new IndexSet(nodeCount, false);
				foreach (int sibling in wrapped) {
					result[sibling] = true;
				}
				return result;
			}
			int parent = GetParent(nodeIndex);
			IndexSet clone;
			// Parentless nodes, such as the measure leaves when nothing is wrapped, take the roots
			// as siblings; RootNodes can be the shared leaves set, so it is cloned before the
			// node's own bit is cleared.
			if (parent < 0) {
				clone = this.RootNodes.Clone();
			} else {
				clone = this.Children(parent).Clone();
			}
			clone[nodeIndex] = false;
			return clone;
		}

		/// <summary>
		/// A measure leaf reports its wrapped parent's value index; with nothing wrapped the answer
		/// is always 0.
		/// </summary>
		public int ValueIndex_POOR_PERFORMANCE(int nodeIndex) {
			if (wrappedMap == null) {
				return 0;
			}
			if (nodeIndex >= firstNewLeaf) {
				nodeIndex = leafToParent[nodeIndex];
			}
			return wrappedMap.ValueIndex_POOR_PERFORMANCE(nodeIndex);
		}
	}
}
