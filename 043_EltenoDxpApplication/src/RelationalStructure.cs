using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents the structure of a RelationalDataTable/virtual join view.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	internal sealed class RelationalStructure : DocumentNode
	{
		/// <summary>
		/// Names of properties on <see cref="RelationalStructure"/>.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref = "PropertyNames" /> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The name of the result of a <see cref="RelationalStructure" />.
			/// </summary>
			public static readonly PropertyName Result = DocumentNode.PropertyNames.CreatePropertyName("Result");

			/// <summary>
			/// The name of a a property that determines if the relational table list is collapsed or not.
			/// </summary>
			public static readonly PropertyName CollapsedRelationalTableList = CreatePropertyName("CollapsedRelationalTableList");
		}

		/// <summary>
		/// Property names that are private to the Elteno packages.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref = "PrivatePropertyNames" /> class.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// The table structure.
			/// </summary>
			public static readonly PropertyName TableHierarchy = DocumentNode.PropertyNames.CreatePropertyName("TableHierarchy");

			/// <summary>
			/// The current selected tables.
			/// </summary>
			public static readonly PropertyName SelectedRelationalTableIndexes = DocumentNode.PropertyNames.CreatePropertyName("SelectedRelationalTableIndexes");
		}

		/// <summary>
		/// Represents a node in the table structure.
		/// </summary>
		[Immutable]
		internal class RelationalStructureNode
		{
			public RelationalStructureNode(int indentation, string displayName, string dataTableName, string relationPath, int numColumns)
			{
				this.indentation = indentation;
				this.displayName = displayName;
				this.dataTableName = dataTableName;
				this.relationPath = relationPath;
				this.numColumns = numColumns;
			}

			/// <summary>
			/// How much the table is intended, based on the relation distance from the root.
			/// </summary>
			public int Indentation { get { return indentation; } }
			readonly int indentation;

			/// <summary>
			/// The relational table name, possibly modified with a suffix if it corresponds to several relations.
			/// </summary>
			public string DisplayName { get { return displayName; } }
			readonly string displayName;

			/// <summary>
			/// The table name, e.g. the db table name.
			/// </summary>
			public string DataTableName { get { return dataTableName; } }
			readonly string dataTableName;

			/// <summary>
			/// The relation path, as stored in the virtual join view schema.
			/// </summary>
			public string RelationPath { get { return relationPath; } }
			readonly string relationPath;

			/// <summary>
			/// The number of columns in this table.
			/// </summary>
			public int NumColumns { get { return numColumns; } }
			readonly int numColumns;
		}

		static readonly StatelessDependencyDeclarer TableHierarchyTrigger = GetTableHierarchyTrigger;
		readonly UndoableProperty<bool> collapsedRelationalTableList;
		readonly UndoableProperty<ImmutableIndexSet> selectedRelationalTableIndexes;
		[NonSerialized] readonly RuntimeProperty<ImmutableList<RelationalStructureNode>> tableHierarchy;

		public RelationalStructure()
		{
			CreateProperty(PropertyNames.CollapsedRelationalTableList, out collapsedRelationalTableList, true);
			CreateProperty(PrivatePropertyNames.SelectedRelationalTableIndexes, out selectedRelationalTableIndexes, default(ImmutableIndexSet));
			InitRuntimeProperties(out tableHierarchy);
		}

		public RelationalStructure(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.CollapsedRelationalTableList, out collapsedRelationalTableList);
			DeserializeProperty(info, context, PrivatePropertyNames.SelectedRelationalTableIndexes, out selectedRelationalTableIndexes);
			InitRuntimeProperties(out tableHierarchy);
		}

		/// <summary>
		/// With fewer than two nodes there is only the root table and no related table, so the
		/// structure has nothing to filter or select.
		/// </summary>
		internal bool IsEmpty { get { return TableHierarchy.Count < 2; } }

		internal bool CollapsedRelationalTableList
		{
			get { return collapsedRelationalTableList.Value; }
			set { collapsedRelationalTableList.Value = value; }
		}

		internal IList<RelationalStructureNode> TableHierarchy { get { return tableHierarchy.Value; } }

		internal ImmutableIndexSet SelectedRelationalTableIndexes
		{
			get { return selectedRelationalTableIndexes.Value; }
			set
			{
				// A non-null selection must cover exactly one bit per node in TableHierarchy, so
				// indexes read back in FilterColumns and GetSelectedRelationalTableNames stay
				// within the list; null means all tables are included.
				if (value != null && (value.IndexSet == null || value.IndexSet.Capacity != TableHierarchy.Count)) { throw new ArgumentException("The value must be null or an index set with capacity equal to the number of tables in this RelationalStructure."); }
				selectedRelationalTableIndexes.Value = value;
			}
		}

		/// <summary>
		/// Returns whether all tables are considered selected.
		/// </summary>
		internal bool IncludeAllTables { get { return SelectedRelationalTableIndexes == null; } }

		/// <summary>
		/// Returns a filtered list of columns, based on the selected tables.
		/// If all tables are selected, this method is pass-through.
		/// </summary>
		internal List<DataPanelColumn> FilterColumns(List<DataPanelColumn> columns)
		{
			// Returns the same list instance, not a copy, when nothing is filtered, so callers
			// must not assume they own a new list.
			if (IsEmpty || IncludeAllTables) { return columns; }

			// A column is kept only when both its table name and relation path match a selected
			// node; root columns match the node whose RelationPath is the empty string.
			var selectedNodes = new HashSet<RelationalStructureNode>(SelectedRelationalTableIndexes.IndexSet.Select(i => TableHierarchy[i]));
			return columns.Where(c => selectedNodes.Any(node => node.DataTableName == c.TableName && node.RelationPath == c.RelationPath)).ToList();
		}

		/// <summary>
		/// Returns the display names of the tables that are currently selected. If all tables are selected, nothing is returned.
		/// </summary>
		/// <returns>a sequence of strings containing the selected tables.</returns>
		internal IEnumerable<string> GetSelectedRelationalTableNames()
		{
			if (!IsEmpty)
			{
				// With all tables included the sequence is empty rather than listing every name,
				// so an empty result here means no restriction.
				if (IncludeAllTables) { yield break; }
				foreach (int index in SelectedRelationalTableIndexes.IndexSet) { yield return TableHierarchy[index].DisplayName; }
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, collapsedRelationalTableList);
			SerializeProperty(info, context, selectedRelationalTableIndexes);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			eventManager.AddEventHandler(OnTableHierarchyChanged,
				Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.TableHierarchy));
		}

		static Trigger GetTableHierarchyTrigger(DocumentNode node)
		{
			// The hierarchy depends on the data panel's selected table, the table collection, each
			// table's name and column producer, and the access plan, so a change to any of these
			// recomputes it.
			var dataPanel = node.Context.GetAncestor<DataPanel>();
			return
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(dataPanel, DataPanel.PropertyNames.SelectedTable),
					Trigger.CreatePropertyTrigger(dataPanel.DataManager.Tables, DataTableCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(dataPanel.DataManager.Tables, typeof(Data.DataTable), Data.DataTable.PropertyNames.Name, Data.DataTable.PropertyNames.ColumnProducer),
					Trigger.CreatePropertyTrigger(dataPanel.DataManager, Data.DataManager.PropertyNames.AccessPlan));
		}


		static readonly StatelessPropertyComputer<ImmutableList<RelationalStructureNode>> TableHierarchyComputer = ComputeTableHierarchy;

		static ImmutableList<RelationalStructureNode> ComputeTableHierarchy(DocumentNode node)
		{
			var builder = new ImmutableListBuilder<RelationalStructureNode>(Array.Empty<RelationalStructureNode>());

			var dataPanel = node.Context.GetAncestor<DataPanel>();
			// When the panel includes all tables every data table contributes its own root and
			// related nodes in collection order; otherwise only the selected table does.
			foreach (var dataTable in dataPanel.IncludeAllTables ? (IEnumerable<Data.DataTable>)dataPanel.DataManager.Tables : new[] {dataPanel.SelectedTable})
			{
				var array = ComputeTableHierarchyForOneTable(dataTable).ToArray();
				// If any one table yields no nodes the whole hierarchy is empty, so a mix of
				// relational and plain tables never shows a partial structure.
				if (array.Length == 0) { return new ImmutableList<RelationalStructureNode>(Array.Empty<RelationalStructureNode>()); }
				builder.AddRange(array);
			}

			return builder.Build();
		}

		private static IEnumerable<RelationalStructureNode> ComputeTableHierarchyForOneTable(Data.DataTable dataTable)
		{
			// Only connector producers whose schema marks at least one column with an origin
			// dimension are treated as a virtual join view; anything else yields no nodes.
			if (!(dataTable.Producer is Data.Producers.IConnectorInDbColumnProducer producer)) { yield break; }
			if (!producer.TableSchema.Columns.Any(c => c.Attributes.ContainsKey("VirtualJoinView.OriginDimension"))) { yield break; }

			var modelConnection = producer.DataConnectionReference;
			var relations = modelConnection.ManagedDataConnectionLink.ExtendedDataSchema.Relations;

			// Each distinct relation path among the table's columns becomes one related-table
			// node; columns missing from the schema are skipped.
			var pathsForColumns = dataTable.Columns.Where(col => producer.TableSchema.Columns.Any(c => c.Name == col.ExternalId) && producer.TableSchema.Columns[col.ExternalId].Attributes.ContainsKey("VirtualJoinView.RelationPath")).Select(col => producer.TableSchema.Columns[col.ExternalId].Attributes["VirtualJoinView.RelationPath"]).Distinct();
			// A path is tab-separated relation names, and its last element picks the relation, so
			// for example "A\tB" gives indentation 2 and parent path ["A"]; Single throws if that
			// name matches no relation or several.
			var tablesWithInfo = pathsForColumns.Select(path => new {path, pathArray = path.Split('\t')}).Select(a => new {a, relation = relations.Single(r => r.Name == a.pathArray.Last() /* without r.LeftTable.Name == parent, to support doubled names */)}).Select(
				a =>
					new
					{
						path = a.a.path,
						indentation = a.a.pathArray.Length,
						DisplayName = a.relation.LeftTable.DisplayName,
						ForeignKeyColumns = string.Join(" & ", a.relation.ColumnPairs.Select(cp => cp.Item2.DisplayName ?? cp.Item2.Name)),
						ParentPath = a.a.pathArray.Take(a.a.pathArray.Length - 1).ToArray(),
						NumColumns = a.relation.LeftTable.Columns.Count
					});
			// Materialized so the duplicate-name count below and the loop see one fixed set of
			// anonymous objects instead of re-running the query.
			tablesWithInfo = tablesWithInfo.ToArray();

			// The root node counts only the columns without a relation path, that is, the table's
			// own columns.
			int regularColumns = dataTable.Columns.Count(col => producer.TableSchema.Columns.Any(c => c.Name == col.ExternalId) && !producer.TableSchema.Columns[col.ExternalId].Attributes.ContainsKey("VirtualJoinView.RelationPath"));
			yield return new RelationalStructureNode(0, producer.TableSchema.DisplayName, dataTable.Name, string.Empty, regularColumns);
			foreach (var table in tablesWithInfo)
			{
				var displaName = table.DisplayName;
				// Two siblings with the same display name under the same parent are told apart by
				// appending their foreign key columns, e.g. "Customer (Id & Region)".
				if (tablesWithInfo.Count(x => x.DisplayName == table.DisplayName && x.ParentPath.SequenceEqual(table.ParentPath)) > 1)
				{
					displaName += Localization.Format(" ({0})", table.ForeignKeyColumns);
				}
				yield return new RelationalStructureNode(table.indentation, displaName, dataTable.Name, table.path, table.NumColumns);
			}
		}

		static readonly StatelessDependencyDeclarer ResultTrigger = GetResultTrigger;

		static Trigger GetResultTrigger(DocumentNode node)
		{
			// Result is raised whenever either the computed hierarchy or the selection changes.
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.TableHierarchy, PrivatePropertyNames.SelectedRelationalTableIndexes);
		}

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<RelationalStructureNode>> structureResult)
		{
			CreateRuntimeProperty(PrivatePropertyNames.TableHierarchy, out structureResult, TableHierarchyTrigger, TableHierarchyComputer);
			CreateEventRelay(PropertyNames.Result, ResultTrigger);
		}

		private void OnTableHierarchyChanged(DocumentNode node, PropertyName propertyName)
		{
			// Any recomputation of the hierarchy clears the selection, which both keeps the
			// capacity rule above valid and means picks are not kept across changes.
			SelectedRelationalTableIndexes = null; //Until we have a property to remember picks, we reset by indicating all tables will be included in the result.
		}
	}
}
