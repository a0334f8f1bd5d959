/*
 * Builds a dendrogram hierarchy from a table whose rows are tree nodes, described by the NodeID,
 * ParentID, PruningLevel, Height and LeafOrder columns, and answers tree queries over it. Creation
 * validates those columns, then derives index maps between NodeID value indexes, public node
 * indexes (leaves first in LeafOrder, then internal nodes), parents, levels, and the leftmost and
 * rightmost leaf under each node. A second map ties the rows of a root table to leaf positions by
 * matching category keys made from the table's other columns against keys supplied by the caller.
 * Queries convert a public node index to the inner index, consult the maps, and convert back; row
 * queries end by mapping leaf positions to root-table rows.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Hierarchies
{
	/// <summary>
	/// Nodes have two numberings: the inner index is a NodeID value index, and the public index
	/// used by every override puts leaves at 0..leafCount-1 in LeafOrder with internal nodes after
	/// them. nodeToSortedNodesMap converts between the two, so each query converts on the way in
	/// and on the way out.
	/// </summary>
	internal class ExternalHierarchy : DendrogramDataHierarchy
	{
		/// <summary>
		/// Maps root-table rows (base) to leaf positions (derived); the constructor requires it to
		/// be immutable and to have as many derived rows as there are leaves.
		/// </summary>
		private readonly IRowIndexMap rootToDerivedIndexMap;
		/// <summary>
		/// The structural columns in table order, followed by all other columns; GetLeafKeys skips
		/// the structural ones by name.
		/// </summary>
		private readonly List<CxxDataColumn> attributeColumns;

		/// <summary>
		/// Holds the columns read from the defining table; Dispose releases it, and Export clones
		/// its view before wrapping it.
		/// </summary>
		private readonly CxxViewResult columnStorage;
		/// <summary>
		/// Public indexes 0 to leafCount-1 out of all nodes, because leaves are numbered first.
		/// </summary>
		private readonly IndexSet leaves;
		private readonly IndexSet roots;
		/// <summary>
		/// Inner node index (base) to the inner index of its parent (derived), or -1 when ParentID
		/// names no node; its base row count is the node count.
		/// </summary>
		private readonly IndexMap nodeToParentMap;
		/// <summary>
		/// Inner node index to the value index of its PruningLevel; its derived row count is
		/// LevelCount.
		/// </summary>
		private readonly IndexMap nodeToLevelMap;

		/// <summary>
		/// Inner node index (base) to public node index (derived).
		/// </summary>
		private readonly IndexMap nodeToSortedNodesMap;
		/// <summary>
		/// Public node index to the leaf position of its leftmost leaf; together with the rightmost
		/// map this gives each node's leaf range, which creation checks to be unbroken.
		/// </summary>
		private readonly IndexMap nodeToLeftmostLeafNodeMap;
		private readonly IndexMap nodeToRightmostLeafNodeMap;

		/// <summary>
		/// Heights stored in public node order, so GetNodeHeight indexes it directly.
		/// </summary>
		private readonly CxxDataColumn<double> heights;
		/// <summary>
		/// Orders the rows when leaf keys are read.
		/// </summary>
		private readonly CxxDataColumn<int> leafOrderColumn;
		private readonly Computations.GlobalMethodRegistry globalMethodRegistry;

		private ExternalHierarchy(List<CxxDataColumn> attributeColumns,
							  CxxViewResult columnStorage,
							  IndexSet leaves,
							  IndexSet roots,
							  IndexMap nodeToParentMap,
							  IndexMap nodeToLevelMap,
							  IndexMap nodeToSortedNodesMap,
							  IndexMap nodeToLeftmostLeafNodeMap,
							  IndexMap nodeToRightmostLeafNodeMap,
							  CxxDataColumn<double> heights,
							  CxxDataColumn<int> leafOrderColumn,
							  IRowIndexMap rootToDerivedIndexMap,
							  Computations.GlobalMethodRegistry globalMethodRegistry)
		{
			this.rootToDerivedIndexMap = rootToDerivedIndexMap;
			this.globalMethodRegistry = globalMethodRegistry;
			this.attributeColumns = attributeColumns;
			this.columnStorage = columnStorage;
			this.leaves = leaves;
			this.roots = roots;
			this.nodeToParentMap = nodeToParentMap;
			this.nodeToLevelMap = nodeToLevelMap;
			this.nodeToSortedNodesMap = nodeToSortedNodesMap;
			this.nodeToLeftmostLeafNodeMap = nodeToLeftmostLeafNodeMap;
			this.nodeToRightmostLeafNodeMap = nodeToRightmostLeafNodeMap;
			this.heights = heights;
			this.leafOrderColumn = leafOrderColumn;

			// The leaf count must equal the map's derived row count, because GetRowsForNode passes
			// leaf positions straight to the map.
			Elteno.Dxp.Internal.Utilities.Robustness.Validate(rootToDerivedIndexMap.Immutable, "The root to derived index map must be immutable.");
			Elteno.Dxp.Internal.Utilities.Robustness.Validate(this.leaves.Count == rootToDerivedIndexMap.DerivedRowCount, "Inconsistent rows between derived hierarchy and root to derived index map.");
		}

		public override int LevelCount
		{
			// LevelCount is the derived row count of the level map; the height check at creation
			// walks levels 0 to LevelCount-1.
			get { return nodeToLevelMap.DerivedRowCount; }
		}

		public override IndexSet Leaves
		{
			get { return this.leaves; }
		}

		public override int NodeCount
		{
			// One node per distinct NodeID value, which is one per row since NodeID must be unique
			// and non-empty.
			get { return this.nodeToParentMap.BaseRowCount; }
		}

		public override IndexSet Roots
		{
			get { return this.roots; }
		}

		public static bool TryCreateExternalHierarchy(DataRowReader tabularHierarchyRowReader, DataManager dataManager, IRowIndexMap rowToRootIndexMap, Visuals.ICategoryKeyFactory categoryKeyFactory,
			IList<ICategoryKey> runtimeLeafIdentifiers,
			out ExternalHierarchy externalHierarchy, out string invalidCause)
		{
			// Passes false for ignoreRowIndexMap, so the root-row mapping is built from
			// runtimeLeafIdentifiers and rowToRootIndexMap.
			return TryCreateExternalHierarchy(tabularHierarchyRowReader, dataManager, rowToRootIndexMap, categoryKeyFactory, runtimeLeafIdentifiers, false, out externalHierarchy, out invalidCause);
		}

		/// <summary>
		/// Returns false with invalidCause set at the first failed check, leaving externalHierarchy
		/// null. Checks run in this order: type and validity of each structural column as it is
		/// met, presence of all five, tree structure (see InitRuntimeProperties), unique leaf keys,
		/// then heights that do not grow with the level index.
		/// </summary>
		private static bool TryCreateExternalHierarchy(DataRowReader tabularHierarchyRowReader, DataManager dataManager, IRowIndexMap rowToRootIndexMap, Visuals.ICategoryKeyFactory categoryKeyFactory,
			IList<ICategoryKey> runtimeLeafIdentifiers, bool ignoreRowIndexMap, out ExternalHierarchy externalHierarchy, out string invalidCause)
		{
			externalHierarchy = null;
			Cxx.CxxSession session = dataManager.Context.GetService<Cxx.CxxSession>();
			Computations.GlobalMethodRegistry gmr = dataManager.Context.GetService<Computations.GlobalMethodRegistry>();
			// The same columns object is handed to every hierarchy instance built below, so
			// disposing any of them releases the columns for all.
			CxxViewResult columns = ColumnFactory.CreateColumns(tabularHierarchyRowReader, "ExternalHierarchy", dataManager.Properties.GetStandardProperties(), dataManager.Properties, gmr, session,
				false, new PartialDataLoadReport(), new ResultProperties(), null, false);

			List<CxxDataColumn> columnsWithoutNodeIds = new List<CxxDataColumn>();
			List<CxxDataColumn> allAttributeColumns = new List<CxxDataColumn>();
			CxxDataColumn nodeColumn = null;
			CxxDataColumn parentIdColumn = null;

			CxxDataColumn levelColumn = null;
			CxxDataColumn heightsColumn = null;
			CxxDataColumn leafOrderColumn = null;

			// Names match case-insensitively. A type or validity failure returns at once, so when
			// several structural columns are bad, the first in table order is reported.
			foreach (CxxDataColumn column in columns.Columns)
			{
				if (string.Equals(column.Properties.Name, "NodeID", StringComparison.OrdinalIgnoreCase))
				{
					nodeColumn = column;
					allAttributeColumns.Add(column);

					if (nodeColumn.Properties.DataType != DataType.Integer)
					{
						invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidDataType, "NodeID", DataType.Integer);
						return false;
					}
					// NodeID must be unique and non-empty, because each node is later found
					// through the single row holding its value.
					if (!nodeColumn.InternalRowValues.AllValuesAreUnique())
					{
						invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresUniqueNodeIndices;
						return false;
					}
					if (nodeColumn.InternalRowValues.HasInvalidRows)
					{
						invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresValidNodeIndices;
						return false;
					}
					continue;
				}
				// Only the type of ParentID is checked; a ParentID that matches no NodeID makes
				// that node a root.
				if (string.Equals(column.Properties.Name, "ParentID", StringComparison.OrdinalIgnoreCase))
				{
					parentIdColumn = column;
					allAttributeColumns.Add(column);
					if (parentIdColumn.Properties.DataType != DataType.Integer)
					{
						invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidDataType, "ParentID", DataType.Integer);
						return false;
					}
					continue;
				}
				if (string.Equals(column.Properties.Name, "PruningLevel", StringComparison.OrdinalIgnoreCase))
				{
					levelColumn = column;
					allAttributeColumns.Add(column);
					if (levelColumn.Properties.DataType != DataType.Integer)
					{
						invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidDataType, "PruningLevel", DataType.Integer);
						return false;
					}
					// Every node needs a PruningLevel, since its value index becomes the node's
					// level.
					if (levelColumn.InternalRowValues.HasInvalidRows)
					{
						invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresValidLevelIndices;
						return false;
					}
					continue;
				}
				if (string.Equals(column.Properties.Name, "Height", StringComparison.OrdinalIgnoreCase))
				{
					heightsColumn = column;
					allAttributeColumns.Add(column);
					if (!heightsColumn.Properties.DataType.IsNumeric)
					{
						invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidDataType, "Height", "Numeric");
						return false;
					}
					if (heightsColumn.InternalRowValues.HasInvalidRows)
					{
						invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresValidHeights;
						return false;
					}
					continue;
				}
				// Empty LeafOrder rows are not rejected; nodes not picked as the first row of a
				// distinct LeafOrder value are numbered after the leaves as internal nodes.
				if (string.Equals(column.Properties.Name, "LeafOrder", StringComparison.OrdinalIgnoreCase))
				{
					leafOrderColumn = column;
					allAttributeColumns.Add(column);
					if (leafOrderColumn.Properties.DataType != DataType.Integer)
					{
						invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidDataType, "LeafOrder", DataType.Integer);
						return false;
					}
					continue;
				}
				columnsWithoutNodeIds.Add(column);
			}
			// Missing columns are reported in this fixed order, whatever the table order.
			if (nodeColumn == null)
			{
				invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresColumnNamed, "NodeID");
				return false;
			}
			if (parentIdColumn == null)
			{
				invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresColumnNamed, "ParentID");
				return false;
			}
			if (levelColumn == null)
			{
				invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresColumnNamed, "PruningLevel");
				return false;
			}
			if (heightsColumn == null)
			{
				invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresColumnNamed, "Height");
				return false;
			}
			if (leafOrderColumn == null)
			{
				invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresColumnNamed, "LeafOrder");
				return false;
			}

			// Non-structural columns come after all structural ones and keep their table order;
			// they form the leaf-key components.
			foreach (CxxDataColumn column in columnsWithoutNodeIds)
			{
				allAttributeColumns.Add(column);
			}

			//  create mappings etc. now since we have validated the input
			IndexSet leaves;
			IndexSet roots;
			CxxDataColumn<double> heights;
			IndexMap originalLevelMap;
			IndexMap sortedNodesMap;
			IndexMap originalParentMap;
			IndexMap leftmostMap;
			IndexMap rightmostMap;

			// On failure several outputs stay null, so invalidCause must be checked before any of
			// them is used.
			InitRuntimeProperties(nodeColumn, parentIdColumn, levelColumn, heightsColumn, leafOrderColumn,
							  out leaves, out roots, out heights,
							  out originalLevelMap, out sortedNodesMap, out originalParentMap,
							  out leftmostMap, out rightmostMap,
							  out invalidCause);

			// InitRuntimeProperties signals failure only through invalidCause, which is null on
			// success.
			if (!string.IsNullOrEmpty(invalidCause))
			{
				return false;
			}

			// This first instance uses an identity map over the leaves, which passes the
			// constructor check and lets GetLeafKeys run; when the row map is built, it is
			// replaced by an instance sharing the same columns and maps.
			ExternalHierarchy returnValue = new ExternalHierarchy(allAttributeColumns, columns, leaves, roots, originalParentMap, originalLevelMap,
															  sortedNodesMap, leftmostMap, rightmostMap, heights, (CxxDataColumn<int>)leafOrderColumn, new Collections.IdentityIndexMap(leaves.Count), gmr);
			if (!ignoreRowIndexMap)
			{
				// Build the mapping that maps the clustered rows to the root rows.
				List<ICategoryKey> leafKeys = new List<ICategoryKey>(returnValue.GetLeafKeys(categoryKeyFactory));
				// GetLeafKeys yields keys in ascending LeafOrder, so a key's position in leafKeys
				// is its leaf position.
				Set<ICategoryKey> leafOrderPermutation = new Set<ICategoryKey>(leafKeys);
				Set<ICategoryKey> validationLeafOrderPermutation = new Set<ICategoryKey>(runtimeLeafIdentifiers);
				Dictionary<ICategoryKey, int> leafKeyToIndexLookup = new Dictionary<ICategoryKey, int>();
				int index = 0;
				// Each leaf key maps to its leaf position, or -1 when no runtime identifier equals
				// it. With no attribute columns every leaf gets the same empty key instance, so
				// more than one leaf fails the duplicate check here.
				foreach (ICategoryKey leafKey in leafKeys)
				{
					if (leafKeyToIndexLookup.ContainsKey(leafKey))
					{
						// Disposing releases the shared column storage before failure is returned.
						returnValue.Dispose();
						invalidCause = Elteno.Dxp.Data.Properties.Resources.HeatMapClusteringIssueDuplicateImportedLeafKeys;
						return false;
					}
					if (validationLeafOrderPermutation.Contains(leafKey))
					{
						leafKeyToIndexLookup.Add(leafKey, index);
					}
					else
					{
						leafKeyToIndexLookup.Add(leafKey, -1);
					}
					index++;
				}
				List<int> runtimeLeafOrderPermutation = new List<int>();
				// Collects, per runtime position, the matched leaf position or -1. Example: leaf
				// keys [A, B, C] and runtime identifiers [C, X, A] give [2, -1, 0].
				foreach (ICategoryKey runtimeLeafIdentifier in runtimeLeafIdentifiers)
				{
					if (leafOrderPermutation.Contains(runtimeLeafIdentifier))
					{
						int leafOrder = leafKeyToIndexLookup[runtimeLeafIdentifier];
						runtimeLeafOrderPermutation.Add(leafOrder);
					}
					else
					{
						runtimeLeafOrderPermutation.Add(-1);
					}
				}

				// Base rows are runtime positions and derived rows are leaf positions; Combine
				// looks up the base row for each leaf to find its runtime row.
				IndexMap runtimeLeafOrderMap = new IndexMap(runtimeLeafOrderPermutation);
				// For each leaf, the root rows are those that rowToRootIndexMap maps onto the
				// matched runtime row; the result maps root rows to leaf positions.
				Collections.ManyToManyRowIndexMap finalIndexMap = new Collections.ManyToManyRowIndexMap(Combine(leaves.Count, runtimeLeafOrderMap, rowToRootIndexMap));
				returnValue = new ExternalHierarchy(allAttributeColumns, columns,
						leaves, roots, originalParentMap, originalLevelMap, sortedNodesMap, leftmostMap, rightmostMap, heights, (CxxDataColumn<int>)leafOrderColumn, finalIndexMap, gmr);

			}

			// Level heights must not rise as the level index grows; equal heights pass. Example:
			// 5, 3, 3, 1 is accepted, while 5, 2, 4 fails at level 2. LevelHeight takes the
			// maximum over each level's nodes.
			double lastHeight = double.MaxValue;
			for (int i = 0; i < returnValue.LevelCount; i++)
			{
				double height = returnValue.LevelHeight(i);
				if (lastHeight < height)
				{
					invalidCause = Localization.Format(Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresDecreasingHeightsWithIncreasingLevels);
					returnValue.Dispose();
					return false;
				}
				lastHeight = height;
			}

			externalHierarchy = returnValue;
			return true;
		}

		/// <summary>
		/// Lazily yields, for each leaf position in order, the rows of rootToRowIndexMap that map
		/// to the runtime row matched with that leaf; yields nothing when the map is null.
		/// </summary>
		private static IEnumerable<IndexSet> Combine(int hierarchyRowCount, IndexMap matchedToExternalMap, IRowIndexMap rootToRowIndexMap)
		{
			if (rootToRowIndexMap != null)
			{
				for (int externalRow = 0; externalRow < hierarchyRowCount; ++externalRow)
				{
					int matchedRow = matchedToExternalMap.GetBaseRowIndex(externalRow);

					yield return rootToRowIndexMap.GetBaseRowIndexes(matchedRow);
				}
			}
		}

		public override IndexSet GetRowsForNode(int nodeIndex)
		{
			// The node's leaf range is turned into root-table rows through the root-row map.
			IndexSet innerMatchedRows = GetRowsForNodeCore(nodeIndex);
			return this.rootToDerivedIndexMap.GetBaseRowIndexes(innerMatchedRows);
		}

		protected override IndexSet GetRowsForNodeCore(int nodeIndex)
		{
			// Works only because creation checked that every node's leaves form one unbroken run
			// in leaf order; for example, leftmost 3 and rightmost 6 give leaf positions 3, 4, 5
			// and 6.
			IndexSet returnValue = new IndexSet(this.leaves.Count, false);
			int left = nodeToLeftmostLeafNodeMap.GetDerivedRowIndex(nodeIndex);
			int right = nodeToRightmostLeafNodeMap.GetDerivedRowIndex(nodeIndex);
			returnValue.AddIndexes(left, right - left + 1);
			return returnValue;
		}

		public override bool IsLeaf(int nodeIndex)
		{
			// A node counts as a leaf when it has no children, not by membership in Leaves.
			return GetChildren(nodeIndex).IsEmpty;
		}

		public override IndexSet GetChildren(int nodeIndex)
		{
			// Children are the inner nodes whose parent is this node's inner index, returned as
			// public indexes.
			int innerNodeIndex = nodeToSortedNodesMap.GetBaseRowIndex(nodeIndex);
			return nodeToSortedNodesMap.GetDerivedRowIndexes(nodeToParentMap.GetBaseRowIndexes(innerNodeIndex));
		}

		public override int GetParent(int nodeIndex)
		{
			// Returns the parent's public index; GetNode's upward walk stops when this yields -1.
			int innerNodeIndex = nodeToSortedNodesMap.GetBaseRowIndex(nodeIndex);
			return nodeToSortedNodesMap.GetDerivedRowIndex(nodeToParentMap.GetDerivedRowIndex(innerNodeIndex));
		}

		/// <summary>
		/// Builds one label per root-table row, naming the node that covers the row at the given
		/// level, or an empty item when the row is not in the hierarchy. The column origin cites
		/// every column of the defining table.
		/// </summary>
		public override ColumnBuilder<string> CreatePruneColumn(Collections.IDataPropertyContainer props, DisposableCollection disposable, int level)
		{
			ImmutableListBuilder<ColumnOrigin> columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
			foreach (CxxDataColumn column in this.columnStorage.Columns)
			{
				columnOrigins.Add(column.ColumnOrigin);
			}
			ColumnBuilder<string> returnValue = new ColumnBuilder<string>(columnStorage.Session, this.globalMethodRegistry, props, Data.ColumnOrigin.Indirect(OriginCalculationType.DendrogramPruningColumn, columnOrigins.Build()), disposable);
			for (int i = 0; i < rootToDerivedIndexMap.BaseRowCount; i++)
			{
				int node = GetNode(i, level);
				if (node == -1)
				{
					returnValue.AddInvalidItem();
				}
				else
				{
					// Using the 1-based index value of the node should be copacetic because the data uses this indexing system.
					if (IsLeaf(node))
					{
						// Leaves are marked with a star, for example leaf position 0 becomes "*1".
						returnValue.AddItem(Localization.FormatInvariant("*{0}", node + 1));
					}
					else
					{
						// The current node indexing system gives the highest node index to the root node.
						// For better presentation we assign the lowest index to the root node.
						returnValue.AddItem(Localization.FormatInvariant("{0}", NodeCount - node));
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Maps the root row to its leaf position, then climbs ancestors while the parent's
		/// looked-up level is greater than the requested level; returns -1 when the row is outside
		/// the hierarchy.
		/// </summary>
		public override int GetNode(int rowIndex, int level)
		{
			int innerMappedRowIndex = rootToDerivedIndexMap.GetDerivedRowIndex(rowIndex);
			// The row must be in this hierarchy.
			if (innerMappedRowIndex == -1)
			{
				return -1;
			}

			rowIndex = innerMappedRowIndex;
			// retval stays -1 when the mapped position is not among the leaves.
			int retval = Leaves.HasIndex(rowIndex) ? rowIndex : -1;

			int nextToRetvalIndex = retval;
			int parent = GetParent(retval);
			while (parent != -1 && nodeToLevelMap.GetDerivedRowIndex(nodeToSortedNodesMap.GetDerivedRowIndex(parent)) > level)
			{
				nextToRetvalIndex = parent;
				parent = GetParent(nextToRetvalIndex);
			}

			// nextToRetvalIndex is -1 only when retval is -1, which is accepted only for a
			// hierarchy with at most one leaf.
			if (nextToRetvalIndex == -1)
			{
				Elteno.Dxp.Internal.Utilities.Robustness.Validate(Leaves.Count <= 1, Localization.FormatInvariant("Expected <= 1 leaves."));
				return retval;
			}

			// A parent exactly at the requested level is the answer.
			if (nodeToLevelMap.GetDerivedRowIndex(nodeToSortedNodesMap.GetDerivedRowIndex(parent)) == level)
			{
				return parent;
			}

			if (GetChildren(parent).HasIndex(nextToRetvalIndex))
				return nextToRetvalIndex;

			if (GetChildren(parent).HasIndex(this.nodeToSortedNodesMap.GetBaseRowIndex(nodeToLevelMap.GetBaseRowIndex(level))))
			{
				foreach (int child in GetChildren(parent))
				{
					if (nodeToLevelMap.GetDerivedRowIndex(nodeToSortedNodesMap.GetDerivedRowIndex(child)) == level)
					{
						return child;
					}
				}
				throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Could not determine node index.");
			}
			return parent;
		}

		public override double GetNodeHeight(int nodeIndex)
		{
			// nodeIndex is a public index, because heights were built in public order.
			return (double)this.heights.InternalRowValues[nodeIndex];
		}

		public override double LevelHeight(int levelIndex)
		{
			// Collects the inner nodes at the level, converts them to public indexes and keeps the
			// largest height; an empty level gives negative infinity.
			IndexSet levelRows = nodeToLevelMap.GetBaseRowIndexes(levelIndex);
			IndexSet sortedNodeIndexes = nodeToSortedNodesMap.GetDerivedRowIndexes(levelRows);
			double height = double.NegativeInfinity;
			foreach (int i in sortedNodeIndexes)
			{
				height = Math.Max(height, GetNodeHeight(i));
			}

			return height;
		}

		public override double LevelPresentationHeight(int levelIndex)
		{
			return LevelHeight(levelIndex);
		}

		public override int LevelIndex(int nodeIndex)
		{
			// The level map is keyed by inner index, so the public index is converted first.
			int innerNodeIndex = nodeToSortedNodesMap.GetBaseRowIndex(nodeIndex);
			return nodeToLevelMap.GetDerivedRowIndex(innerNodeIndex);
		}

		/// <summary>
		/// Yields one key per leaf in ascending LeafOrder, built from the non-structural columns,
		/// with null for empty values.
		/// </summary>
		public override IEnumerable<ICategoryKey> GetLeafKeys(Visuals.ICategoryKeyFactory categoryKeyFactory)
		{
			HashSet<string> columnToIgnore = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			columnToIgnore.Add("NodeID");
			columnToIgnore.Add("ParentID");
			columnToIgnore.Add("PruningLevel");
			columnToIgnore.Add("Height");
			columnToIgnore.Add("LeafOrder");
			int leafCount = this.leaves.Count;

			// Create the row builder
			DataRowCursorBuilder builder = new DataRowCursorBuilder(this.columnStorage, EmptyDataPropertyRegistry.Instance, this.globalMethodRegistry, columnStorage.Session);
			List<IDataRowCompatibleCursor> cursors = new List<IDataRowCompatibleCursor>();
			foreach (CxxDataColumn dataColumn in this.attributeColumns)
			{
				if (!columnToIgnore.Contains(dataColumn.Name))
				{
					cursors.Add(builder.Create(dataColumn));
				}
			}
			if (cursors.Count == 0)
			{
				// With no attribute columns, every leaf gets this same empty key instance.
				ICategoryKey emptyKey = categoryKeyFactory.Create();
				for (int i = 0; i < leafCount; i++)
				{
					yield return emptyKey;
				}
			}
			else
			{
				// Only rows with a LeafOrder value are read, in ascending order, so key position
				// follows leaf position.
				builder.WhereValid(this.leafOrderColumn);
				builder.AddOrderBy(builder.Create(this.leafOrderColumn), SortOrder.Ascending);

				foreach (CursorRow row in builder.Build())
				{
					// Values come from the per-column cursors for the current row; component order
					// follows attributeColumns.
					object[] values = new object[cursors.Count];
					for (int i = 0; i < cursors.Count; i++)
					{
						values[i] = cursors[i].IsCurrentValueValid ? cursors[i].CurrentValueAsObject : null;
					}
					yield return categoryKeyFactory.Create(values);
				}
			}
		}


		public override CxxViewResult Export(string description)
		{
			// Create a clone because otherwise they would dispose each other
			this.columnStorage.CloneUnderlyingView();
			// The returned result carries the description as its Description property and reuses
			// the storage's session and method registry.
			ResultProperties resultProperties = new ResultProperties();
			resultProperties.SetProperty("Description", description);
			return new CxxViewResult(this.columnStorage.View, resultProperties, this.columnStorage.Session, globalMethodRegistry, false, null, null);
		}

		public override void Dispose()
		{
			// Releases the defining-table columns, then removes the derived heights table from the
			// session's column manager.
			this.columnStorage.Dispose();

			if (heights != null)
			{
				heights.CxxSession.ColumnManager.Tables.Remove(this.heights.TableId);
			}			
		}


		#region Initialization
		/// <summary>
		/// Runs the build steps in order, each using the previous ones: parent and level maps keyed
		/// by inner index, the public numbering, roots, a cycle check, heights in public order, the
		/// leaf set and leaf ranges. It stops at the first failure with invalidCause set.
		/// </summary>
		private static void InitRuntimeProperties(CxxDataColumn nodeColumn, CxxDataColumn parentColumn, CxxDataColumn levelColumn,
											  CxxDataColumn originalHeightsColumn, CxxDataColumn leafOrderColumn, out IndexSet leaves, out IndexSet roots, out CxxDataColumn<double> heights,
											out IndexMap nodeToLevelMap, out IndexMap nodeToSortedNodesMap, out IndexMap nodeToParentMap,
											out IndexMap nodeToLeftmostLeafNodeMap, out IndexMap nodeToRightmostLeafNodeMap, out string invalidCause)
		{
			leaves = null;
			roots = null;
			heights = null;
			nodeToLeftmostLeafNodeMap = null;
			nodeToRightmostLeafNodeMap = null;

			/******************/
			/* Mappings       */
			/******************/
			BuildOriginalNodeParentLevelMappings(nodeColumn, parentColumn, levelColumn, out nodeToParentMap, out nodeToLevelMap);

			if (!TryBuildSortedNodesMapping(nodeColumn, leafOrderColumn, out nodeToSortedNodesMap, out invalidCause))
			{
				return;
			}

			/*********/
			/* Roots */
			/*********/
			FindRootsAmongSortedNodes(nodeToParentMap, nodeToSortedNodesMap, out roots);
			if (IsCyclic(nodeToParentMap, nodeToSortedNodesMap, roots))
			{
				invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableIsCyclic;
				return;
			}

			/***********/
			/* Heights */
			/***********/
			AssignHeights(nodeColumn, nodeToSortedNodesMap, originalHeightsColumn, leafOrderColumn, out heights);

			/****************/
			/* Leaves       */
			/****************/
			int totalNodeCount = nodeToParentMap.BaseRowCount;
			leaves = new IndexSet(totalNodeCount, false);
			// Leaves are public indexes 0 up to the number of distinct LeafOrder values minus one,
			// because TryBuildSortedNodesMapping numbered them first.
			leaves.AddIndexes(0, leafOrderColumn.DistinctValues.Count);

			/****************/
			/* Leftmost etc */
			/****************/
			BuildNodeToLeftMostAndRightMostMaps(nodeToParentMap, nodeToSortedNodesMap,
											roots, leaves, out nodeToLeftmostLeafNodeMap, out nodeToRightmostLeafNodeMap, out invalidCause);
		}

		/// <summary>
		/// Walks down from every root, one frontier at a time, through the nodes whose parent is in
		/// the frontier. A node reached twice means a cycle, and so does any node never reached,
		/// since nodes on a loop such as A parent of B and B parent of A have no root above them.
		/// </summary>
		private static bool IsCyclic(IRowIndexMap nodeToParentMap, IRowIndexMap nodeToSortedNodesMap, IndexSet roots)
		{
			int nodeCount = nodeToParentMap.BaseRowCount;
			IndexSet visitedNodes = new IndexSet(nodeCount, false);

			if (roots.IsFull) // Every node is a root, so there can be no cycle
			{
				return false;
			}

			foreach (int root in roots)
			{
				int innerNodeIndex = nodeToSortedNodesMap.GetBaseRowIndex(root);
				if (visitedNodes.HasIndex(innerNodeIndex))
				{
					return true;
				}

				visitedNodes.AddIndex(innerNodeIndex);
				// This set holds the nodes whose parent is this root, that is, its children.
				IndexSet parents = nodeToParentMap.GetBaseRowIndexes(innerNodeIndex);
				while (parents.Count > 0)
				{
					if (visitedNodes.Intersects(parents))
					{
						return true;
					}
					visitedNodes.AddIndexes(parents);
					// Only frontier nodes that have at least one child are expanded further.
					IndexSet nodesWithValidParents = new IndexSet(nodeToParentMap.DerivedRowCount, false);
					foreach (int nodeWithParent in parents)
					{
						if (nodeToParentMap.GetBaseRowIndex(nodeWithParent) >= 0)
						{
							nodesWithValidParents.AddIndex(nodeWithParent);
						}
					}
					parents = nodeToParentMap.GetBaseRowIndexes(nodesWithValidParents);
				}
			}

			// Example: with 4 nodes and only 3 visited, the unreached node is counted as cyclic.
			return visitedNodes.Count < nodeCount;
		}

		/// <summary>
		/// Computes, for each public node, the number of leaves below it and its leftmost and
		/// rightmost leaf positions, using explicit stacks, then requires each node's leaf count to
		/// equal the width of its range. Example: a node over leaves 2 and 5 has range width 4 but
		/// only 2 leaves, so the leaf ordering is rejected.
		/// </summary>
		private static void BuildNodeToLeftMostAndRightMostMaps(IndexMap nodeToParentMap, IndexMap nodeToSortedNodesMap,
			   IndexSet roots, IndexSet leaves, out IndexMap nodeToLeftmostLeafNodeMap, out IndexMap nodeToRightmostLeafNodeMap, out string invalidCause)
		{
			// This method has been modified to use an iterative algorithm to perform the tree traversal,
			// because the number of nodes can be very large and overflow the default program stack.
			invalidCause = null;
			using (Timing.BeginBlock("BuildNodeToLeftMostAndRightMostMaps"))
			{
				int nodeCount = nodeToParentMap.BaseRowCount;
				using (DoubleArrayFromPool numberOfLeavesBelowNode = new DoubleArrayFromPool(nodeCount))
				using (DoubleArrayFromPool leftmostLeafForNode = new DoubleArrayFromPool(nodeCount))
				using (DoubleArrayFromPool rightmostLeafForNode = new DoubleArrayFromPool(nodeCount))
				{
					double[] leavesInNode = numberOfLeavesBelowNode.Array;
					double[] leftLimitOfNode = leftmostLeafForNode.Array;
					double[] rightLimitOfNode = rightmostLeafForNode.Array;

					// Implement iterative tree traversal starting at each root because the structure must support a forest.
					Stack<int> nodeStack = new Stack<int>(); // Node call-stack
					Stack<int> childStack = new Stack<int>(); // Child call-stack

					// nodeStack holds the path from the current root; childStack holds, per frame,
					// the last child visited, or -1 before the first.
					foreach (int rootIndex in roots)
					{
						nodeStack.Push(rootIndex);
						childStack.Push(-1);

						while (nodeStack.Count != 0)
						{
							int currentNode = nodeStack.Peek();

							if (leaves.HasIndex(currentNode))
							{
								leavesInNode[currentNode] = 1.0;
								leftLimitOfNode[currentNode] = currentNode;
								rightLimitOfNode[currentNode] = currentNode;
								nodeStack.Pop();
								childStack.Pop();
							}
							else
							{
								int innerCurrentNodeIndex = nodeToSortedNodesMap.GetBaseRowIndex(currentNode);
								IndexSet parents = nodeToParentMap.GetBaseRowIndexes(innerCurrentNodeIndex);
								// A node outside the leaf set with no children cannot get a leaf
								// range, so the table is rejected.
								if (parents.Count == 0)
								{
									// If this node is detached from any root then the hierarchy is invalid.
									nodeToLeftmostLeafNodeMap = null;
									nodeToRightmostLeafNodeMap = null;
									invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableMissingNodes;
									return;
								}
								IndexSet children = nodeToSortedNodesMap.GetDerivedRowIndexes(parents);

								int nextChild = childStack.Pop();
								if (nextChild == -1)
								{
									nextChild = children.First; // First time with this parent node.
								}
								else
								{
									// GetNextIndex gives the child after the last one visited, or
									// -1 when none are left, which triggers the post-order step
									// below.
									nextChild = children.GetNextIndex(nextChild);
								}
								childStack.Push(nextChild);

								if (nextChild == -1)
								{
									// All children of current node has been visited. Go back up a level.
									nodeStack.Pop();
									childStack.Pop();

									// Limits start at opposite infinities so the first child's
									// values replace them.
									leftLimitOfNode[currentNode] = double.PositiveInfinity;
									rightLimitOfNode[currentNode] = double.NegativeInfinity;

									foreach (int child in children)
									{
										leavesInNode[currentNode] += leavesInNode[child];
										leftLimitOfNode[currentNode] = Math.Min(leftLimitOfNode[child], leftLimitOfNode[currentNode]);
										rightLimitOfNode[currentNode] = Math.Max(rightLimitOfNode[child], rightLimitOfNode[currentNode]);
									}
								}
								else
								{
									// Recursive call into this child.
									nodeStack.Push(nextChild);
									childStack.Push(-1); // We have not yet visited any children of this node.
								}
							}
						}
					}

					// The pooled arrays hold leaf positions as doubles, which are truncated to int
					// here.
					nodeToLeftmostLeafNodeMap = new IndexMap(new List<int>(EnumerateIndexes(leftmostLeafForNode, nodeCount)));
					nodeToRightmostLeafNodeMap = new IndexMap(new List<int>(EnumerateIndexes(rightmostLeafForNode, nodeCount)));

					// Every node's leaves must form an unbroken run, which GetRowsForNodeCore
					// relies on.
					for (int i = 0; i < nodeCount; ++i)
					{
						int left = nodeToLeftmostLeafNodeMap.GetDerivedRowIndex(i);
						int right = nodeToRightmostLeafNodeMap.GetDerivedRowIndex(i);
						int length = right - left + 1;
						if (leavesInNode[i] != length)
						{
							invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableColumnHasInvalidLeafOrdering;
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Lazily casts the first count entries of a pooled array to int.
		/// </summary>
		private static IEnumerable<int> EnumerateIndexes(DoubleArrayFromPool indexesProvider, int count)
		{
			double[] indexes = indexesProvider.Array;
			for (int ii = 0; ii < count; ii++)
			{
				yield return (int)indexes[ii];
			}
		}

		/// <summary>
		/// Builds a Real column where row i holds the Height of the node with public index i, read
		/// from the one table row holding that node's NodeID value index.
		/// </summary>
		private static void AssignHeights(CxxDataColumn nodeColumn, IndexMap nodeToSortedNodesMap,
									  CxxDataColumn originalHeightsColumn, CxxDataColumn leafOrderColumn, out CxxDataColumn<double> heights)
		{
			using (DisposableCollection disposableCollection = new DisposableCollection())
			{
				// The new column keeps the height column's properties and records that it derives
				// from the Height, NodeID and LeafOrder columns.
				DataColumnProperties heightProps = DataColumnProperties.Create(DataType.Real, originalHeightsColumn.Properties);
				ColumnOrigin heightColumnOrigins = ColumnOrigin.Combine(originalHeightsColumn.ColumnOrigin,
					ColumnOrigin.Indirect(OriginCalculationType.ExternalDendrogramHierarchy, nodeColumn.ColumnOrigin, leafOrderColumn.ColumnOrigin));
				ColumnBuilder<double> heightBuilder = new ColumnBuilder<double>(nodeColumn.CursorContext.TypeCheckContext.Session, nodeColumn.CursorContext.TypeCheckContext.GlobalMethodRegistry, heightProps,
					heightColumnOrigins, disposableCollection);

				int nodeCount = nodeToSortedNodesMap.BaseRowCount;
				IList<int> nodeValueIndexList = new List<int>(nodeCount);
				for (int i = 0; i < nodeCount; i++)
				{
					nodeValueIndexList.Add(nodeToSortedNodesMap.GetBaseRowIndex(i));
				}

				IList<int> mappedHeightIndexList = GetFirstRowIndexesForListOfValues(nodeColumn, nodeValueIndexList);

				for (int i = 0; i < nodeCount; i++)
				{
					int rowIndex = mappedHeightIndexList[i];
					double mappedValue = originalHeightsColumn.GetNumericValue(rowIndex).ValidValue;
					heightBuilder.AddItem(mappedValue);
				}

				heights = (CxxDataColumn<double>)heightBuilder.Build();
			}
		}

		/// <summary>
		/// This is used to optimize the nested loop required to fetch all the corresponding values. With very large count values this algorithm is considerably faster
		/// than using the nested loop.
		/// </summary>
		private static IList<int> GetFirstRowIndexesForListOfValues(CxxDataColumn column, IList<int> valueIndexes)
		{
			int[] valueIndexArray = new int[column.DistinctValueMap.RowCount];
			column.DistinctValueMap.GetValueIndexes(0, column.DistinctValueMap.RowCount - 1, valueIndexArray);
			Dictionary<int, int> distinctValueMap = new Dictionary<int, int>();
			for (int i = 0; i < valueIndexArray.Length; i++)
			{
				int index = valueIndexArray[i];
				// Rows are scanned upward, so the first row stored for a value index is already
				// the lowest.
				if (distinctValueMap.ContainsKey(index))
				{
					if (i < distinctValueMap[index])
					{
						distinctValueMap[index] = i;
					}
				}
				else
				{
					distinctValueMap.Add(index, i);
				}
			}
			IList<int> targetValueIndexList = new List<int>();
			foreach (int valueIndex in valueIndexes)
			{
				if (distinctValueMap.ContainsKey(valueIndex))
				{
					targetValueIndexList.Add(distinctValueMap[valueIndex]);
				}
				else
				{
					targetValueIndexList.Add(-1);
				}
			}
			return targetValueIndexList;

		}

		/// <summary>
		/// A public node is a root when its inner node has no parent in the parent map; roots are
		/// returned as public indexes.
		/// </summary>
		private static void FindRootsAmongSortedNodes(IndexMap nodeToParentMap, IndexMap nodeToSortedNodesMap, out IndexSet roots)
		{
			int totalNodeCount = nodeToParentMap.BaseRowCount;
			roots = new IndexSet(totalNodeCount, false);
			for (int i = 0; i < totalNodeCount; i++)
			{
				int innerNodeIndex = nodeToSortedNodesMap.GetBaseRowIndex(i);
				if (nodeToParentMap.GetDerivedRowIndexes(innerNodeIndex).IsEmpty)
				{
					roots.AddIndex(i);
				}
			}
		}

		/// <summary>
		/// Numbers the nodes publicly: for LeafOrder value index k, the node on the first row with
		/// that value gets k, and every other node follows from leafCount upward in inner index
		/// order. Example: with 2 distinct LeafOrder values and 5 nodes, the leaves get 0 and 1 and
		/// the other three get 2, 3 and 4. Returns false when a LeafOrder value index has no row.
		/// </summary>
		private static bool TryBuildSortedNodesMapping(CxxDataColumn nodeColumn, CxxDataColumn leafOrderColumn, out IndexMap nodeToSortedNodesMap, out string invalidCause)
		{
			invalidCause = null;
			nodeToSortedNodesMap = null;

			int totalNodeCount = nodeColumn.DistinctValues.Count;
			int[] sortedLeafNodes = new int[totalNodeCount];

			int leafCount = leafOrderColumn.DistinctValues.Count;
			IList<int> distinctLeafOrderValueIndexList = new List<int>(leafCount);
			for (int i = 0; i < leafCount; i++)
			{
				distinctLeafOrderValueIndexList.Add(i);
			}
			int[] nodeValueIndexes = new int[nodeColumn.DistinctValueMap.RowCount];
			nodeColumn.DistinctValueMap.GetValueIndexes(0, nodeColumn.DistinctValueMap.RowCount - 1, nodeValueIndexes);
			IList<int> leafOrderFirstValueIndexList = GetFirstRowIndexesForListOfValues(leafOrderColumn, distinctLeafOrderValueIndexList);

			IndexSet leafNodesIndexSet = new IndexSet(totalNodeCount, false);
			for (int leafOrder = 0; leafOrder < leafCount; leafOrder++)
			{
				int firstMappedRowIndex = leafOrderFirstValueIndexList[leafOrder];
				if (firstMappedRowIndex == -1)
				{
					// If the leaf orders don't cover the values properly.
					invalidCause = Elteno.Dxp.Data.Properties.Resources.HierarchyDefiningTableRequiresUniqueLeafOrders;
					return false;
				}

				// The NodeID value index at that row identifies the leaf.
				int nodeValueIndex = nodeValueIndexes[firstMappedRowIndex];
				leafNodesIndexSet.AddIndex(nodeValueIndex);
				sortedLeafNodes[nodeValueIndex] = leafOrder;
			}

			int nextIndex = leafOrderColumn.DistinctValues.Count;
			foreach (int innerNodeIndex in leafNodesIndexSet.Not())
			{
				sortedLeafNodes[innerNodeIndex] = nextIndex;
				++nextIndex;
			}

			nodeToSortedNodesMap = new IndexMap(sortedLeafNodes);
			return true;
		}

		/// <summary>
		/// Fills, per inner node index, the parent's inner index (-1 when ParentID names no NodeID)
		/// and the PruningLevel value index, both read from the one row holding that NodeID.
		/// </summary>
		private static void BuildOriginalNodeParentLevelMappings(CxxDataColumn nodeColumn, CxxDataColumn parentColumn, CxxDataColumn levelColumn, out IndexMap nodeToParentMap, out IndexMap nodeToLevelMap)
		{
			using (Timing.BeginBlock("Building node to parent mapping."))
			{
				Collections.PageableListSettings pageableListSettings = new Collections.PageableListSettings();
				// Make node ID to parent ID mapping
				Collections.PageableList<int> nodeToParentMapValues = new Collections.PageableList<int>(pageableListSettings);
				Collections.PageableList<int> nodeToLevelMapValues = new Collections.PageableList<int>(pageableListSettings);

				int nodeCount = nodeColumn.DistinctValues.Count;
				IList<int> nodeValueIndexList = new List<int>(nodeCount);
				for (int i = 0; i < nodeCount; i++)
				{
					nodeValueIndexList.Add(i);
				}
				Dictionary<int, int> mapForMatchingNodeToRowIndex = new Dictionary<int, int>();
				int mapForMatchingRowIndex = 0;
				// A NodeID's position in DistinctValues is taken as its inner index, so a ParentID
				// value can be turned into the same index the loop below uses for nodes.
				foreach (int distinctValue in nodeColumn.DistinctValues)
				{
					mapForMatchingNodeToRowIndex.Add(distinctValue, mapForMatchingRowIndex);
					mapForMatchingRowIndex++;
				}

				IList<int> mappedNodeIndexList = GetFirstRowIndexesForListOfValues(nodeColumn, nodeValueIndexList);

				int[] levelValueIndexes = new int[levelColumn.DistinctValueMap.RowCount];
				levelColumn.DistinctValueMap.GetValueIndexes(0, levelColumn.DistinctValueMap.RowCount - 1, levelValueIndexes);

				for (int i = 0; i < nodeCount; i++)
				{
					int rowContainingNodeInChildren = mappedNodeIndexList[i];
					// ParentID is read as a number and looked up among the NodeID values.
					int parentNodeIndex = (int)parentColumn.GetNumericValue(rowContainingNodeInChildren).ValidValue;

					if (!mapForMatchingNodeToRowIndex.ContainsKey(parentNodeIndex))
					{
						nodeToParentMapValues.Add(-1);
					}
					else
					{
						int parentIndex = mapForMatchingNodeToRowIndex[parentNodeIndex];
						nodeToParentMapValues.Add(parentIndex);
					}
					// The stored level is the PruningLevel value index at that row, not the raw
					// number.
					int level = levelValueIndexes[rowContainingNodeInChildren];
					nodeToLevelMapValues.Add(level);
				}

				nodeToParentMap = new IndexMap(nodeToParentMapValues);
				nodeToLevelMap = new IndexMap(nodeToLevelMapValues);
			}
		}
		#endregion
	}

}
