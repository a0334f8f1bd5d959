/*
 * Loads and holds a user's selection over the values of a cube hierarchy, level by level, so a
 * static filter can be limited to chosen members. InitCurrentLimitData turns the hierarchy's flat
 * level list into a chain and builds a root data node. If LimitModel already holds a saved tree
 * for that hierarchy, it clones that tree instead and marks nodes for reload when column
 * attributes changed. LoadLimitData then queries one level's values and merges them as children,
 * and LoadData repeats this under an expanded node, filtered by its ancestors' keys. SaveLimit
 * writes a copy of CurrentData back into LimitModel and snapshots the column attributes for the
 * next change check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using log4net;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
	[DoNotUseOutsideAssembly]
	internal class CubeHierarchyLimiter : IHierarchyLoader
	{
		static readonly ILog Log = LogManager.GetLogger(typeof (CubeHierarchyLimiter));

		readonly VirtualJoinViewsModel model;
		/// <summary>
		/// The reference is volatile, so a thread reading CurrentData sees the latest assigned
		/// tree; LoadData still changes that tree in place.
		/// </summary>
		volatile DataHierarchyNode currentLimit;
		/// <summary>
		/// Column attributes as they were at the last SaveLimit; starts empty and is compared in
		/// InitCurrentLimitData to decide whether saved nodes must be queried again.
		/// </summary>
		IDictionary<string, ReadOnlyAttributes> cachedColumnAttributes = new Dictionary<string, ReadOnlyAttributes>();

		public CubeHierarchyLimiter(VirtualJoinViewsModel model, MutableLimitModel staticFilter)
		{
			this.model = model;
			LimitModel = staticFilter;
			// Gives CurrentData an empty node, so it is not null before InitCurrentLimitData runs.
			ClearLimitData();
		}

		public DataHierarchyNode CurrentData
		{
			get { return currentLimit; }
			private set { currentLimit = value; }
		}

		public MutableLimitModel LimitModel { get; private set; }

		public void ClearLimitData()
		{
			CurrentData = new DataHierarchyNode();
		}

		public void InitCurrentLimitData(MutableHierarchyNode node, CancellationToken cancellation)
		{
			// Must run before IsSingleHierarchy, because it changes the node's child count;
			// afterwards the node has at most one child, its first level.
			UnflattenNode(node);
			HierarchyNode metadataNode = HierarchyNode.CreateRoot(IsSingleHierarchy(node) ? node : node.Children.First());
			DataHierarchyNode root = CreateRootNode(node);
			if (LimitModel.Nodes.ContainsKey(root.MetadataNode.Value))
			{
				var builder = model.ModellingBuilder.VirtualJoinViewBuilders.Single();
				// Compared against the snapshot before root is swapped for the saved tree.
				bool forceReload = builder.HasColumnAttributesChanged(root.MetadataNode.Value, cachedColumnAttributes);

				root = LimitModel.Nodes[root.MetadataNode.Value];
				// Working on a copy keeps the stored limit unchanged until SaveLimit writes the
				// copy back.
				root = HierarchyNodeTraverser.CloneBranch(root, n => true, n => n.CreateShallowDataCopy());
				// The OR keeps a saved true value; a changed attribute set can only add a reload,
				// never cancel one.
				root.HasMoreChildren |= forceReload;
				HierarchyNodeTraverser.Traverse(root, n =>
				                                      	{
				                                      		n.IsExpanded = false;
				                                      		// Every node whose level has sub-levels is marked to
				                                      		// be queried again, so stale children get refreshed
				                                      		// on expand.
				                                      		if (n.MetadataNode.Children.Count > 0 & forceReload)
				                                      			n.HasMoreChildren = true;
				                                      	});
			}
			// No where clause for the top level. A saved, unchanged root has HasMoreChildren
			// false, so no query runs and its saved children are kept.
			CurrentData = LoadLimitData(model, metadataNode, null, root, cancellation);
		}

		public void LoadData(DataHierarchyNode node, CancellationToken cancellation)
		{
			// After UnflattenNode each level has a single child, the next level down.
			HierarchyNode child = node.MetadataNode.Children[0];
			LoadLimitData(model, child, GetWhereDictionary(node), node, cancellation);
		}

		public void RemoveFromLimit(MutableHierarchyNode node)
		{
			if (Log.IsDebugEnabled && LimitModel.Nodes.ContainsKey(node.Value))
				Log.DebugFormat("Removed limitation for '{0}'", node.Value);

			LimitModel.Nodes.Remove(node.Value);
		}

		public void SaveLimit()
		{
			DataHierarchyNode parent;
			DataHierarchyNode branch = HierarchyNodeTraverser.CloneBranch(CurrentData, out parent, n => n.CreateShallowDataCopy());

			LimitModel.Nodes[CurrentData.MetadataNode.Value] = branch;

			var builder = model.ModellingBuilder.VirtualJoinViewBuilders.Single();
			cachedColumnAttributes = builder.UserDefinedColumnAttributes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

			Log.DebugFormat("Added limitation for '{0}'", CurrentData.MetadataNode.Value);
		}

		/// <summary>
		/// Default selection for values not seen yet. A parent with loaded children uses
		/// IsMoreChildrenSelected; a parent with none, such as a fresh node, follows its own
		/// IsSelected.
		/// </summary>
		static bool AreNewChildrenSelected(DataHierarchyNode parent)
		{
			return parent.Children.Count > 0 ? parent.IsMoreChildrenSelected : parent.IsSelected;
		}

		/// <summary>
		/// HasMoreChildren true makes the first LoadLimitData query the top level; both selection
		/// flags true make new values start selected.
		/// </summary>
		static DataHierarchyNode CreateRootNode(MutableHierarchyNode node)
		{
			return new DataHierarchyNode
			       	{
			       		Text = node.Text,
			       		HasMoreChildren = true,
			       		MetadataNode = HierarchyNode.CreateRoot(node),
			       		IsMoreChildrenSelected = true,
			       		IsSelected = true
			       	};
		}

		/// <summary>
		/// A null key never matches, and children with a null value are skipped, so such rows are
		/// never merged with an existing child.
		/// </summary>
		static DataHierarchyNode FindChild(DataHierarchyNode parent, object dataValue)
		{
			if (dataValue == null)
				return null;

			foreach (DataHierarchyNode child in parent.Children)
				if (child.DataValue.Value != null)
					if (child.DataValue.Value.Equals(dataValue))
						return child;

			return null;
		}

		static DataValueType GetColumnType(string columnName, MutableDataTableSchema schema)
		{
			return schema.Columns[columnName].ValueType;
		}

		/// <summary>
		/// Selects the column text and KEYOF of the column from the single table; LoadLimitData
		/// reads column 0 as text and column 1 as key. The caller owns and disposes the returned
		/// reader.
		/// </summary>
		static DataRowReader ReadValues(VirtualJoinViewsModel model, string columnName,
			Dictionary<string, object> whereDictionary, CancellationToken cancellation)
		{
			MutableDataTableSchema schema = model.DataSchema.Tables.Single();
			DataValueType valueType = GetColumnType(columnName, schema);
			SqlColumnName name = SqlQueryFactory.CreateQualifiedColumnName(columnName, columnName, valueType);
			SqlColumnReference nameRef = SqlQueryFactory.CreateColumnReference(name);
			SqlColumnReference keyOfRef = SqlQueryFactory.CreateColumnReference(
				SqlQueryFactory.CreateFunctionCall("KEYOF",
				                                   new List<SqlExpression> {name}, valueType)
				);
			SqlSelectClause selectClause = SqlQueryFactory.CreateSelectClause(
				new List<SqlColumnReference> {nameRef, keyOfRef}, true, null);
			SqlFromClause fromClause = SqlQueryFactory.CreateFromClause(
				SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(schema.Name), schema.Name));
			SqlWhereClause whereClause = GetWhereClause(whereDictionary, schema);
			SqlParameterCollection parameters = GetParameters(model);
			SqlQuery query = SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, null, null, null, parameters);

			Dictionary<string, string> metaData = new Dictionary<string, string>
			                                      	{
			                                      		{
			                                      			"Operation",
			                                      			"Populating static filter selector for [" + schema.Name + "].[" + columnName + "]"
			                                      			}
			                                      	};

			AdapterDataSchema dataSchema = model.ModellingBuilder.AdapterDataSchema.AsImmutable();
			var adaptor = model.DataSource.DataSourceLink;
			// One origin per selected column, two in all.
			var constId = new ImmutableList<ColumnOrigin>(new[] {ColumnOrigin.Temporary, ColumnOrigin.Temporary});
			var result = adaptor.ExecuteQueryReader(query, dataSchema,
			                                                                  model.ExecutionContext,
			                                                                  model.TransientCredentials,
			                                                                  metaData, constId,
			                                                                  cancellation);
			// The result is checked before its content is handed out.
			result.AssertSuccessful();
			return result.Content;
		}

		/// <summary>
		/// Named parameter values are used only when some exist; user-defined attributes are added
		/// in both cases.
		/// </summary>
		static SqlParameterCollection GetParameters(VirtualJoinViewsModel model)
		{
			var viewBuilder = model.ModellingBuilder.VirtualJoinViewBuilders.Single();
			var ret = SqlQueryFactory.CreateParameterCollection();

			if (viewBuilder.NamedParameterValues.Any())
				ret = SqlQueryFactory.CreateParameterCollection(viewBuilder.NamedParameterValues.ToDictionary(
					nv => nv.Name, nv => nv.AsSqlParameterValue()));

			ret = ret.AddUserDefinedAttributes(viewBuilder.UserDefinedColumnAttributes,
			                                   viewBuilder.UserDefinedNamedParameterAttributes);

			return ret;
		}

		static SqlWhereClause GetWhereClause(Dictionary<string, object> whereDictionary, MutableDataTableSchema dataTableSchema)
		{
			// Null or empty input gives no where clause, so the query returns all values of the
			// column.
			if (whereDictionary != null && whereDictionary.Count > 0)
			{
				SqlExpression expression = null;
				foreach (KeyValuePair<string, object> kvp in whereDictionary)
				{
					DataValueType dataType = GetColumnType(kvp.Key, dataTableSchema);
					var value = SqlQueryFactory.CreateConstantValue(kvp.Value, dataType);
					SqlColumnName name = SqlQueryFactory.CreateQualifiedColumnName(kvp.Key, kvp.Key, dataType);
					SqlExpression newExpression = SqlQueryFactory.CreateEqualsExpression(
						SqlQueryFactory.CreateFunctionCall("KEYOF",
						                                   new List<SqlExpression> {name}, dataType),
						value,
						DataValueType.Bool);
					// Terms are ANDed left to right: {A: a, B: b} gives (KEYOF(A) = a) AND
					// (KEYOF(B) = b).
					expression = expression == null ? newExpression : SqlQueryFactory.CreateAndExpression(expression, newExpression, DataValueType.Bool);
				}
				return SqlQueryFactory.CreateWhereClause(expression);
			}
			return null;
		}

		/// <summary>
		/// Collects the key of the node and of each ancestor except the root, which has no Parent.
		/// For a Quarter node Q2 under Year 2020 this gives {Quarter: Q2, Year: 2020}. The root
		/// itself is rejected by the Validate call.
		/// </summary>
		static Dictionary<string, object> GetWhereDictionary(DataHierarchyNode node)
		{
			var whereDictionary = new Dictionary<string, object>();
			whereDictionary[node.MetadataNode.Value] = node.DataValue.Value;
			Robustness.Validate(node.Parent != null, "node.Parent must not be null: " + node.Text);
			DataHierarchyNode parent;
			for (parent = node.Parent; !(parent.Parent == null); parent = parent.Parent)
			{
				whereDictionary[parent.MetadataNode.Value] = parent.DataValue.Value;
			}
			return whereDictionary;
		}

		static bool IsSingleHierarchy(MutableHierarchyNode node)
		{
			// True when the node has no sub-levels and no ancestor is flagged as a hierarchy, so
			// the node itself is the one level to load.
			return node.Children.Count == 0 && !HierarchyNodeTraverser.AnyParent(node, n => n.IsHierarchy);
		}

		static DataHierarchyNode LoadLimitData(VirtualJoinViewsModel model, HierarchyNode metadataNode,
			Dictionary<string, object> whereDictionary, DataHierarchyNode parent, CancellationToken cancellation)
		{
			// A node already loaded, or restored from a saved tree without a reload flag, skips
			// the query.
			if (parent.HasMoreChildren)
				using (DataRowReader reader = ReadValues(model, metadataNode.Value, whereDictionary, cancellation))
				{
					MutableDataTableSchema schema = model.ModellingBuilder.AdapterDataSchema.DataSchema.Tables.Single();

					bool newChildrenSelected = AreNewChildrenSelected(parent);
					DataValueCursor textCursor = reader.Columns[0].Cursor, keyCursor = reader.Columns[1].Cursor;
					while (reader.MoveNext())
					{
						cancellation.ThrowIfCancellationRequested();

						// An existing child with the same key is reused, which keeps its selection
						// and subtree.
						DataHierarchyNode child = FindChild(parent, keyCursor.CurrentDataValue.ValidValue);
						if (child != null)
						{
							child.Text =
								Convert.ToString(textCursor.CurrentDataValue.ValidValue, CultureInfo.CurrentCulture);

							// Removing and re-adding moves the child to the end. Matched children
							// end up in query order after any old children the query no longer
							// returned.
							parent.Children.Remove(child);
							parent.Children.Add(child);
						}
						else if (keyCursor.CurrentDataValue.HasValidValue)
						{
							object key = keyCursor.CurrentDataValue.ValidValue;
							DataValueType dataType = GetColumnType(metadataNode.Value, schema);

							var dataHierarchyNode = new DataHierarchyNode()
                                                                 {
                                                                            DataValue = new KeyValuePair<DataValueType, object>(dataType,key),
                                                                            MetadataNode = metadataNode,
                                                                            IsSelected =
                                                                              newChildrenSelected,
                                                                            Text = textCursor.CurrentDataValue.ValidValue.ToString()

                                                                 };
								
							var node = dataHierarchyNode;
				
							parent.Children.Add(node);
							// Deeper levels are loaded lazily; the new node inherits its own
							// selection as the default for its unseen children.
							if (metadataNode.Children.Count > 0)
							{
								node.HasMoreChildren = true;
								node.IsMoreChildrenSelected = node.IsSelected;
							}
							cancellation.ThrowIfCancellationRequested();
						}
					}
				}
			// Cleared whether or not a query ran, so a second call for the same parent does
			// nothing.
			parent.HasMoreChildren = false;
			return parent;
		}

		/// <summary>
		/// Walks backward, turning flat levels [A, B, C] into the chain A &gt; B &gt; C. At i=2, C
		/// moves under B; at i=1, B (now holding C) moves under A. This leaves A as the node's only
		/// child, and lists of zero or one child are unchanged.
		/// </summary>
		static void UnflattenNode(MutableHierarchyNode node)
		{
			for (int i = node.Children.Count - 1; i > 0; i--)
			{
				MutableHierarchyNode n = node.Children[i];
				node.Children.RemoveAt(i);
				n.Parent = node.Children[i - 1];
				node.Children[i - 1].Children.Add(n);
			}
		}
	}
}
