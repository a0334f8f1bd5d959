using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a data hierarchy.
	/// <para>
	/// The data hierarchy is the actual grouping of rows into nodes, with parent-child relations. A node can be
	/// seen both as a "folder" containing values in other nodes (children or grandchildren, etc),
	/// and as a "container".
	/// </para>
	/// <para>
	/// Usually there are "useful" and "un-useful" hierarchies. However, in degenerate cases,
	/// when none of the source values increase from the expression, or when there are zero valid rows, we are
	/// showing empty hierarchies.
	/// </para>
	/// <para>
	/// Note that no part of the data model part of Elteno allows <em>several nodes</em> to have the
	/// same value! Virtually no code is prepared to deal with such cases.
	/// </para>
	/// </summary>
	internal abstract class CxxDataHierarchy : INamable, IDataPropertiesAccessor, IDataHierarchyMetaData
	{
		#region Internal stuff that we can't wait with.
		/// <summary>
		/// This is used by the same namespace to hold DataProperties of this column
		/// </summary>
		private readonly Dictionary<string, object> storedProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Default parameterless constructor
		/// </summary>
		protected CxxDataHierarchy()
		{
		}
		/// <summary>
		/// Copy constructor for IDataPropertiesAccessor
		/// </summary>
		protected CxxDataHierarchy(IDataPropertiesAccessor properties) : this()
		{
			// Every name is copied into a case-insensitive dictionary, so two source names that
			// differ only in case collapse into one entry and the later value wins.
			foreach (string propertyName in properties.PropertyNames)
			{
				// Only the value returned now is stored; later changes in the source accessor are
				// not seen by this hierarchy.
				storedProperties[propertyName] = properties.GetProperty(propertyName);
			}
		}
		#endregion
		/// <summary>
		/// The data properties available for this column
		/// </summary>
		public IEnumerable<string> PropertyNames
		{
			// The synthetic "DataType" property is not in this list, even though PropertyExists
			// and GetProperty accept it.
			get { return storedProperties.Keys; }
		}

		/// <summary>
		/// The registry argument is ignored by all four explicit accessor members; lookups always
		/// go to the locally stored properties.
		/// </summary>
		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			return PropertyNames;
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			return GetProperty(name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			return PropertyExists(name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			return HasPropertyValue(name);
		}

		/// <summary>
		/// Gets the value of the named data property. The DataType property is always a string.
		/// </summary>
		/// <param name="name">Name of the property.</param>
		/// <returns>The property value.</returns>
		public object GetProperty(string name)
		{
			// "DataType" is answered before the stored dictionary is consulted, so a stored
			// property of that name can never be read back through this method.
			if (name.Equals("DataType", StringComparison.OrdinalIgnoreCase))
			{
				return DataType.String;
			}
			// The dictionary indexer throws KeyNotFoundException for an unknown name; callers must
			// check PropertyExists first. A null name throws at the Equals call above.
			return storedProperties[name];
		}

		/// <summary>
		/// Returns true if the named data property has a value.
		/// </summary>
		/// <param name="name">Name of the property.</param>
		public bool HasPropertyValue(string name)
		{
			// Existence and having a value are treated as the same here, so a stored null still
			// counts as having a value.
			return PropertyExists(name);
		}

		/// <summary>
		/// Returns true if the named data property exists.
		/// </summary>
		/// <param name="name">Name of the property.</param>
		public bool PropertyExists(string name)
		{
			// Kept in step with GetProperty so that "DataType" exists in any letter case for every
			// hierarchy.
			if (name.Equals("DataType", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			// The case-insensitive comparer means "Unit" and "unit" find the same entry.
			return storedProperties.ContainsKey(name);
		}

		#region Data Hierarchy Functions
		/// <summary>
		/// Is this a useful hierarchy?
		/// </summary>
		public abstract bool IsPartialHierarchy { get; }

		/// <summary>
		/// The Elteno expression that was used to create the hierarchy.
		/// </summary>
		public abstract string Expression { get; }


		/// <summary>
		/// Returns true if this hierarchy is "valid", i.e. not (automatically) marked as bad.
		/// </summary>
		public abstract bool IsValid { get; }

		/// <summary>
		/// The id of the objects backing table, if there is one
		/// </summary>
		public virtual CxxTableId HierarchyTableId
		{
			get
			{
				// Null means there is no backing table; overriding types return their table id.
				return null;
			}
		}

		/// <summary>
		/// Get indexes of nodes that are "leaves", i.e. which does not have any
		/// children.
		/// </summary>
		/// <remarks>
		/// Note that if this hierarchy is empty, i.e. it has no root nodes at all,
		/// the set of leaf nodes is also empty.
		/// <para>
		/// If all nodes have the same level, then all of the nodes will be
		/// both root nodes and leaf nodes (since the singular level is both
		/// the first level and the last level).
		/// </para>
		/// </remarks>
		/// <returns>An IndexSet for the {@link ColumnNodes} that have no children.</returns>
		public abstract Elteno.Dxp.Data.IndexSet Leaves { get; }

		/// <summary>
		/// The number of levels in this hierarchy.
		/// </summary>
		public abstract int LevelCount { get; }

		/// <summary>
		/// The name of this hierarchy.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// The total number of nodes in this hierarchy.
		/// </summary>
		public abstract int NodeCount { get; }

		/// <summary>
		/// Map of root nodes, i.e. nodes that do not have a parent.
		/// </summary>
		/// <remarks>
		/// Note that this set could be empty, in the case where there are no
		/// rows at all!
		/// </remarks>
		public abstract Elteno.Dxp.Data.IndexSet Roots { get; }

		/// <summary>
		/// The total number of rows covered by this hierarchy.
		/// </summary>
		public abstract int RowCount { get; }

		/// <summary>
		/// Indicates if the values of nodes in this hierarchy are nested or no.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal abstract NestingMode Nesting { get; }

		/// <summary>
		/// Formats a category key based on the formatters for the respective levels.
		/// </summary>
		/// <param name="categoryKey"> The category key.</param>
		/// <returns>The formatted category key.</returns>
		public abstract string FormatCategoryKey(IList<object> categoryKey);

		/// <summary>
		/// Get the set of children to the node specified.
		/// </summary>
		/// <remarks>
		/// Note that if the node specified does not have any children,
		/// this method will return an empty set.
		/// </remarks>
		/// <param name="nodeIndex">Index of node integer for which to get the children.</param>
		/// <returns>Immutable index set.</returns>
		public abstract Elteno.Dxp.Data.IndexSet GetChildren(int nodeIndex);

		/// <summary>
		/// Get the formatted value of a specific node.
		/// </summary>
		/// <param name="nodeIndex">Index of node to get value for.</param>
		/// <returns>formatted value</returns>
		public abstract string GetFormattedNodeValue_POOR_PERFORMANCE(int nodeIndex);

		/// <summary>
		/// Gets a list containing the formatted values for a given set of node
		/// indices.
		/// </summary>
		/// <param name="nodeIndices">The node indices to use.</param>
		/// <param name="formatInvalidValues">
		/// Whether to return a formatted string or <code>null</code> for invalid nodes.
		/// </param>
		/// <returns>The values of the node indices, in the order that they appear in.</returns>
		public abstract IList<string> GetFormattedNodeValues(IList<int> nodeIndices, bool formatInvalidValues);

		/// <summary>
		/// Gets a list containing the formatted values for a given set of node indices.
		/// </summary>
		/// <param name="nodeIndices">The node indices to use.</param>
		/// <returns>The values of the node indices, in the order that they appear in.</returns>
		public IList<string> GetFormattedNodeValues(IList<int> nodeIndices)
		{
			// This overload always formats invalid nodes instead of returning null for them.
			return GetFormattedNodeValues(nodeIndices, true);
		}

		/// <summary>
		/// Gets the node values for the specified collection of nodes. This method will attempt to supply
		/// the full set of values for all nodes in the collection before returning a value to the client.
		/// That means that this should not be used directly for progressive totals since the "late" values
		/// are calculated last and the "early" values will be delayed until all values are calculated.
		/// <para>
		/// Additionally, this method is not guaranteed to return values for nodes in the order they are
		/// in the index set passed to this method. If you need the index and the value for each node, do not
		/// rely on them appearing in a specific order relative to each other in the returned enumeration.
		/// See the method GetNodeDataValue_POOR_PERFORMANCE for a way to get the index and the value together.
		/// </para>
		/// </summary>
		/// <param name="nodeIndices">The indices of the nodes for which to get the values.</param>
		/// <returns>The values of the nodes for the supplied indices.</returns>
		public abstract IEnumerable<DataValue> GetNodeValues(IndexSet nodeIndices);

		/// <summary>
		/// Gets the formatted local node values for the specified collection of nodes,
		/// in no particular order, and lazily returned as the values are getting
		/// calculated.
		/// </summary>
		/// <param name="nodeIndices">Node indices to get values for.</param>
		/// <returns>The formatted local node values.</returns>
		public abstract IEnumerable<string> GetFormattedNodeValues(IndexSet nodeIndices);

		/// <summary>
		/// Gets the unique level keys for the node backed by the row at the given row index.
		/// </summary>
		/// <param name="hierarchyRowIndex">The hierarchy row index used to find the node.</param>
		/// <returns>An array of object values representing the unique level keys.</returns>
		public abstract object[] GetHierarchyLevelValuesForHierarchyRowIndex(int hierarchyRowIndex);

		/// <summary>
		/// Gets the level, or depth, for the node at <paramref name="nodeIndex"/>. Hierarchies
		/// are always made up of at least 1 node which is also the only property,
		/// the level for such an hierarchy is 0 for all nodes.
		/// </summary>
		/// <param name="nodeIndex">The node index of the hierarchy for the level to get.</param>
		/// <returns>The index of the level for the node.</returns>
		public abstract int GetLevel(int nodeIndex);

		/// <summary>
		/// Gets the actual data type of this particular level.
		/// </summary>
		/// <param name="level">Level index (starting on zero) for the level to get.</param>
		/// <returns>The actual data type.</returns>
		public abstract DataType GetLevelDataType(int level);

		/// <summary>
		/// The origin of the level with respect to the original table given in the expression
		/// </summary>
		/// <param name="level">Level index (starting on zero) for the level to get.</param>
		/// <returns>The origin of the level.</returns>
		public abstract ColumnOrigin GetLevelOrigin(int level);

		/// <summary>
		/// Gets the key data type of this particular level. In most cases this will probably
		/// be the same as the value data type, but in some cases the key and the data type could
		/// differ, e.g. with the Categorize function.
		/// </summary>
		/// <param name="level">Level index (starting on zero) for the level to get.</param>
		/// <returns>Data type of the value in this level.</returns>
		public abstract DataType GetLevelKeyDataType(int level);

		/// <summary>
		/// Gets the formatter object for a specific level in the hierarchy.
		/// </summary>
		/// <param name="level">Index of the level to get the formatter for.</param>
		/// <returns>Formatter for level.</returns>
		public abstract IDataFormatter GetLevelFormatter(int level);

		/// <summary>
		/// Gets the name, or expression, of this particular level.
		/// </summary>
		/// <param name="level">Level index (starting on zero) for the level to get.</param>
		/// <returns>Name of the level.</returns>
		public abstract string GetLevelName(int level);

		/// <summary>
		/// Gets the "level" in this hierarchy that contains the <strong>names</strong>
		/// of the resulting columns. If any level is named by the method
		/// <see cref="DataColumn.GetColumnNames(System.Func{string},int,bool)"/>, the types of columns from the
		/// combined hierarchy nodes inner rows combined columns will also be formatted in the same manner.
		/// </summary>
		public abstract int GetColumnNamesLevel();


		/// <summary>
		/// Gets the display name of the specified level, as used in the UI to display a sensible, unique
		/// name to the user. If there is no sensible alternative, the actual
		/// level name will be shown. Note that levels not based on identical expressions
		/// but with different contexts (e.g. for-each) might be given the same display name.
		/// </summary>
		/// <param name="level">Level index (starting on zero) for the level to get.</param>
		/// <returns>Display name of the level.</returns>
		public abstract string GetLevelDisplayName(int level);


		/// <summary>
		/// Get the parent (in all likelihood, grandparent, etc) of the node index
		/// for the row specified.
		/// </summary>
		/// <param name="rowIndex">Index of row for which to get node.</param>
		/// <param name="level">Level index (starting on zero for root(s)) for the level to get.</param>
		public abstract int GetNode(int rowIndex, int level);

		/// <summary>
		/// This method is deprecated, because the node path for a node no longer can
		/// be delimited by it's node path.
		/// </summary>
		/// <param name="nodeIndex">Node index, of a leaf node.</param>
		/// <returns>String representation of node path for node.</returns>
		public abstract string GetNodePathDO_NOT_USE(int nodeIndex);


		/// <summary>
		/// Gets the current values of the node keys as an array. The array will
		/// be <code>LevelCount</code> elements long, i.e. it will in most cases
		/// <em>not</em> directly correspond to the node path of the node in question.
		/// </summary>
		/// <param name="leafNodeIndex">Node index, of a leaf node.</param>
		/// <returns>An array of the relevant node keys in query order.</returns>
		public abstract object[] GetNodePathValues(int leafNodeIndex);

		/// <summary>
		/// Returns an enumeration of the objects that make up the node keys for the leaf nodes
		/// specified in leafNodeIndexes IndexSet.  The order of the returned enumeration
		/// is the same as the order of the entries within leafNodeIndexes.
		/// This method is more efficient than heap allocated results, because we can
		/// create a fixed-length array up-front for each enumerated result.</summary>
		/// <param name="leafNodeIndexes">The set of leaf node indexes for which to get the node path values.
		/// </param>
		/// <returns>An enumeration of string arrays.  Each entry is an array of the node path values for each given
		/// leaf node index passed in.</returns>
		public abstract IEnumerable<object[]> GetNodePathValues(IndexSet leafNodeIndexes);

		/// <summary>
		/// Returns an enumeration of the objects that make up the node keys for all of the leaf nodes.
		/// The order of the returned enumeration is the same as the order of leaf nodes defined in Leaves.
		/// </summary>
		/// <returns>An enumeration of string arrays.  Each entry is an array of the node path values
		/// for all leaf nodes.</returns>
		public abstract IEnumerable<object[]> GetNodePathValues();

		/// <summary>
		/// Gets the current node keys for the node specified. The array will
		/// be <code>LevelCount</code> elements long, i.e. it will in most cases
		/// <em>not</em> directly correspond to the node path of the node in question.
		/// </summary>
		/// <param name="leafNodeIndex">Node index, of a leaf node.</param>
		/// <returns>Array of node keys for node, in query order.</returns>
		public abstract object[] GetNodePathKeys(int leafNodeIndex);

		/// <summary>
		/// Returns an enumeration of the objects that make up the node paths for the leaf nodes
		/// specified in leafNodeIndexes IndexSet.  The order of the returned enumeration
		/// is the same as the order of the entries within leafNodeIndexes.
		/// This method is more efficient than heap allocated results, because we can
		/// create a fixed-length array up-front for each enumerated result.</summary>
		/// <param name="leafNodeIndexes">The set of leaf node indexes for which to get the node path values.
		/// </param>
		/// <returns>An enumeration of string arrays.  Each entry is an array of the node path values for each given
		/// leaf node index passed in.</returns>
		public abstract IEnumerable<object[]> GetNodePathKeys(IndexSet leafNodeIndexes);

		/// <summary>
		/// Gets an enumerable that can be iterated to produce a value of <see cref="KeyValuePair{TKey,TValue}"/>
		/// for each of the sets of keys for the leaf node index sets put in the leafNodeIndexes index set. In
		/// addition to the keys for the leaf node, the result also contain an associated string value containing
		/// the formatted value of the leaf node.
		/// </summary>
		/// <param name="leafNodeIndexes">An index set containing the ids of the leaf nodes to
		/// include in the resulting enumerable.</param>
		/// <returns>The enumerable for enumerating the result</returns>
		public abstract IEnumerable<KeyValuePair<object[], string>> GetNodePathKeysFormatted(IndexSet leafNodeIndexes);

		/// <summary>
		/// Returns an enumeration of the objects that make up the node paths for all of the leaf nodes.
		/// The order of the returned enumeration is the same as the order of leaf nodes defined in Leaves.
		/// This method is more efficient than heap allocated results, because we can
		/// create a fixed-length array up-front for each enumerated result.</summary>
		/// <returns>An enumeration of string arrays.  Each entry is an array of the node path values
		/// for all leaf nodes.</returns>
		public abstract IEnumerable<object[]> GetNodePathKeys();

		/// <summary>
		/// Gets the current value of the node specified. This only works on data
		/// hierarchies which have been defined with one node for each expression,
		/// i.e. the hierarchies created with the <code>Node()</code> method.
		/// <para>
		/// To allow for dealing with hierarchies which can report many levels of nodes,
		/// e.g. <code>Concatenate</code>, use the method {@link #getNodePathValues(int)}.
		/// </para>
		/// </summary>
		/// <param name="nodeIndex">Node index which to get current value for.</param>
		/// <returns>Value of nodes.</returns>
		public abstract object GetNodeValue_POOR_PERFORMANCE(int nodeIndex);

		/// <summary>
		/// Gets the current value of the node specified. This only works on data
		/// hierarchies which have been defined with one node for each expression,
		/// i.e. the hierarchies created with the <code>Node()</code> method.
		/// <para>
		/// To allow for dealing with hierarchies which can report many levels of nodes,
		/// e.g. <code>Concatenate</code>, use the method {@link #getNodePathValues(int)}.
		/// </para>
		/// </summary>
		/// <param name="nodeIndex">Node index which to get current value for.</param>
		/// <returns>Value of nodes.</returns>
		public abstract DataValue GetNodeDataValue_POOR_PERFORMANCE(int nodeIndex);

		/// <summary>
		/// Gets the current values of the nodes specified. This method can create
		/// a corresponding value node for node which are in this set, but in levels
		/// which are not immediately considered value nodes. This can for example
		/// result in intermediate levels for the given query which match the specified
		/// indices.
		/// </summary>
		/// <remarks>
		/// Note that some of the elements in the returned enumerable might be <code>null</code>.
		/// </remarks>
		/// <param name="nodes">Indices of nodes to get keys for.</param>
		/// <returns>The node keys for the node indices specified.</returns>
		public abstract IEnumerable<object> GetNodeKeys(IndexSet nodes);

		/// <summary>
		/// Get nodes for the level specified, i.e. the <em>indices</em> of nodes.
		/// </summary>
		/// <param name="level">Index (starting on zero) of level to get nodes for.</param>
		/// <returns>Index set of nodes in level.</returns>
		public abstract Elteno.Dxp.Data.IndexSet GetNodesForLevel(int level);

		/// <summary>
		/// Gets an index set of the nodes that are valid for the rows specified.
		/// </summary>
		/// <param name="rowIndexes">An IndexSet of rows for which to get nodes.</param>
		/// <returns>Index set of nodeIndexes for the rowIndexes specified.</returns>
		/// <exception cref="ArgumentNullException"> if rowIndexes is null.</exception>
		/// <exception cref="ArgumentException"> if the length of the rowIndexes
		/// is not equal to this.RowCount property.</exception>
		public abstract Elteno.Dxp.Data.IndexSet GetNodesForRows(Elteno.Dxp.Data.IndexSet rowIndexes);

		/// <summary>
		/// Get the parent (directly above current node) node of the node specified.
		/// </summary>
		/// <param name="nodeIndex">Index of node for which to get parent.</param>
		/// <returns>
		/// The parent index for the specified node - -1 if the specified node
		/// does not have a parent (i.e. if it is a root node)
		/// </returns>
		public abstract int GetParent(int nodeIndex);

		/// <summary>
		/// Get the indexes of the row indexes for the node specified.
		/// </summary>
		/// <param name="nodeIndex">Index of node for which to get row indexes.</param>
		/// <returns>
		/// Immutable set containing row indexes for which node is part of
		/// the node path.
		/// If the node is being used to create a folder, this is all of the
		/// row indexes that make up said folder.
		/// </returns>
		public abstract Elteno.Dxp.Data.IndexSet GetRowsForNode(int nodeIndex);

		/// <summary>
		/// Get the indexes of the row indexes for the node indexes specified.
		/// All of the row indexes for this set of node indexes are ORed into the resulting
		/// Index Set.
		/// </summary>
		/// <param name="nodeIndexes">Index set of node indexes for which to get row indexes.</param>
		/// <returns>
		/// Immutable set containing row indexes for which node is part of
		/// the node path.
		/// If the node is being used to create a folder, this is all of the
		/// row indexes that make up said folder.
		/// </returns>
		public abstract Elteno.Dxp.Data.IndexSet GetRowsForNodes(Elteno.Dxp.Data.IndexSet nodeIndexes);

		/// <summary>
		/// Tells you whether the node specified has a parent node.
		/// </summary>
		/// <param name="nodeIndex">Index of node to check.</param>
		/// <returns>True if the node has a parent.</returns>
		public abstract bool HasParent(int nodeIndex);

		/// <summary>
		/// Gets the mapping between node indexes and row indexes within this hierarchy.
		/// Note that this IndexSet will be <strong>per leaf</strong>, which means that the
		/// size of this map is dependant on the number of leafs in this hierarchy.
		/// </summary>
		/// <param name="leafNodeIndex">An id of a leaf node for which to get row indexes.</param>
		/// <returns>An immutable IndexSet containing all row indexes for the leaf node.</returns>
		public virtual IndexSet GetRowsForLeafNodeWithoutCaching(int leafNodeIndex)
		{
			// The base version just uses GetRowsForNode; overriding types can skip their cache
			// here.
			return this.GetRowsForNode(leafNodeIndex);
		}

		/// <summary>
		/// An array of immutable IndexSet objects with the rows for each leaf in indexes 0 - leaves count.
		/// </summary>
		/// <returns>An of immutable IndexSet objects with the rows for each leaf.</returns>
		public virtual IList<IndexSet> GetRowsForLeaves()
		{
			// Sized to the leaf count, so position i holds the rows of the i-th leaf in Leaves
			// order, not the rows of node index i.
			ChunkedList<IndexSet> rowsForLeaves = new ChunkedList<IndexSet>(Leaves.Count);
			foreach (int leaf in Leaves)
			{
				// If Leaves is empty, the result is an empty list.
				rowsForLeaves.Add(GetRowsForNode(leaf));
			}
			return rowsForLeaves;
		}

		/// <summary>The mapping between a set of leaf node indexes and row indexes within this hierarchy.
		/// Note that this IndexSet will be <strong>per leaf</strong>, which means that the
		/// size of this map is dependent on the number of leaves in this hierarchy.</summary>
		/// <param name="leafNodes">The leaf node indexes to get row indexes for.</param>
		/// <returns>A dictionary mapping from leaf node indexes to the rows for each associated leaf noe index.</returns>
		public virtual Dictionary<int, IndexSet> GetRowsForSelectedLeavesWithoutCaching(IndexSet leafNodes)
		{
			// Keyed by leaf node index; an empty input gives an empty dictionary.
			Dictionary<int, IndexSet> dictionary = new Dictionary<int, IndexSet>();
			foreach (int leaf in leafNodes)
			{
				dictionary[leaf] = GetRowsForNode(leaf);
			}
			return dictionary;
		}

		/// <summary>
		/// Determines if the node has valid children.
		/// </summary>
		/// <param name="nodeIndex">The node index to inspect.</param>
		/// <returns>False if the node is a <b>leaf</b> or if the children
		/// are not valid. True, otherwise. Regardless of other operators, when a node
		/// is a child all of its <b>immediate</b> children will be valid when this method
		/// is called.</returns>
		public bool HasValidDescendants(int nodeIndex)
		{
			// A leaf has no children to inspect, so it returns false without calling GetNodeKeys.
			if (IsLeaf(nodeIndex))
			{
				return false;
			}
			IndexSet children = GetChildren(nodeIndex);
			// A child counts as valid only when its key is non-null; if every child key is null,
			// the result is false.
			if (GetNodeKeys(children).Any(value => value != null))
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// Gets the value object for the key specified.
		/// </summary>
		/// <param name="key">Key to get value for.</param>
		/// <param name="level">Level of the key.</param>
		/// <returns>Value object for the key.</returns>
		public virtual object GetValueForKey_POOR_PERFORMANCE(object key, int level)
		{
			// The base implementation treats the key as its own value; overriding types map keys
			// to values when they differ.
			return key;
		}

		/// <summary>
		/// Gets the formatted value for the key specified.
		/// </summary>
		/// <param name="key">Key to get formatted value for.</param>
		/// <param name="level">Level of the key.</param>
		/// <returns>Formatted value for the key.</returns>
		public abstract string GetFormattedValueForKey_POOR_PERFORMANCE(object key, int level);

		/// <summary>
		/// Tells you whether the selected node has any children
		/// (and thus is "marking" anything).
		/// </summary>
		/// <param name="nodeIndex">Index of node for which to check if has child nodes.</param>
		/// <returns>True if this node has child nodes.</returns>
		public abstract bool IsLeaf(int nodeIndex);

		/// <summary>
		/// Get the node indexes for all of the nodes that is on the same
		/// level (and with the same parent) as the node specified.
		/// The result will include the node indexed by <code>nodeIndex</code>.
		/// </summary>
		/// <param name="nodeIndex">Index of nodes that are siddings to this (inclusive).</param>
		/// <returns>Immutable set containing node indexes for node as well as all nodes on the same level.</returns>
		public abstract Elteno.Dxp.Data.IndexSet Siblings(int nodeIndex);

		/// <summary>
		/// Gets the index of the value to use as the local aggregation target
		/// for the node at the given <code>nodeIndex</code>. The meaning of
		/// the return value differs somewhat between value column types. For
		/// general value columns the result is the index of the row that is
		/// considered the "key" row for this node.
		/// For virtual expressions, the return value is the index of the in-memory
		/// cache where the value representing the key row for the node is being
		/// cached.
		/// </summary>
		/// <param name="nodeIndex">The node index of the node to get value index for.</param>
		/// <returns>The local aggregation target index for the node.</returns>
		public abstract int ValueIndex_POOR_PERFORMANCE(int nodeIndex);
		#endregion

		/// <summary>
		/// Clone receives the new name and expression, so the copy can differ from this hierarchy
		/// in both.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal abstract CxxDataHierarchy Clone(string name, string expression);

		/// <summary>
		/// Both out values describe where the original level table came from, for callers that
		/// build cursors over the hierarchy.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal abstract void GetHierarchyCursorPreRequisites(out QualifiedTypeCheckContext originalLevelTableContext, out string originalTableName);

		/// <summary>
		/// Level indexes start at zero, as in the other per-level members.
		/// </summary>
		internal abstract CxxDataColumn GetHierarchyLevelColumn(int level);

		/// <summary>
		/// Adds this hierarchy's identity to a hash, so two hierarchies that compare equal must
		/// feed it the same values.
		/// </summary>
		internal abstract void AddToHashValueBuilder(Collections.HashValueBuilder hvb);

		/// <summary>
		/// Level indexes start at zero, as in the other per-level members.
		/// </summary>
		internal abstract DataColumnProperties GetHierarchyLevelColumnProperties(int level);

		/// <summary>
		/// Run a validitation routine for hierarchies.
		/// </summary>
		internal static bool ValidateHierarchies { get; set; }

		/// <summary>
		/// The full checks below are quadratic or worse in the node count, so above 30 nodes they
		/// run only when forced.
		/// </summary>
		private const int MaxNodeCountForHeavyValidation = 30;

		/// <summary>
		/// ValidateRows walks rows times nodes, so above 30 rows it runs only when forced.
		/// </summary>
		private const int MaxRowCountForHeavyValidation = 30;

		/// <summary>
		/// Used for validating the structural integrity of a hierarchy.
		/// </summary>
		/// <param name="forceValidation">True if heavy validation should be forced for hierarchies with a large number of nodes.</param>
		[DoNotUseOutsideAssembly]
		internal void ValidateHierarchy(bool forceValidation)
		{
			// Basic shortcutting checks
			if (Roots.Capacity != NodeCount)
			{
				// Roots and Leaves are node index sets, so their capacity must equal NodeCount for
				// node indexes to be used in them directly.
				throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Roots capacity should be same as NodeCount");
			}

			if (Leaves.Capacity != NodeCount)
			{
				// Same capacity rule as for Roots.
				throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Leaves capacity should be same as NodeCount");
			}

			// An empty hierarchy is valid once the capacities match; the level, root and leaf
			// checks below would wrongly fail it.
			if (NodeCount == 0)
			{
				return;
			}

			// From here on NodeCount is at least 1.
			if (LevelCount < 1)
			{
				throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: There are nodes, but there are no levels?");
			}

			if (Roots.IsEmpty)
			{
				throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-empty hierarchy has to have roots!");
			}

			if (Leaves.IsEmpty)
			{
				throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-empty hierarchy has to have leaves!");
			}

			// Only the cheap structural checks have run so far; everything after this point is the
			// heavy part.
			if (NodeCount > MaxNodeCountForHeavyValidation && !forceValidation)
			{
				// Don't do too much on huge hierarchies ...
				return;
			}

			// More thorough checks
			// All nodes from 0 to (and not including) NodeCount have to exist
			for (int node = 0; node < NodeCount; node++)
			{
				// The Leaves set and IsLeaf must agree for every node, both for leaves and for
				// non-leaves.
				if (Leaves[node] != IsLeaf(node))
				{
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: this.Leaves[i] != this.IsLeaf(i)");
				}
			}

			// The last leaf have to be the last leaf in the enumeration?
			if (Leaves.Last - Leaves.First + 1 != Leaves.Count)
			{
				// Leaves must form one contiguous run of node indexes; for example First 4 and
				// Last 9 require a Count of 6.
				throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Leaves are not in order?");
			}

			// Single level hierarchies have to have the same leaves and roots
			if ((LevelCount == 1) && !Roots.Equals(Leaves))
			{
				// With only one level, every node is both a root and a leaf, so the two sets must
				// be equal.
				throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A single-level hierarchy should have the same roots as leaves!");
			}

			if (LevelCount > 1)
			{
				// Multi level hierarchies have to have nodes for all leaves
				foreach (int leaf in Leaves)
				{
					// Walks from each leaf up to its root and checks both directions of every
					// parent link on the way.
					int node = leaf;
					while (true)
					{
						// A negative parent marks a root, which ends the walk normally.
						int parent = GetParent(node);
						if (parent < 0)
						{
							break;
						}
						// prevNode is kept so the new parent's child set can be checked for it.
						int prevNode = node;
						// Calls GetParent a second time, so it also checks that GetParent gives
						// the same answer on repeated calls.
						node = GetParent(node);
						if (node < 0)
						{
							throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-root node should have a parent!");
						}

						// The child-to-parent link must be mirrored by the parent's GetChildren
						// set.
						if (!GetChildren(node)[prevNode])
						{
							throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-root node should be the child of its parent!");
						}
					}
				}
			}

			// Now, the hard ones ...
			ValidateRows(forceValidation);

			// Allocate a vector with the same size as "nodeCount" and check
			// the levels for all nodes
			int[] levelMap = new int[NodeCount];
			// levelMap keeps the first level a node appears in and maxLevelMap the last; -1 means
			// the node has not appeared yet.
			int[] maxLevelMap = new int[NodeCount];
			for (int i = 0; i < NodeCount; i++)
			{
				levelMap[i] = -1;
				maxLevelMap[i] = -1;
			}

			// Go upwards the tree, and for each level, measure what
			// level the nodes are in. The min and max levels have to
			// be continous, because if there is a break in the contininuity
			// in the level, this hierarchy is not internally consistent.
			for (int level = 0; level < LevelCount; level++)
			{
				// Levels are scanned in increasing order, so a repeated node is valid only if it
				// was also present in the previous level.
				IndexSet nodes = GetNodesForLevel(level);
				foreach (int node in nodes)
				{
					if (levelMap[node] == -1)
					{
						// The first time a node is seen, its range is that single level.
						levelMap[node] = level;
						maxLevelMap[node] = level;
					}
					else
					{
						// For example, a node seen in levels 0 and 1 and then again in 3, but not
						// in 2, fails here.
						if (maxLevelMap[node] != level - 1)
						{
							throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Node " + node + " does not have a continuous range of levels in which it exists?");
						}
						// Extends the node's range by one level.
						maxLevelMap[node] = level;
					}
				}
			}

			// Make sure all nodes have a level
			for (int i = 0; i < NodeCount; i++)
			{
				// Every node index below NodeCount must appear in at least one level.
				if (levelMap[i] == -1 || maxLevelMap[i] == -1)
				{
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Node " + i + " does not appear to be at any level?");
				}

				// Make sure the node's level is within the range of levels returned by GetNodesForLevel
				int nodeLevel = GetLevel(i);
				// GetLevel must fall within the range of levels where GetNodesForLevel reported
				// the node.
				if (nodeLevel < levelMap[i] || nodeLevel > maxLevelMap[i])
				{
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Node " + i + "'s level is outside of the range that GetNodesForLevel says it is in?");
				}
			}

			// Make sure children doesn't overlapp
			for (int n1 = 0; n1 < NodeCount; n1++)
			{
				// Pairwise check, about NodeCount squared over two pairs; this is why it is
				// limited to small hierarchies unless forced.
				for (int n2 = n1 + 1; n2 < NodeCount; n2++)
				{
					IndexSet n2Children = GetChildren(n2);
					IndexSet n1Children = GetChildren(n1);
					// Overlapping child sets would give a node two parents.
					if (n1Children.Intersects(n2Children))
					{
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: The children of a node intersects with children of another node?");
					}
				}
			}

			// Go upwards the hierarchy, and increase levels, make sure the level increases,
			// and that the start address and length of the levels fit (continously)
			ValidateLevels();
		}

		/// <summary>
		/// Heavier validation of the hierarchy.
		/// </summary>
		/// <remarks>Note that this method is slow - only use as debug code.</remarks>
		protected void ValidateHierarchy()
		{
			// Wrapped in a timing block so the cost of this slow check shows up in measurements.
			using(Timing.BeginBlock("CxxDataHierarchy.ValidateHierarchy()"))
			{
				// Not forced, so the node and row limits apply.
				this.ValidateHierarchy(false);
			}
		}

		/// <summary>
		/// Every child must be at a strictly deeper level than its parent.
		/// </summary>
		private void ValidateLevels()
		{
			for (int node = 0; node < NodeCount; node++)
			{
				int parent = GetParent(node);
				// Roots, whose parent is negative, have nothing to compare against.
				if (parent >= 0 && GetLevel(node) <= GetLevel(parent))
				{
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: a parent's level is higher than or equal to the node itself (?!)");
				}
			}
		}

		/// <summary>
		/// Checks that GetRowsForNode and GetNodesForRows are inverse to each other and that parent
		/// rows contain child rows.
		/// </summary>
		private void ValidateRows( bool forceValidation)
		{
			int rowCount = RowCount;
			// This limit is separate from the node limit, so a small tree with many rows still
			// skips the row checks.
			if (rowCount > MaxRowCountForHeavyValidation && !forceValidation)
			{
				return;
			}
			// Go down through each row to check the row
			for (int node = 0; node < NodeCount; node++)
			{
				IndexSet rowsForNode = GetRowsForNode(node);
				// Row sets must have capacity RowCount so the same row indexes are meaningful
				// across all nodes.
				if (rowsForNode.Capacity != rowCount)
				{
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: this.GetRowsForNode(i) returned the wrong number of rows!");
				}
				// GetNodesForRows of an empty set cannot contain this node, so that check would
				// fail for a node with no rows.
				if (rowsForNode.IsEmpty)
				{
					// The following code doesn't work if the crowsForNode is empty.
					continue;
				}
				// Make sure the count rows returned is the same as the leaf.
				if (!GetNodesForRows(rowsForNode)[node])
				{
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: this.GetNodesForRows(this.GetRowsForNode(i)) does not contain i?");
				}
				foreach (int row in rowsForNode)
				{
					// A new single-row set each time, sized to RowCount to meet the capacity rule
					// of GetNodesForRows.
					IndexSet oneRow = new IndexSet(rowCount, false);
					oneRow[row] = true;
					// Each row on its own must also map back to the node, not just the whole set
					// together.
					if (!GetNodesForRows(oneRow)[node])
					{
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: this.GetNodesForRows(this.GetRowsForNode(i)) (one row at a time) does not contain i?");
					}
				}
			}
			// Go across all nodes to see if any node matches hierarchy
			for (int row = 0; row < rowCount; row++)
			{
				// Reverse direction: node membership of each single row must agree exactly with
				// the node's row set.
				IndexSet oneRow = new IndexSet(rowCount, false);
				oneRow[row] = true;
				IndexSet nodesForRow = GetNodesForRows(oneRow);
				for (int node = 0; node < NodeCount; node++)
				{
					// Fetched once per row and node, giving RowCount times NodeCount calls.
					IndexSet rowsForNode = GetRowsForNode(node);
					if (nodesForRow[node])
					{
						// A node reported for the row must list that row.
						if (!rowsForNode[row])
						{
							throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: The row was not in the set of rows that its node said it should be in (?!)");
						}
					}
					else if (rowsForNode[row])
					{
						// A node not reported for the row must not list it either.
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: The row was in the set of rows for a node which did not correspond to that row (?!)");
					}
				}
			}

			// Traverse hierarchy upward and make sure nodes always have all rows of their children plus some rows of their own
			for (int node = 0; node < NodeCount; node++)
			{
				// rows is replaced by each ancestor's rows in turn, so every step compares one
				// level with the next.
				IndexSet rows = GetRowsForNode(node);
				// Starts at the node itself; the first GetParent call moves to its real parent.
				int parent = node;
				while (true)
				{
					parent = GetParent(parent);
					if (parent < 0)
					{
						break;
					}
					IndexSet parentRows = GetRowsForNode(parent);
					// The child's rows must be a subset of the parent's rows: the intersection
					// must equal the child's rows.
					if (!IndexSet.And(parentRows, rows).Equals(rows))
					{
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Child node's rows are not present in parent's rows?");
					}
					// Follows from the subset check above; equal counts are allowed.
					if (parentRows.Count < rows.Count)
					{
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Parent node has fewer rows than the node itself?");
					}
					// Moving up, the next ancestor is checked against this parent's rows.
					rows = parentRows;
				}
			}
		}
	}
}
