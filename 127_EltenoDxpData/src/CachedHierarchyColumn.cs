/*
 * Wraps a CxxDataHierarchy as a read-only hierarchy column, answering property lookups, levels,
 * node collections and per-row values by querying the wrapped object on demand. The constructor
 * builds one HierarchyDataLevel per level, a DataHierarchy over them, and a
 * HierarchyDataValueCollection. The levels, node collections and value collection each keep a
 * back-reference to the column and reach implHierarchy through it. A level's TryGetNodes yields a
 * HierarchyNodeCollection, which renumbers a scattered set of base node ids into consecutive local
 * indexes. It translates back through an IndexMap whenever it asks implHierarchy for parents,
 * children, siblings or values. Row values come from each row's node at the deepest level, read
 * either as a path string or as a numeric value.
 */
namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	[DoNotUseOutsideAssembly]
	internal sealed class CachedHierarchyColumn : IDataColumn, IDataPropertyContainer, IDataPropertiesAccessor
	{
		/// <summary>
		/// The wrapped hierarchy that every other field and every nested type reads from; it is the
		/// only field not marked NonSerialized.
		/// </summary>
		private readonly CxxDataHierarchy implHierarchy;
		/// <summary>
		/// Receives this column before hierarchy and rowValues are assigned, so
		/// DataColumnProperties sees those two fields still null during its own construction.
		/// </summary>
		[NonSerialized]
		private readonly DataColumnProperties columnProperties;
		/// <summary>
		/// Holds as many levels as LevelCount reported when the column was built; the level list is
		/// not rebuilt afterwards.
		/// </summary>
		[NonSerialized]
		private readonly DataHierarchy hierarchy;
		[NonSerialized]
		private readonly DataValueCollection rowValues;

		/// <summary>
		/// Initializes a new instance of the <see cref="CachedHierarchyColumn"/> class.
		/// </summary>
		/// <param name="implHierarchy">The implementation hierarchy.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when a null reference is passed in any argument.
		/// </exception>
		public CachedHierarchyColumn(CxxDataHierarchy implHierarchy)
		{
			Robustness.ValidateArgumentNotNull("implHierarchy", implHierarchy);
			this.implHierarchy = implHierarchy;
			this.columnProperties = new DataColumnProperties(this);

			// Level i wraps index i, so a LevelCount of 3 gives levels 0, 1 and 2, each resolving
			// its name, formatter and type from implHierarchy when asked.
			var levels = new List<DataLevel>();
			for (int i = 0; i < this.implHierarchy.LevelCount; i++)
			{
				levels.Add(new HierarchyDataLevel(this, i));
			}

			this.hierarchy = new DataHierarchy(new DataLevelCollection(levels));
			this.rowValues = new HierarchyDataValueCollection(this);
		}

		/// <summary>
		/// Gets the properties of the column.
		/// </summary>
		/// <value>The properties of the column.</value>
		public DataColumnProperties Properties
		{
			get
			{
				return this.columnProperties;
			}
		}

		/// <summary>
		/// Gets the hierarchy of the column.
		/// </summary>
		/// <value>The hierarchy of the column.</value>
		public DataHierarchy Hierarchy
		{
			get
			{
				return this.hierarchy;
			}
		}

		/// <summary>
		/// Gets the row values of the column.
		/// </summary>
		/// <value>The row values of the column.</value>
		public DataValueCollection RowValues
		{
			get
			{
				return this.rowValues;
			}
		}

		/// <summary>
		/// Lists only the four built-in names; properties that GetProperty finds through
		/// implHierarchy are not enumerated here.
		/// </summary>
		IEnumerable<string> IDataPropertiesAccessor.PropertyNames
		{
			get
			{
				yield return "ColumnType";
				yield return "Name";
				yield return "DataType";
				yield return "IsValid";
			}
		}

		internal CxxDataHierarchy ImplementationHierarchy
		{
			get
			{
				return this.implHierarchy;
			}
		}

		/// <summary>
		/// Sets a property.
		/// </summary>
		/// <param name="name">The name of the property to set.</param>
		/// <param name="value">The value to set.</param>
		/// <exception cref="System.NotSupportedException">
		/// Always thrown, since the column is read only.
		/// </exception>
		public void SetProperty(string name, object value)
		{
			// Every property set is refused, including the four built-in names.
			throw new NotSupportedException("A CachedHierarchyColumn is read only.");
		}

		/// <summary>
		/// The registry argument is ignored by all four explicit registry overloads; each forwards
		/// to the matching name-only member.
		/// </summary>
		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			return (this as IDataPropertiesAccessor).PropertyNames;
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			return (this as IDataPropertiesAccessor).GetProperty(name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			return (this as IDataPropertiesAccessor).PropertyExists(name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			return (this as IDataPropertiesAccessor).HasPropertyValue(name);
		}

		/// <summary>
		/// Gets a property by name.
		/// </summary>
		/// <param name="name">The name of the property to get.</param>
		/// <returns>The property if it exists; otherwise null.</returns>
		public object GetProperty(string name)
		{
			// Built-in names are matched case-insensitively and take precedence over a property of
			// the same name in implHierarchy, so "name" returns implHierarchy.Name. A null name
			// throws at this first Equals call.
			if (name.Equals("ColumnType", StringComparison.OrdinalIgnoreCase))
			{
				return DataColumnType.Hierarchy;
			}
			else if (name.Equals("Name", StringComparison.OrdinalIgnoreCase))
			{
				return this.implHierarchy.Name;
			}
			else if (name.Equals("DataType", StringComparison.OrdinalIgnoreCase))
			{
				// Always DataType.String, as fixed by HierarchyDataValueCollection.
				return this.rowValues.DataType;
			}
			else if (name.Equals("IsValid", StringComparison.OrdinalIgnoreCase))
			{
				return this.implHierarchy.IsValid;
			}
			else if (this.implHierarchy.PropertyExists(name))
			{
				return this.implHierarchy.GetProperty(name);
			}

			// Null when neither the built-in names nor implHierarchy know the name; PropertyExists
			// separates that case from a property whose value is null.
			return null;
		}

		/// <summary>
		/// Determines whether the specified property exists in a property collection.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <returns>True if the specified property exists in a property collection; otherwise, false.</returns>
		public bool PropertyExists(string name)
		{
			// Checks the same four names as GetProperty, then falls back to implHierarchy.
			return IsHardCodedProperty(name) || this.implHierarchy.PropertyExists(name);
		}

		/// <summary>
		/// Determines whether the specified property is defined with a value in the property collection.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <returns>True if the specified property is defined with a value in the property collection; otherwise, false.</returns>
		public bool HasPropertyValue(string name)
		{
			// Built-in names always count as having a value, whatever implHierarchy reports for
			// them.
			return IsHardCodedProperty(name) || this.implHierarchy.HasPropertyValue(name);
		}

		/// <summary>
		/// The wrapped hierarchy is cloned with the given name and expression and wrapped in a
		/// fresh column, so the clone gets its own levels, properties and value collection.
		/// </summary>
		internal CachedHierarchyColumn Clone(string name, string expression)
		{
			return new CachedHierarchyColumn(this.implHierarchy.Clone(name, expression));
		}

		/// <summary>
		/// Must list the same names as PropertyNames and the chain in GetProperty; a name present
		/// in one and not the others would be enumerated but not found, or found but not
		/// enumerated.
		/// </summary>
		private static bool IsHardCodedProperty(string name)
		{
			if (name.Equals("ColumnType", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (name.Equals("Name", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (name.Equals("DataType", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (name.Equals("IsValid", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A level view that stores only its index; Name, Formatter, NodeValueType and TryGetNodes
		/// read implHierarchy afresh on each access.
		/// </summary>
		private sealed class HierarchyDataLevel : DataLevel
		{
			private readonly CachedHierarchyColumn hierarchy;
			private readonly int levelIndex;

			public HierarchyDataLevel(CachedHierarchyColumn hierarchy, int levelIndex)
			{
				Robustness.ValidateArgumentNotNull("hierarchy", hierarchy);
				// Valid indexes run from 0 to LevelCount - 1 of the wrapped hierarchy.
				Robustness.ValidateArgumentIndex("levelIndex", hierarchy.implHierarchy.LevelCount, levelIndex);
				this.hierarchy = hierarchy;
				this.levelIndex = levelIndex;
			}

			public override string Name
			{
				get
				{
					return this.hierarchy.implHierarchy.GetLevelName(this.levelIndex);
				}
			}

			public override IDataFormatter Formatter
			{
				get
				{
					return this.hierarchy.implHierarchy.GetLevelFormatter(this.levelIndex);
				}
			}

			public override DataType NodeValueType
			{
				get
				{
					return this.hierarchy.implHierarchy.GetHierarchyLevelColumnProperties(this.levelIndex).DataType;
				}
			}

			public override bool TryGetNodes(int nodeCountLimit, out DataNodeCollection nodes)
			{
				// This query always returns all nodes regardless of the input arguments.
				nodes = new HierarchyNodeCollection(this.hierarchy, this.hierarchy.implHierarchy.GetNodesForLevel(this.levelIndex));
				// Never reports failure, so callers never get a partial or limited result from
				// this level.
				return true;
			}
		}

		/// <summary>
		/// A set of nodes held as base node ids of implHierarchy and exposed to callers as
		/// consecutive local indexes 0 to Count - 1. Set operations work on the base ids directly,
		/// while per-node lookups first translate a local index to its base id through mapping.
		/// </summary>
		private sealed class HierarchyNodeCollection : DataNodeCollection
		{
			private readonly CachedHierarchyColumn hierarchy;
			/// <summary>
			/// Base node ids in this collection; its Capacity also sizes the index sets that
			/// AsIndexSet builds from local indexes.
			/// </summary>
			private readonly IndexSet nodes;
			private readonly NodeToRowIndexMap nodeMap;
			/// <summary>
			/// Has one entry per position in the boolean view of nodes: the local index for members
			/// and -1 for the rest.
			/// </summary>
			private readonly IndexMap mapping;

			public HierarchyNodeCollection(CachedHierarchyColumn hierarchy, IndexSet nodes)
			{
				Robustness.ValidateArgumentNotNull("hierarchy", hierarchy);
				Robustness.ValidateArgumentNotNull("nodes", nodes);
				this.hierarchy = hierarchy;
				this.nodes = nodes;

				// The nodes from the base hierarchy are scattered, but they must be ordered sequentially in consecutive order. Example: nodes 0, 5, 10, 15 are not
				// allowed, instead they must be 0, 1, 2, 3. Thus, a data node on its own must be converted to the first node of a new consecutive sequence of nodes (0).
				// In order to be able to find the corresponding nodes in the base hierarchy when requesting parents, child nodes or similar, we need to create a mapping.
				// Example: new node at index 1 should use node 5 from the base hierarchy. By storing 1 in index 5 in the array we can perform the lookup. For all
				// nodes that are not in the new sequence, we store -1 (an invalid node index).
				DataBufferBuilder<int> mappingBuilder = new DataBufferBuilder<int>(false);
				// Worked example: a set of capacity 5 holding base ids 0, 2 and 3 enumerates as
				// true, false, true, true, false and yields the mapping 0, -1, 1, 2, -1, so local
				// index 2 corresponds to base id 3 and Count is 3.
				int currentRowIndex = 0;
				IEnumerator<bool> nodeEnumerator = nodes.GetBooleanEnumerator();
				while (nodeEnumerator.MoveNext())
				{
					if (nodeEnumerator.Current == true)
					{
						mappingBuilder.Add(currentRowIndex++);
					}
					else
					{
						mappingBuilder.Add(-1);
					}
				}

				this.mapping = new IndexMap(mappingBuilder.Build());
				// Built from the base ids and the mapping together; this collection only stores it
				// and returns it.
				this.nodeMap = new NodeToRowIndexMap(this.hierarchy.ImplementationHierarchy, this.nodes, this.mapping);
			}

			public override int Count
			{
				get
				{
					// Number of members, which is also one more than the highest local index.
					return this.nodes.Count;
				}
			}

			public override NodeToRowIndexMap IndexMap
			{
				get
				{
					return this.nodeMap;
				}
			}

			public override DataNode this[int index]
			{
				get
				{
					// Creates a new DataNode on each access; the index is not checked against
					// Count here.
					return new DataNode(this, index);
				}
			}

			/// <summary>
			/// Local indexes become base ids, the parent of each base id is added to a set sized to
			/// implHierarchy.NodeCount, and the result is a new collection renumbered from 0 over
			/// those parents.
			/// </summary>
			public override DataNodeCollection GetParents(IEnumerable<int> nodes)
			{
				IndexSet nodeSet = this.AsIndexSet(nodes);
				IndexSet baseNodeSet = this.mapping.GetBaseRowIndexes(nodeSet);
				IndexSetBuilder parentsBuilder = new IndexSetBuilder(this.hierarchy.implHierarchy.NodeCount);
				foreach (int baseNodeIndex in baseNodeSet)
				{
					parentsBuilder.AddIndex(this.hierarchy.implHierarchy.GetParent(baseNodeIndex));
				}

				return new HierarchyNodeCollection(this.hierarchy, parentsBuilder.Build());
			}

			/// <summary>
			/// The children of every given node are merged with Or into one set over all base ids
			/// and then renumbered; an empty input gives an empty collection.
			/// </summary>
			public override DataNodeCollection GetChildren(IEnumerable<int> nodes)
			{
				IndexSet nodeSet = this.AsIndexSet(nodes);
				IndexSet baseNodeSet = this.mapping.GetBaseRowIndexes(nodeSet);
				IndexSet children = new IndexSet(this.hierarchy.implHierarchy.NodeCount, false);
				foreach (int baseNodeIndex in baseNodeSet)
				{
					children.Or(this.hierarchy.implHierarchy.GetChildren(baseNodeIndex));
				}

				return new HierarchyNodeCollection(this.hierarchy, children);
			}

			/// <summary>
			/// Single-node form: the local index is translated to a base id, its parent is looked
			/// up, and that one id is wrapped.
			/// </summary>
			public override DataNodeCollection GetParents(int nodeIndex)
			{
				IndexSet parents = new IndexSet(this.hierarchy.implHierarchy.NodeCount, false);
				parents.AddIndex(this.hierarchy.implHierarchy.GetParent(this.mapping.GetBaseRowIndex(nodeIndex)));
				return new HierarchyNodeCollection(this.hierarchy, parents);
			}

			public override DataNodeCollection GetChildren(int nodeIndex)
			{
				IndexSet children = this.hierarchy.implHierarchy.GetChildren(this.mapping.GetBaseRowIndex(nodeIndex));
				return new HierarchyNodeCollection(this.hierarchy, children);
			}

			/// <summary>
			/// Follows the same pattern as GetChildren: the set that implHierarchy returns for the
			/// base id is wrapped as it is and renumbered.
			/// </summary>
			public override DataNodeCollection GetSiblings(int nodeIndex)
			{
				IndexSet siblings = this.hierarchy.implHierarchy.Siblings(this.mapping.GetBaseRowIndex(nodeIndex));
				return new HierarchyNodeCollection(this.hierarchy, siblings);
			}

			/// <summary>
			/// Reuses DataNode objects from the producer instead of allocating new ones, setting
			/// only NodeIndex to local indexes 0 to Count - 1 in order.
			/// </summary>
			public override IEnumerable<DataNode> GetEnumerator(IDataNodeProducer dataNodeProducer)
			{
				for (int index = 0; index < this.Count; index++)
				{
					DataNode node = dataNodeProducer.Next();
					node.NodeIndex = index;
					yield return node;
				}
			}

			public override IEnumerator<DataNode> GetEnumerator()
			{
				for (int index = 0; index < this.Count; index++)
				{
					yield return new DataNode(this, index);
				}
			}

			/// <summary>
			/// Assigns the given indexes in the caller's order, unlike the other enumerators, which
			/// walk 0 to Count - 1.
			/// </summary>
			public override IEnumerable<DataNode> GetEnumerator(IEnumerable<int> nodes, IDataNodeProducer dataNodeProducer)
			{
				foreach (int node in nodes)
				{
					DataNode dataNode = dataNodeProducer.Next();
					dataNode.NodeIndex = node;
					yield return dataNode;
				}
			}

			/// <summary>
			/// Scans the local indexes in order, fetching each node value from implHierarchy, and
			/// returns the first match. A null value matches the first node with no valid value or
			/// a null one, while a non-null value uses its own Equals. Returns -1 when nothing
			/// matches, including for an empty collection.
			/// </summary>
			public override int IndexOf(object value)
			{
				for (int index = 0; index < this.Count; index++)
				{
					DataValue nodeValue = this.GetNodeValue(index);
					object validValue = nodeValue.HasValidValue ? nodeValue.ValidValue : null;

					if (value == null && validValue == null)
					{
						return index;
					}

					if (value != null && value.Equals(validValue))
					{
						return index;
					}
				}

				return -1;
			}

			public override DataNodeCollection Subset(IEnumerable<int> nodes)
			{
				return new HierarchyNodeCollection(this.hierarchy, this.AsIndexSet(nodes));
			}

			/// <summary>
			/// Union, Intersect, Subtract and Toggle combine the base id sets of both collections
			/// with Or, And, Subtract and Xor, so the result is renumbered from scratch; base ids
			/// {1, 4} toggled with {4, 6} give {1, 6} at local indexes 0 and 1.
			/// </summary>
			public override DataNodeCollection Union(DataNodeCollection dataNodeCollection)
			{
				return new HierarchyNodeCollection(this.hierarchy, IndexSet.Or(this.nodes, this.AsHierarchyNodeCollection(dataNodeCollection).nodes));
			}

			public override DataNodeCollection Intersect(DataNodeCollection dataNodeCollection)
			{
				return new HierarchyNodeCollection(this.hierarchy, IndexSet.And(this.nodes, this.AsHierarchyNodeCollection(dataNodeCollection).nodes));
			}

			public override DataNodeCollection Subtract(DataNodeCollection dataNodeCollection)
			{
				return new HierarchyNodeCollection(this.hierarchy, IndexSet.Subtract(this.nodes, this.AsHierarchyNodeCollection(dataNodeCollection).nodes));
			}

			public override DataNodeCollection Toggle(DataNodeCollection dataNodeCollection)
			{
				return new HierarchyNodeCollection(this.hierarchy, IndexSet.Xor(this.nodes, this.AsHierarchyNodeCollection(dataNodeCollection).nodes));
			}

			internal override string GetFormattedNode(int nodeIndex)
			{
				// Translates the local index to a base id before asking implHierarchy for the
				// formatted value.
				int id = this.mapping.GetBaseRowIndex(nodeIndex);
				return this.hierarchy.implHierarchy.GetFormattedNodeValue_POOR_PERFORMANCE(id);
			}

			internal override DataValue GetNodeValue(int nodeIndex)
			{
				int id = this.mapping.GetBaseRowIndex(nodeIndex);
				// Wraps the raw node value as a DataValue<object>; IndexOf relies on its
				// HasValidValue and ValidValue.
				return new DataValue<object>(this.hierarchy.implHierarchy.GetNodeValue_POOR_PERFORMANCE(id));
			}

			/// <summary>
			/// Passes an IndexSet through unchanged and copies any other sequence into a new set
			/// whose capacity matches this.nodes.
			/// </summary>
			private IndexSet AsIndexSet(IEnumerable<int> nodes)
			{
				IndexSet nodeSet = nodes as IndexSet;
				if (nodeSet == null)
				{
					IndexSetBuilder builder = new IndexSetBuilder(this.nodes.Capacity);
					builder.AddIndexes(nodes);
					return builder.Build();
				}
				else
				{
					return nodeSet;
				}
			}

			private HierarchyNodeCollection AsHierarchyNodeCollection(DataNodeCollection dataNodeCollection)
			{
				Robustness.ValidateArgumentNotNull("dataNodeCollection", dataNodeCollection);

				HierarchyNodeCollection hierarchyNodeCollection = dataNodeCollection as HierarchyNodeCollection;
				// Accepts only collections of this exact column, compared by reference, because
				// base ids are meaningful only for one implHierarchy.
				if (hierarchyNodeCollection == null || hierarchyNodeCollection.hierarchy != this.hierarchy)
				{
					throw new ArgumentException("The node collection is not part of this hierarchy.");
				}

				return hierarchyNodeCollection;
			}
		}

		/// <summary>
		/// Holds the row values of the column, taken from the node that implHierarchy.GetNode
		/// reports for each row at the deepest level (LevelCount - 1). Text reads use the node's
		/// path string and numeric reads use ValueIndex_POOR_PERFORMANCE. A node id of -1 yields an
		/// invalid value and adds nothing to min, max and range queries.
		/// </summary>
		private sealed class HierarchyDataValueCollection : DataValueCollection, IEnumerable
		{
			private readonly CachedHierarchyColumn hierarchy;

			public HierarchyDataValueCollection(CachedHierarchyColumn hierarchy)
			{
				Robustness.ValidateArgumentNotNull("hierarchy", hierarchy);
				this.hierarchy = hierarchy;
			}

			public override DataType DataType
			{
				get
				{
					return DataType.String;
				}
			}

			/// <summary>
			/// Reports no invalid rows and every row as valid, using Count alone without looking at
			/// the nodes.
			/// </summary>
			public override IndexSet InvalidRows
			{
				get
				{
					return new IndexSet(this.Count, false);
				}
			}

			public override IndexSet ValidRows
			{
				get
				{
					return new IndexSet(this.Count, true);
				}
			}

			public override IComparer Comparer
			{
				get
				{
					return DataType.String.DefaultComparer;
				}
			}

			public override IDataFormatter Formatter
			{
				get
				{
					return DataType.String.Formatter;
				}
			}

            public override int Count
            {
                get
                {
                    // Row count is read from implHierarchy on each call.
                    return this.hierarchy.ImplementationHierarchy.RowCount;
                }
            }

            [Obsolete("For performance reasons use a DataValueCursor instead. See DataValueCursor.Create and DataTable.GetRows.")]
            public override bool IsInvalid(int rowIndex)
            {
                Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);

                // Reports every in-range row as valid; an out-of-range index fails validation
                // first.
                return false;
            }

            /// <summary>
            /// Min and max are invalid together, exactly when no given row has a deepest-level
            /// node; deepest values 3, 7 and 5 give Range(3, 7).
            /// </summary>
            public override Range FindNumericRange(IndexSet rowIndexes)
			{
				Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);

				DataValue max = this.GetMaxNumericValue(rowIndexes);
				DataValue min = this.GetMinNumericValue(rowIndexes);
				if (!max.HasValidValue)
				{
					return Range.CreateInvalidRange();
				}

				if (!min.HasValidValue)
				{
					return Range.CreateInvalidRange();
				}

				return new Range((double)min.ValidValue, (double)max.ValidValue);
			}

			/// <summary>
			/// Scans every row and keeps those whose deepest node value lies within the range,
			/// inclusive at both ends, leaving out rows that have no node; for the range 2 to 5,
			/// values 2, 6 and 5 keep rows 0 and 2.
			/// </summary>
			public override IndexSet FindRowsInNumericRange(Range range, bool includeEmpty)
			{
				IndexSetBuilder builder = new IndexSetBuilder(this.Count);
				foreach (int row in new IndexSet(this.Count, true))
				{
					int id = this.hierarchy.implHierarchy.GetNode(row, this.hierarchy.implHierarchy.LevelCount - 1);

					if (id != -1)
					{
						double value = this.hierarchy.implHierarchy.ValueIndex_POOR_PERFORMANCE(id);
						if (value <= range.High && value >= range.Low)
						{
							builder.AddIndex(row);
						}
					}
				}

				return builder.Build();
			}

			/// <summary>
			/// Compares path strings with the string default comparer, and ties keep the first row
			/// seen. Empty input, or rows that all lack a node, leave max invalid.
			/// </summary>
			public override DataValue GetMaxValue(IEnumerable<int> rowIndexes)
			{
				Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
				DataValue<string> max = DataValue.Create<string>();

				foreach (int row in rowIndexes)
				{
					int id = this.hierarchy.implHierarchy.GetNode(row, this.hierarchy.implHierarchy.LevelCount - 1);

					if (id != -1)
					{
						string name = this.hierarchy.implHierarchy.GetNodePathDO_NOT_USE(id);
						if (!max.HasValidValue || this.Comparer.Compare(name, max.ValidValue) > 0)
						{
							max.ValidValue = name;
						}
					}
				}
				
				return max;
			}

			/// <summary>
			/// Mirrors GetMaxValue with the comparison reversed.
			/// </summary>
			public override DataValue GetMinValue(IEnumerable<int> rowIndexes)
			{
				Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
				DataValue<string> min = DataValue.Create<string>();

				foreach (int row in rowIndexes)
				{
					int id = this.hierarchy.implHierarchy.GetNode(row, this.hierarchy.implHierarchy.LevelCount - 1);

					if (id != -1)
					{
						string name = this.hierarchy.implHierarchy.GetNodePathDO_NOT_USE(id);
						if (!min.HasValidValue || this.Comparer.Compare(name, min.ValidValue) < 0)
						{
							min.ValidValue = name;
						}
					}
				}

				return min;
			}

			/// <summary>
			/// Takes the numeric maximum over ValueIndex results and skips rows without a node, so
			/// the result stays invalid if no row has one.
			/// </summary>
			public override DataValue<double> GetMaxNumericValue(IEnumerable<int> rowIndexes)
			{
				Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
				DataValue<double> max = DataValue.Create<double>();

				foreach (int row in rowIndexes)
				{
					int id = this.hierarchy.implHierarchy.GetNode(row, this.hierarchy.implHierarchy.LevelCount - 1);

					if (id != -1)
					{
						double value = this.hierarchy.implHierarchy.ValueIndex_POOR_PERFORMANCE(id);
						if (!max.HasValidValue || value > max.ValidValue)
						{
							max.ValidValue = value;
						}
					}
				}

				return max;
			}

			public override DataValue<double> GetMinNumericValue(IEnumerable<int> rowIndexes)
			{
				Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
				DataValue<double> min = DataValue.Create<double>();

				foreach (int row in rowIndexes)
				{
					int id = this.hierarchy.implHierarchy.GetNode(row, this.hierarchy.implHierarchy.LevelCount - 1);

					if (id != -1)
					{
						double value = this.hierarchy.implHierarchy.ValueIndex_POOR_PERFORMANCE(id);
						if (!min.HasValidValue || value < min.ValidValue)
						{
							min.ValidValue = value;
						}
					}
				}

				return min;
			}

			/// <summary>
			/// Returns an invalid value when the row has no deepest-level node and the node path
			/// otherwise.
			/// </summary>
			[Obsolete("For performance reasons use a DataValueCursor instead. See DataValueCursor.Create and DataTable.GetRows.")]
			public override DataValue GetValue(int rowIndex)
			{
                Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);

				var dataValue = DataValue.Create<string>();
                int id = this.hierarchy.implHierarchy.GetNode(rowIndex, this.hierarchy.implHierarchy.LevelCount - 1);
                if (id != -1)
                {
                    dataValue.ValidValue = this.hierarchy.implHierarchy.GetNodePathDO_NOT_USE(id);
                }
                return dataValue;
            }

			[Obsolete("For performance reasons use a numeric DataValueCursor instead. See DataValueCursor.CreateNumeric and DataTable.GetRows.")]
			public override DataValue<double> GetNumericValue(int rowIndex)
			{
                Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);

				var dataValue = DataValue.Create<double>();
                int id = this.hierarchy.implHierarchy.GetNode(rowIndex, this.hierarchy.implHierarchy.LevelCount - 1);
                if (id != -1)
                {
                    dataValue.ValidValue = this.hierarchy.implHierarchy.ValueIndex_POOR_PERFORMANCE(id);
                }
                return dataValue;
            }

			/// <summary>
			/// Sends rows without a node to formatter.FormatInvalid(null) and formats the path
			/// string for all others; the formatter is dereferenced directly, so it must not be
			/// null.
			/// </summary>
			[Obsolete("For performance reasons use a formatted DataValueCursor instead. See DataValueCursor.CreateFormatted and DataTable.GetRows.")]
			public override string GetFormattedValue(int rowIndex, IDataFormatter formatter)
			{
                Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);

                int id = this.hierarchy.implHierarchy.GetNode(rowIndex, this.hierarchy.implHierarchy.LevelCount - 1);
                if (id == -1)
                {
                    return formatter.FormatInvalid(null);
                }
                return formatter.Format(this.hierarchy.implHierarchy.GetNodePathDO_NOT_USE(id));
            }

			/// <summary>
			/// Produces the same per-row value as GetValue, built fresh for each row from 0 to
			/// Count - 1.
			/// </summary>
			public override IEnumerator<DataValue> GetEnumerator()
			{
				for (int index = 0; index < this.Count; index++)
				{
					var dataValue = DataValue.Create<string>();
					int id = this.hierarchy.implHierarchy.GetNode(index, this.hierarchy.implHierarchy.LevelCount - 1);
					if (id != -1)
					{
						dataValue.ValidValue = this.hierarchy.implHierarchy.GetNodePathDO_NOT_USE(id);
					}

					yield return dataValue;
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return this.GetEnumerator();
			}

			internal override HashValue GetHashValue()
			{
				return this.GetHashValue(CompatibilityHashVersion.Current);
			}

			internal override HashValue GetHashValuePre50()
			{
				return this.GetHashValue(CompatibilityHashVersion.Pre50);
			}
			/// <summary>
			/// Both hash flavors delegate to implHierarchy and differ only in the compatibility
			/// version given to the builder; the work is timed under a named block.
			/// </summary>
			private HashValue GetHashValue(CompatibilityHashVersion compatibility)
			{
				using (Timing.BeginBlock("CachedHierarchyColumn.GetHashValue"))
				{
					HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder(compatibility);
					this.hierarchy.implHierarchy.AddToHashValueBuilder(hashValueBuilder);
					return hashValueBuilder.Build();
				}
			}
		}
	}
}
