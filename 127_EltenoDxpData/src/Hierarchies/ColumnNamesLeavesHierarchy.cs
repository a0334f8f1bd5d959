/*
 * Presents a hierarchy whose bottom level is a list of measure names, optionally hung beneath
 * every leaf of another, wrapped hierarchy. Node numbering comes from
 * ColumnNamesLeavesHierarchyMap. Indices below firstNewLeaf are the wrapped hierarchy's own nodes
 * and are delegated to it. Each index at or above firstNewLeaf is a new leaf whose value is the
 * measure name at (index - firstNewLeaf) modulo the measure count. Level queries follow the same
 * split: levels the wrapped hierarchy owns are delegated, and the last level answers with string
 * type, ColumnNames origin and columnNamesLevelName. Instances come only from
 * CreateColumnNamesLeavesHierarchy, which builds the map before the hierarchy.
 */
namespace Elteno.Dxp.Data.Hierarchies {
	using System.Collections.Generic;

	using System.Text;

	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal;

	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal sealed class ColumnNamesLeavesHierarchy : CxxDataHierarchy {
		/// <summary>
		/// Filled with the same strings as columnNames, so the formatted and raw values of a
		/// measure leaf are equal.
		/// </summary>
		private readonly IList<string> columnDisplayNames;
		private readonly IList<string> columnNames;
		private readonly ColumnNamesLeavesHierarchyMap columnNamesLeavesHierarchyMap;
		private readonly string columnNamesLevelName;
		/// <summary>
		/// First node index owned by this hierarchy rather than the wrapped one; 0 when nothing is
		/// wrapped.
		/// </summary>
		private readonly int firstNewLeaf;
		private readonly int rowCount;
		private readonly CxxDataColumn wrappedCategoryIndices;
		/// <summary>
		/// May be null; the hierarchy is then a single level of measure names, and every node index
		/// is at least firstNewLeaf (0), so the delegating branches are not reached.
		/// </summary>
		private readonly CxxDataHierarchy wrappedHierarchy;
		/// <summary>
		/// Read per row as offsets from the wrapped hierarchy's first leaf, as
		/// CreateLeafIndicesCursor shows.
		/// </summary>
		private readonly CxxDataColumn wrappedLeafIndices;
		private readonly string expression;
		private readonly bool isValid;
		private readonly string name;
		private readonly NestingMode nestingMode;

		/// <summary>
		/// The measure list is copied element by element, so later changes to the caller's list do
		/// not reach this hierarchy.
		/// </summary>
		private ColumnNamesLeavesHierarchy(int rowCount, CxxDataHierarchy otherHierarchy, CxxDataColumn wrappedCategoryIndices, CxxDataColumn wrappedLeafIndices, string columnNamesLevelName, IList<string> measures, ColumnNamesLeavesHierarchyMap columnNamesLeavesHierarchyMap) {
			this.columnNamesLeavesHierarchyMap = columnNamesLeavesHierarchyMap;
			this.wrappedCategoryIndices = wrappedCategoryIndices;
			this.wrappedLeafIndices = wrappedLeafIndices;
			this.rowCount = rowCount;
			this.columnNamesLevelName = columnNamesLevelName;
			this.name = "Hierarchy with Column names as leaves";
			this.expression = string.Empty;
			nestingMode = NestingMode.Nested;
			isValid = true;
			columnNames = new List<string>();
			columnDisplayNames = new List<string>();
			foreach (string columnName in measures) {
				columnNames.Add(columnName);
				columnDisplayNames.Add(columnName);
			}
			wrappedHierarchy = otherHierarchy;
			// Taken from the map so both agree on where the measure leaves start.
			firstNewLeaf = columnNamesLeavesHierarchyMap.FirstNewLeaf;
		}

		public override bool IsPartialHierarchy {
			get { return false; }
		}

		public override string Expression {
			get { return expression; }
		}

		public override bool IsValid {
			get { return isValid; }
		}

		public override string Name {
			get { return name; }
		}

		public override IndexSet Leaves {
			get { return columnNamesLeavesHierarchyMap.Leaves; }
		}

		public override int LevelCount {
			get { return columnNamesLeavesHierarchyMap.LevelCount; }
		}

		public override int NodeCount {
			get { return columnNamesLeavesHierarchyMap.NodeCount; }
		}

		public override IndexSet Roots {
			get { return columnNamesLeavesHierarchyMap.RootNodes; }
		}

		public override int RowCount {
			get { return rowCount; }
		}

		[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
		internal override NestingMode Nesting {
			get { return nestingMode; }
		}

		/// <summary>
		/// A supplied wrapped hierarchy is validated before the map reads its node count and
		/// leaves; measures must be non-null because its Count sizes the map.
		/// </summary>
		public static ColumnNamesLeavesHierarchy CreateColumnNamesLeavesHierarchy(int rowCount, CxxDataHierarchy otherHierarchy, CxxDataColumn wrappedCategoryIndices, CxxDataColumn wrappedLeafIndices, string columnNamesLevelName, IList<string> measures) {
			if (otherHierarchy != null) Robustness.Validate(otherHierarchy.IsValid, "otherHierarchy must be valid");
			ColumnNamesLeavesHierarchyMap wrappedHierarchyMap = new ColumnNamesLeavesHierarchyMap(rowCount, otherHierarchy, measures.Count);
			ColumnNamesLeavesHierarchy result = new ColumnNamesLeavesHierarchy(rowCount, otherHierarchy, wrappedCategoryIndices, wrappedLeafIndices, columnNamesLevelName, measures, wrappedHierarchyMap);
			return result;
		}

		/// <summary>
		/// Formats element i of the key with level i's formatter, uses the formatter's invalid text
		/// for nulls, and puts the level delimiter resource between elements; over a one-level
		/// wrapped hierarchy, a two-element key formats its first element with the wrapped
		/// formatter and its second as a string.
		/// </summary>
		public override string FormatCategoryKey(IList<object> categoryKey) {
			StringBuilder builder = new StringBuilder();
			int level = 0;
			string delim = string.Empty;
			foreach (object level1 in categoryKey) {
				builder.Append(delim);
				// Assigned after the append so no delimiter precedes the first element.
				delim = Elteno.Dxp.Data.Properties.Resources.LevelDelimiterDisplayString;
				IDataFormatter formatter = GetLevelFormatter(level);
				if (level1 != null) {
					builder.Append(formatter.Format(level1));
				} else {
					builder.Append(formatter.FormatInvalid(null));
				}
				level++;
			}
			return builder.ToString();
		}

		public override IndexSet GetChildren(int nodeIndex) {
			return columnNamesLeavesHierarchyMap.Children(nodeIndex);
		}

		/// <summary>
		/// Example: with firstNewLeaf 5 and measures A and B, node 8 gives (8 - 5) % 2 = 1, so B;
		/// node 4 is asked of the wrapped hierarchy.
		/// </summary>
		public override string GetFormattedNodeValue_POOR_PERFORMANCE(int nodeIndex) {
			if (nodeIndex >= firstNewLeaf) {
				int index = (nodeIndex - firstNewLeaf) % columnNames.Count;
				return columnDisplayNames[index];
			}
			return wrappedHierarchy.GetFormattedNodeValue_POOR_PERFORMANCE(nodeIndex);
		}

		public override IList<string> GetFormattedNodeValues(IList<int> nodeIndices, bool formatInvalidValues) {
			IList<string> nodeValuesAsString = new ChunkedList<string>(nodeIndices.Count);
			foreach (int nodeIndex in nodeIndices) {
				nodeValuesAsString.Add(GetFormattedNodeValue_POOR_PERFORMANCE(nodeIndex));
			}
			return nodeValuesAsString;
		}

		/// <summary>
		/// Lazy: nothing is formatted until the sequence is enumerated.
		/// </summary>
		public override IEnumerable<string> GetFormattedNodeValues(IndexSet nodeIndices) {
			foreach (int nodeIndex in nodeIndices) {
				yield return GetFormattedNodeValue_POOR_PERFORMANCE(nodeIndex);
			}
		}

		/// <summary>
		/// Keys on the measure-name level are expected to be strings and are returned as they are.
		/// </summary>
		public override string GetFormattedValueForKey_POOR_PERFORMANCE(object key, int level) {
			if (wrappedHierarchy != null && level < wrappedHierarchy.LevelCount) {
				return wrappedHierarchy.GetFormattedValueForKey_POOR_PERFORMANCE(key, level);
			}
			return (string)key;
		}

		public override IEnumerable<DataValue> GetNodeValues(IndexSet nodeIndices) {
			foreach (int nodeIndex in nodeIndices) {
				yield return GetNodeDataValue_POOR_PERFORMANCE(nodeIndex);
			}
		}

		/// <summary>
		/// Leaves are numbered contiguously from the first new leaf, so hierarchy row i maps to
		/// leaf Leaves.First + i; with the first leaf at 5, row 2 is node 7.
		/// </summary>
		public override object[] GetHierarchyLevelValuesForHierarchyRowIndex(int hierarchyRowIndex) {
			int leafIndex = Leaves.First + hierarchyRowIndex;
			return GetNodePathValues(leafIndex);
		}

		public override int GetLevel(int nodeIndex) {
			return columnNamesLeavesHierarchyMap.LevelIndex(nodeIndex);
		}

		public override DataType GetLevelDataType(int level) {
			if (wrappedHierarchy != null && level < wrappedHierarchy.LevelCount) {
				return wrappedHierarchy.GetLevelDataType(level);
			}
			return DataType.String;
		}

		public override ColumnOrigin GetLevelOrigin(int level) {
			if (wrappedHierarchy != null && level < wrappedHierarchy.LevelCount) {
				return wrappedHierarchy.GetLevelOrigin(level);
			}
			return ColumnOrigin.ColumnNames;
		}

		public override DataType GetLevelKeyDataType(int level) {
			if (wrappedHierarchy != null && level < wrappedHierarchy.LevelCount) {
				return wrappedHierarchy.GetLevelKeyDataType(level);
			}
			return DataType.String;
		}

		public override IDataFormatter GetLevelFormatter(int level) {
			if (wrappedHierarchy != null && level < wrappedHierarchy.LevelCount) {
				return wrappedHierarchy.GetLevelFormatter(level);
			}
			return DataType.String.Formatter;
		}

		public override string GetLevelName(int level) {
			if (wrappedHierarchy != null && level < wrappedHierarchy.LevelCount) {
				return wrappedHierarchy.GetLevelName(level);
			}
			return columnNamesLevelName;
		}

		public override string GetLevelDisplayName(int level) {
			return GetLevelName(level);
		}

		/// <summary>
		/// With nothing wrapped every row maps to node 0, the first measure name. On the measure
		/// level, the row's wrapped leaf is found at level - 1 and its first measure child is
		/// returned: a wrapped leaf 3 with block 5..6 gives 5.
		/// </summary>
		public override int GetNode(int rowIndex, int level) {
			if (wrappedHierarchy == null) {
				return firstNewLeaf;
			}
			if (level < wrappedHierarchy.LevelCount) {
				return wrappedHierarchy.GetNode(rowIndex, level);
			}
			int parentNode = wrappedHierarchy.GetNode(rowIndex, level - 1);
			return columnNamesLeavesHierarchyMap.Children(parentNode).First;
		}

		/// <summary>
		/// Walks parents up to the root, prepending each bracketed formatted value, giving a path
		/// of the form [root].[child].[measure].
		/// </summary>
		public override string GetNodePathDO_NOT_USE(int nodeIndex) {
			StringBuilder builder = new StringBuilder();
			int parent = nodeIndex;
			builder.Append("[" + GetFormattedNodeValue_POOR_PERFORMANCE(parent) + "]");
			while (columnNamesLeavesHierarchyMap.HasParent(parent)) {
				parent = columnNamesLeavesHierarchyMap.GetParent(parent);
				builder.Insert(0, "[" + GetFormattedNodeValue_POOR_PERFORMANCE(parent) + "].");
			}
			return builder.ToString();
		}

		public override IEnumerable<object[]> GetNodePathValues(IndexSet leafNodeIndexes) {
			foreach (int nodeIndex in leafNodeIndexes) {
				yield return GetNodePathValues(nodeIndex);
			}
		}

		/// <summary>
		/// Fills the array from the end: the node's own value goes in the last slot and each
		/// ancestor one slot earlier, so for a leaf the root lands at index 0. A negative parent
		/// ends the walk.
		/// </summary>
		public override object[] GetNodePathValues(int leafNodeIndex) {
			object[] result = new object[LevelCount];
			int index = LevelCount - 1;
			result[index--] = GetNodeValue_POOR_PERFORMANCE(leafNodeIndex);
			for (int parent = GetParent(leafNodeIndex); parent >= 0; parent = GetParent(parent)) {
				result[index--] = GetNodeValue_POOR_PERFORMANCE(parent);
			}
			return result;
		}

		public override IEnumerable<object[]> GetNodePathValues() {
			return GetNodePathValues(Leaves);
		}

		/// <summary>
		/// Keys and values coincide in this hierarchy, so key paths are the value paths.
		/// </summary>
		public override object[] GetNodePathKeys(int leafNodeIndex) {
			return GetNodePathValues(leafNodeIndex);
		}

		public override IEnumerable<object[]> GetNodePathKeys(IndexSet leafNodeIndexes) {
			return GetNodePathValues(leafNodeIndexes);
		}

		/// <summary>
		/// One list is cleared and reused for each leaf; formatted values are gathered leaf to
		/// root, reversed, then joined with the level delimiter resource.
		/// </summary>
		public override IEnumerable<KeyValuePair<object[], string>> GetNodePathKeysFormatted(IndexSet leafNodeIndexes) {
			List<string> sb = new List<string>();
			foreach (int nodeIndex in leafNodeIndexes) {
				object[] path = GetNodePathValues(nodeIndex);
				sb.Clear();
				sb.Add(GetFormattedNodeValue_POOR_PERFORMANCE(nodeIndex));
				int parent = GetParent(nodeIndex);
				while (parent >= 0) {
					sb.Add(GetFormattedNodeValue_POOR_PERFORMANCE(parent));
					parent = GetParent(parent);
				}
				sb.Reverse();
				yield return new KeyValuePair<object[], string>(path, string.Join(Elteno.Dxp.Data.Properties.Resources.LevelDelimiterDisplayString, sb));
			}
		}

		public override IEnumerable<object[]> GetNodePathKeys() {
			return GetNodePathValues();
		}

		/// <summary>
		/// Node keys are the formatted node values.
		/// </summary>
		public override IEnumerable<object> GetNodeKeys(IndexSet nodes) {
			foreach (int nodeIndex in nodes) {
				yield return GetFormattedNodeValue_POOR_PERFORMANCE(nodeIndex);
			}
		}

		/// <summary>
		/// Measure leaves return the name itself; other nodes come from the wrapped hierarchy.
		/// </summary>
		public override object GetNodeValue_POOR_PERFORMANCE(int nodeIndex) {
			if (nodeIndex >= firstNewLeaf) {
				int index = (nodeIndex - firstNewLeaf) % columnNames.Count;
				return columnNames[index];
			}
			return wrappedHierarchy.GetNodeValue_POOR_PERFORMANCE(nodeIndex);
		}

		public override DataValue GetNodeDataValue_POOR_PERFORMANCE(int nodeIndex) {
			if (nodeIndex >= firstNewLeaf) {
				int index = (nodeIndex - firstNewLeaf) % columnNames.Count;
				return DataValue.Create<string>(columnNames[index]);
			}
			return wrappedHierarchy.GetNodeDataValue_POOR_PERFORMANCE(nodeIndex);
		}

		public override IndexSet GetNodesForLevel(int level) {
			return columnNamesLeavesHierarchyMap.GetNodesForLevel(level);
		}

		public override IndexSet GetNodesForRows(IndexSet rowIndexes) {
			return columnNamesLeavesHierarchyMap.GetNodesForRows(rowIndexes);
		}

		public override int GetParent(int nodeIndex) {
			return columnNamesLeavesHierarchyMap.GetParent(nodeIndex);
		}

		public override IndexSet GetRowsForNode(int nodeIndex) {
			return columnNamesLeavesHierarchyMap.GetRowsForNode(nodeIndex);
		}

		/// <summary>
		/// Unions the row sets of all given nodes; the first set goes through AsWritable so that Or
		/// can change it. For an empty node set the result is null.
		/// </summary>
		public override IndexSet GetRowsForNodes(IndexSet nodeIndexes) {
			IndexSet result = null;
			foreach (int node in nodeIndexes) {
				if (result == null) {
					result = GetRowsForNode(node).AsWritable();
				} else {
					result.Or(GetRowsForNode(node));
				}
			}
			return result;
		}

		public override bool HasParent(int nodeIndex) {
			return columnNamesLeavesHierarchyMap.HasParent(nodeIndex);
		}

		/// <summary>
		/// Only measure-name nodes are leaves; wrapped leaves have measure children here.
		/// </summary>
		public override bool IsLeaf(int nodeIndex) {
			return nodeIndex >= firstNewLeaf;
		}

		public override IndexSet Siblings(int nodeIndex) {
			return columnNamesLeavesHierarchyMap.Siblings(nodeIndex);
		}

		public override int ValueIndex_POOR_PERFORMANCE(int nodeIndex) {
			return columnNamesLeavesHierarchyMap.ValueIndex_POOR_PERFORMANCE(nodeIndex);
		}

		/// <summary>
		/// Produces, per row, the node of the first measure leaf under that row's wrapped leaf.
		/// Without category indices the constant firstNewLeaf is used, and if the wrapped hierarchy
		/// has no leaves the cursor is invalid.
		/// </summary>
		internal IDataRowCompatibleCursor<int> CreateLeafIndicesCursor(DataRowCursorBuilder cursorBuilder) {
			if (wrappedCategoryIndices == null) {
				return cursorBuilder.CreateValidConstant(firstNewLeaf, DataType.Integer);
			}
			ExpressionCursor<int> wrappedLeafCursor = cursorBuilder.Create<int>(wrappedLeafIndices);
			IndexSet wrappedLeaves = wrappedHierarchy.Leaves;
			if (wrappedLeaves.IsEmpty) {
				return cursorBuilder.CreateInvalid<int>(DataType.Integer);
			}
			int firstWrappedLeaf = wrappedLeaves.First;
			BlockGetter<int> generator = delegate(
				/* out */ int[] values,
				/* out */ bool[] valid,
				/* in */ int count) {
				bool[] wrappedValid;
				int[] wrappedLeaf = wrappedLeafCursor.GetCurrentBlock(out wrappedValid);
				for (int i = 0; i < count; i++) {
					// Rows without a valid wrapped leaf stay invalid, with 0 as filler value.
					if (!wrappedValid[i]) {
						values[i] = 0;
						valid[i] = false;
						continue;
					}
					// Example: firstWrappedLeaf 3 and offset 1 give wrapped leaf 4, whose measure
					// children 7 and 8 yield 7.
					int columnNameRepetition = wrappedLeaf[i] + firstWrappedLeaf;
					int columnNameLeaf = columnNamesLeavesHierarchyMap.Children(columnNameRepetition).First;
					// A node that is not a wrapped leaf would return wrapped children below
					// firstNewLeaf, which fails this check.
					Robustness.Validate(columnNameLeaf >= firstNewLeaf, "Incorrect leaf node");
					values[i] = columnNameLeaf;
					valid[i] = true;
				}
			};
			return cursorBuilder.Create(generator);
		}

		/// <summary>
		/// The measure names are the leaves, so they form the bottom level.
		/// </summary>
		public override int GetColumnNamesLevel() {
			return LevelCount - 1;
		}

		/// <summary>
		/// Cloning, level columns and cursor prerequisites are not offered by this hierarchy; these
		/// three methods always throw.
		/// </summary>
		internal override CxxDataHierarchy Clone(string name, string expression) {
			throw ExceptionHelper.NotSupported("Not supported for this kind of hierarchy.");
		}

		/// <summary>
		/// The hash covers the nesting, the wrapped hierarchy and the measure-name level.
		/// </summary>
		internal override void AddToHashValueBuilder(Elteno.Dxp.Data.Collections.HashValueBuilder hashValueBuilder) {
			hashValueBuilder.Add(Nesting.ToString());
			if (wrappedHierarchy != null) {
				wrappedHierarchy.AddToHashValueBuilder(hashValueBuilder);
			}
			hashValueBuilder.Add(columnNamesLevelName);
			foreach (string columnName in columnNames) {
				hashValueBuilder.Add(columnName);
			}
		}

		internal override CxxDataColumn GetHierarchyLevelColumn(int level) {
			throw ExceptionHelper.NotSupported("Not supported for this kind of hierarchy.");
		}

		internal override void GetHierarchyCursorPreRequisites(out Elteno.Dxp.Data.Expressions.QualifiedTypeCheckContext originalLevelTableContext, out string originalTableName) {
			throw ExceptionHelper.NotSupported("Not supported for this kind of hierarchy.");
		}

		internal override DataColumnProperties GetHierarchyLevelColumnProperties(int level) {
			// The last level, or the only level when nothing is wrapped, gets fresh string-typed
			// properties named after the measure level.
			if (wrappedHierarchy == null || level == LevelCount - 1) {
				DataColumnProperties result = new DataColumnProperties((Elteno.Dxp.Data.DataProperties.IDataPropertiesAccessor)DataPropertyRegistry.GetDefaultColumnProperties(), false);
				result.Name = columnNamesLevelName;
				result.DataType = DataType.String;
				result.Formatter = DataType.String.Formatter;
				result.Comparer = DataType.String.DefaultComparer;
				return result;
			} else {
				// Other levels reuse the wrapped level's properties but take the wrapped level
				// name.
				DataColumnProperties result = new DataColumnProperties((Elteno.Dxp.Data.DataProperties.IDataPropertiesAccessor)wrappedHierarchy.GetHierarchyLevelColumnProperties(level), false);
				result.Name = wrappedHierarchy.GetLevelName(level);
				return result;
			}
		}
	}
}
