using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using static Elteno.Dxp.Data.Access.Adapters.Hierarchy.CubeViewHierarchyLoader;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Contains the UI-state specific to the cube structure of the data panel.
	/// </summary>
	[Serializable]
	[PersistenceVersion(19, 0)]
	[PersistenceCompatibilityFieldRemoved(19, 0, "CollapsedMeasurePathList", typeof(bool))]
	[PersistenceCompatibilityFieldRemoved(19, 0, "CollapsedDimensionList", typeof(bool))]
	[PersistenceCompatibilityFieldRemoved(19, 0, "SelectedMeasurePathIndexes", typeof(ImmutableIndexSet))]
	[PersistenceCompatibilityFieldRemoved(19, 0, "SelectedDimensionPathIndexes", typeof(ImmutableIndexSet))]
	[PersistenceCompatibilityFieldAdded(19, 0, "SelectedMeasureGroup", typeof(ImmutableDictionary<Guid, string>))]

	internal sealed class CubeStructure : DocumentNode
	{
		#region Fields

		[NonSerialized]
		private readonly RuntimeProperty<HierarchyNode> hierarchyStructure;

		[NonSerialized]
		private readonly RuntimeProperty<HierarchyNode> searchResult;

		[NonSerialized]
		private readonly RuntimeProperty<ImmutableDictionary<String, HierarchyNode>> measureGroupMap;

		private readonly UndoableProperty<ImmutableDictionary<Guid, string>> selectedMeasureGroups;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Default constructor for persistence.
		/// </summary>
		public CubeStructure()
		{
			CreateProperty(PropertyNames.SelectedMeasureGroup, out this.selectedMeasureGroups, new ImmutableDictionary<Guid, string>());
			this.InitRuntimeProperties(out this.hierarchyStructure, out this.searchResult, out this.measureGroupMap);
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		private CubeStructure(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			var persistedVersion = GetPersistedVersion(info, context, typeof(CubeStructure));
			// Version 19 added SelectedMeasureGroup; older streams do not carry it, so it is
			// created empty.
			if (persistedVersion.GreaterThanOrEqual(19, 0))
			{
				DeserializeProperty(info, context, PropertyNames.SelectedMeasureGroup, out this.selectedMeasureGroups);
			}
			else // Older versions had no selected measure groups. Start with an empty selection.
			{
				CreateProperty(PropertyNames.SelectedMeasureGroup, out this.selectedMeasureGroups, new ImmutableDictionary<Guid, string>());
			}

			this.InitRuntimeProperties(out this.hierarchyStructure, out this.searchResult, out this.measureGroupMap);
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Contains the current state of the hierarchy structure.
		/// </summary>
		public HierarchyNode HierarchyStructure
		{
			get { return this.hierarchyStructure.Value; }
		}

		/// <summary>
		/// Contains the result of the current search pattern.
		/// </summary>
		public HierarchyNode SearchResult
		{
			get { return this.searchResult.Value; }
		}

		/// <summary>
		/// Gets the names of the different measure groups encoded in the current hierarchy structure.
		/// </summary>
		public IEnumerable<string> MeasureGroups
		{
			get { return this.measureGroupMap.Value.Keys; }
		}

		/// <summary>
		/// Contains the current state of the hierarchy structure split into the contained measure groups.
		/// </summary>
		public ImmutableDictionary<String, HierarchyNode> MeasureGroupsMap
		{
			get { return this.measureGroupMap.Value; }
		}

		/// <summary>
		/// Gets the data panel in which the mechanism is being used.
		/// </summary>
		internal DataPanel DataPanel
		{
			get { return this.Context.GetAncestor<DataPanel>(); }
		}

		#endregion Properties

		#region Public methods

		/// <summary>
		/// Gets the selected measure group for the specified table id if set.
		/// </summary>
		/// <param name="tableId">Table id.</param>
		/// <param name="selectedMeasureGroup">The selected measure group.</param>
		/// <returns>True if a measure group was selected, False otherwise.</returns>
		public Boolean TryGetSelectedMeasureGroup(Guid tableId, out string selectedMeasureGroup)
		{
			return this.selectedMeasureGroups.Value.TryGetValue(tableId, out selectedMeasureGroup);
		}

		/// <summary>
		/// Sets the measure group for the table with the specified <paramref name="tableId"/>.
		/// </summary>
		/// <param name="tableId">Table id.</param>
		/// <param name="measureGroup">The measure group to select.</param>
		public void SetSelectedMeasureGroup(Guid tableId, string measureGroup)
		{
			Transactions.ExecuteTransaction(() =>
			{
				// The stored dictionary is immutable; a copy is edited and a new instance assigned
				// so the undoable property records one change inside the transaction.
				var mutableCopy = new Dictionary<Guid, string>(this.selectedMeasureGroups.Value);
				// Indexer assignment overwrites an existing selection for the table instead of
				// throwing.
				mutableCopy[tableId] = measureGroup;
				this.selectedMeasureGroups.Value = new ImmutableDictionary<Guid, string>(mutableCopy);
			});
		}

		/// <summary>
		/// Removes the selected measure group for the table with the specified <paramref name="tableId"/>.
		/// </summary>
		/// <param name="tableId">Table id.</param>
		public void RemoveSelectedMeasureGroup(Guid tableId)
		{
			Transactions.ExecuteTransaction(() =>
			{
				var mutableCopy = new Dictionary<Guid, string>(this.selectedMeasureGroups.Value);
				// Removing an absent id is a no-op but still assigns a new dictionary.
				mutableCopy.Remove(tableId);
				this.selectedMeasureGroups.Value = new ImmutableDictionary<Guid, string>(mutableCopy);
			});
		}

		/// <summary>
		/// Tells whether the supplied table is backed by a cube hierarchy loader.
		/// </summary>
		/// <param name="table">The table that is to be investigated.</param>
		/// <returns>True if a cube hierarchy loader is available for the table, otherwise false.</returns>
		internal static bool IsCube(DataTable table)
		{
			// A null table is reported as not a cube instead of failing inside GetCubeLoader.
			return table != null && GetCubeLoader(table) != null;
		}

		/// <summary>
		/// Sets serialization data.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		/// <remarks>
		/// This method is used by the serialization framework.
		/// </remarks>
		/// <exception cref="System.Security.SecurityException" />
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Only the selected measure groups are persisted; the other three properties are
			// runtime-only and recomputed after load.
			SerializeProperty(info, context, this.selectedMeasureGroups);
		}

		#endregion Public methods

		#region Event handling

		private static Trigger GetStructureTrigger(DocumentNode node)
		{
			var structure = (CubeStructure)node;
			// Renaming a column or changing its properties alters node texts and bound ids, so the
			// structure is rebuilt.
			var colTrigger = Trigger.CreateSubTreeTrigger(structure.DataPanel.DataManager.Tables, typeof(DataColumn),
				DataColumn.PropertyNames.Name,
				DataColumn.PropertyNames.Properties);

			// Rebuilt when the selected table, the table list, any table's column list or the data
			// manager's access plan changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(structure.DataPanel, DataPanel.PropertyNames.SelectedTable),
				Trigger.CreatePropertyTrigger(structure.DataPanel.DataManager.Tables, DataTableCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(structure.DataPanel.DataManager.Tables, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(structure.DataPanel.DataManager, DataManager.PropertyNames.AccessPlan),
				colTrigger);
		}

		private static Trigger GetSearchTrigger(DocumentNode node)
		{
			var structure = (CubeStructure)node;
			var panelTrigger = Trigger.CreatePropertyTrigger(structure.DataPanel, DataPanel.PropertyNames.SearchPattern, DataPanel.PropertyNames.SelectedTable);

			var measureGroupResultHierarchy = Trigger.CreatePropertyTrigger(structure, CubeStructure.PropertyNames.SelectedMeasureGroup, CubeStructure.PropertyNames.HierarchyResult);
			return Trigger.CreateCompositeTrigger(panelTrigger, measureGroupResultHierarchy);
		}

		private static Trigger GetMeasureGroupMapTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger((CubeStructure)node, PrivatePropertyNames.HierarchyStructure);
		}

		private static readonly StatelessDependencyDeclarer StructureTrigger = GetStructureTrigger;

		private static HierarchyNode ComputeHierarchyStructure(DocumentNode node)
		{
			using (Timing.BeginBlock("CubeStructure.ComputeHierarchyStructure"))
			{
				var dataPanel = ((CubeStructure)node).DataPanel;
				var tables = new List<DataTable>();
				// When all tables are included, or none is selected, there is no single cube to
				// show, so the structure is null and dependants see null.
				if(dataPanel.IncludeAllTables || dataPanel.SelectedTable == null)
				{
					return null;
				}
				tables.Add(dataPanel.SelectedTable);
				var nodes = CubeStructure.BuildMetadataNodesFor(tables);

				// Only a single root is usable; zero matching views (no cube loader, no matching
				// virtual join view) or several give a null structure.
				if(nodes.Count == 1)
				{
					return nodes.First();
				}
				return null;
			}
		}

		private static List<HierarchyNode> BuildMetadataNodesFor(IEnumerable<DataTable> tables)
		{
			List<HierarchyNode> rootNodes = new List<HierarchyNode>();
			Dictionary<String, DataColumn> externalIdColMap = new Dictionary<String, DataColumn>();
			List<DataColumn> userCreatedColumn = new List<DataColumn>();
			foreach (DataTable table in tables)
			{
				if ((table.Producer is IConnectorInDbColumnProducer))
				{
					var loader = CubeStructure.GetCubeLoader(table);
					if (loader == null) continue;

					var virtualViewId = ((IConnectorInDbColumnProducer)table.Producer).VirtualJoinViewId;
					var dcl = table.GetDataConnection().ManagedDataConnectionLink;
					foreach (VirtualJoinView view in dcl.VirtualJoinViews)
					{
						if(virtualViewId.Equals(view.Id))
						{
							foreach(DataColumn col in table.Columns)
							{
								// A column without an external id has no counterpart in the cube
								// schema; it is collected here and appended as a top-level child
								// after binding.
								if(String.IsNullOrEmpty(col.ExternalId))
								{
									userCreatedColumn.Add(col);
								}
								else
								{
									// Add throws on a duplicate key, so two columns of one table
									// sharing an external id abort the whole build.
									externalIdColMap.Add(col.ExternalId, col);
								}
							}
							var viewableDataMetadata = dcl.GetVisibleSchema(view);
							// Loader output names leaves by external id; binding rewrites each
							// matched node's Value to the local column id, and the root's Value to
							// the table id, which ComputeSearchResult later parses back with
							// Guid.Parse.
							var node = CubeStructure.BindHierarchyNodeToDataTable(loader.Transform(viewableDataMetadata), externalIdColMap, table.Id);
							node = CubeStructure.AddUserCreatedColumns(node, userCreatedColumn);
							rootNodes.Add(HierarchyNode.CreateRoot(node));
							// The map is cleared per matching view so ids from one table never
							// bind nodes of another, but userCreatedColumn is never cleared, so
							// with several tables it accumulates across them.
							externalIdColMap.Clear();
						}
					}

				}
			}
			return rootNodes;
		}

		private static MutableHierarchyNode AddUserCreatedColumns(MutableHierarchyNode rootNode, List<DataColumn> userCreatedColumn)
		{
			List<MutableHierarchyNode> userCreatedNodes = new List<MutableHierarchyNode>(userCreatedColumn.Count);
			foreach(DataColumn col in userCreatedColumn)
			{
				MutableHierarchyNode node = new MutableHierarchyNode()
				{
					Text = col.Name,
					Value = col.Id.ToString(),
					IsFilterable = true
				};

				// Hierarchy columns get one child per level whose Value is the level expression,
				// so they can be expanded like cube hierarchies.
				if(col.IsHierarchyColumn)
				{
					var hier = col.As<HierarchyColumn>().HierarchyDefinition;
					node.IconId = Icon.Hierarchy;

					// With zero levels the node keeps IsHierarchy false even though it has the
					// hierarchy icon.
					for (int i = 0; i < hier.LevelCount; i++)
					{
						var childrenOwner = node.Children;
						MutableHierarchyNode child = new MutableHierarchyNode()
						{
							Text = hier.GetLevelDisplayName(i),
							IconId = GetHierarchyIcon(i),
							Value = hier.GetLevelExpression(i)
						};

						childrenOwner.Add(child);
						node.IsHierarchy = true;
					}
				}
				else
				{
					node.IconId = Icon.Dimension;
				}
				userCreatedNodes.Add(node);
			}
			foreach(MutableHierarchyNode n in userCreatedNodes)
			{
				rootNode.Children.Add(n);
			}
			return rootNode;
		}

		/// <summary>
		/// The parameter is a zero-based level index: 0 to 4 map to level one to five icons, and
		/// deeper levels share a generic icon.
		/// </summary>
		private static Icon GetHierarchyIcon(int levelCount)
		{
			Icon icon;
			switch (levelCount)
			{
				case 0:
					icon = Icon.HierarchyMember1;
					break;
				case 1:
					icon = Icon.HierarchyMember2;
					break;
				case 2:
					icon = Icon.HierarchyMember3;
					break;
				case 3:
					icon = Icon.HierarchyMember4;
					break;
				case 4:
					icon = Icon.HierarchyMember5;
					break;
				default:
					icon = Icon.HierarchyMember;
					break;
			}
			return icon;
		}

		private static MutableHierarchyNode BindHierarchyNodeToDataTable(HierarchyNode node, Dictionary<String, DataColumn> externalIdColMap, Guid tableId)
		{
			MutableHierarchyNode modifiedNode = HierarchyNodeTraverser.ConvertBranch(node, n =>
			{
				MutableHierarchyNode newNode = n.ShallowCopy;
				DataColumn foundCol;
				if (externalIdColMap.TryGetValue(n.Value, out foundCol))
				{
					// The local name replaces the cube caption only when the user renamed the
					// column.
					if (!foundCol.Name.EqualsOrdinal(foundCol.ExternalName))
					{
						newNode.Text = foundCol.Name;
					}
					newNode.Value = foundCol.Id.ToString();
				}
				return newNode;
			});
			modifiedNode.Value = tableId.ToString();
			return modifiedNode;
		}

		private static HierarchyNode ComputeSearchResult(DocumentNode node)
		{
			using (Timing.BeginBlock("CubeStructure.ComputeSearchResult"))
			{
				var structure = (CubeStructure)node;
				var currentSelectedTableId = structure.DataPanel.SelectedTableId;
				// Only the custom sort mode shows a cube tree; any other mode yields no search
				// result.
				if (structure.DataPanel.GetSorting(currentSelectedTableId).First != DataTableSortMode.Structure)
				{
					return null;
				}

				if (structure.HierarchyStructure == null)
				{
					return null;
				}

				// The root node's Value holds the table id written by
				// BindHierarchyNodeToDataTable; parsing it picks the measure group remembered for
				// that table.
				var rootNode = structure.GetHierarchyNode(Guid.Parse(structure.HierarchyStructure.Value));
				if (String.IsNullOrEmpty(structure.DataPanel.SearchPattern))
				{
					return rootNode;
				}

				var fixedSearchString = ExpressionParser.FixColumnSearchExpression(structure.DataPanel.SearchPattern);
				MutableHierarchyNode target;
				var foundNodes = HierarchyNodeTraverser.FindAll(fixedSearchString, rootNode, out target);

				// Keeps the branch under the search target, retaining only nodes whose Text is
				// among the found texts, then roots the copy.
				MutableHierarchyNode foundStructure = HierarchyNodeTraverser.CloneBranch(target, n => foundNodes.Contains(n.Text), n => n.CreateShallowCopy());
				return HierarchyNode.CreateRoot(foundStructure);
			}
		}

		private static ImmutableDictionary<String, HierarchyNode> ComputeMeasureGroupMap(DocumentNode node)
		{
			MutableHierarchyNode measureGroupRoot = null;
			using (Timing.BeginBlock("CubeStructure.ComputeMeasureGroupMap"))
			{
				var structure = (CubeStructure)node;

				// No groups means an empty map, so MeasureGroups is empty and every lookup in
				// GetHierarchyNode falls back to the full structure.
				if (structure.HierarchyStructure == null || structure.HierarchyStructure.Groups.Count == 0)
				{
					return new ImmutableDictionary<String, HierarchyNode>(new Dictionary<String, HierarchyNode>());
				}

				var hierarchyMap = new Dictionary<String, HierarchyNode>();
				foreach (string group in structure.HierarchyStructure.Groups)
				{
					// Copied into a local so the filter lambda captures this iteration's group
					// name.
					string measureNode = group;
					// CloneBranch fills measureGroupRoot through out with the nodes belonging to
					// this group; its return value is discarded and the out result is what gets
					// stored.
					HierarchyNode.CreateRoot(HierarchyNodeTraverser.CloneBranch(structure.HierarchyStructure, out measureGroupRoot, n => n.ShallowCopy, n => n.Groups.Contains(measureNode)));
					// Add throws if Groups lists the same name twice.
					hierarchyMap.Add(measureNode, HierarchyNode.CreateRoot(measureGroupRoot));
				}

				return new ImmutableDictionary<String, HierarchyNode>(hierarchyMap);
			}
		}

		private static readonly StatelessDependencyDeclarer SearchTrigger = GetSearchTrigger;
		private static readonly StatelessDependencyDeclarer MeasureGroupMapTrigger = GetMeasureGroupMapTrigger;
		private static readonly StatelessPropertyComputer<HierarchyNode> HierarchyComputer = ComputeHierarchyStructure;
		private static readonly StatelessPropertyComputer<HierarchyNode> SearchComputer = ComputeSearchResult;
		private static readonly StatelessPropertyComputer<ImmutableDictionary<String, HierarchyNode>> MeasureGroupMapComputer = ComputeMeasureGroupMap;

		private static CubeViewHierarchyLoader GetCubeLoader(DataTable table)
		{
			// Each link in the chain may be missing; any null means the table is not cube-backed
			// and null is returned rather than throwing.
			if (!table.IsExternal)
				return null;

			if (table.GetDataConnection() == null)
				return null;

			if (table.GetDataConnection().ManagedDataConnectionLink == null)
				return null;

			if (table.GetDataConnection().ManagedDataConnectionLink.ManagedDataSource == null)
				return null;

			if (table.GetDataConnection().ManagedDataConnectionLink.ManagedDataSource.DataSourceLink == null)
				return null;

			if (table.GetDataConnection().ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter == null)
				return null;
			return table.GetDataConnection().ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter.CreateCubeHierarchyNodeLoader();
		}

		private static Trigger GetHierarchyResultTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger((CubeStructure)node, PrivatePropertyNames.HierarchyStructure, 
				PrivatePropertyNames.SelectedColumnCategory);
		}

		/// <summary>
		/// Falls back to the full structure when no group is remembered for the table, or the
		/// remembered group no longer exists in the current map, for example after the cube
		/// changed.
		/// </summary>
		private HierarchyNode GetHierarchyNode(Guid tableId)
		{
			string selectedMeasureGroup;
			if (!TryGetSelectedMeasureGroup(tableId, out selectedMeasureGroup))
			{
				return this.HierarchyStructure;
			}
			HierarchyNode measureGroup;
			if (!this.MeasureGroupsMap.TryGetValue(selectedMeasureGroup, out measureGroup))
			{
				return this.HierarchyStructure;
			}
			return measureGroup;
		}
		#endregion Event handling

		#region Initialization

		private void InitRuntimeProperties(out RuntimeProperty<HierarchyNode> structureResult, out RuntimeProperty<HierarchyNode> searchResultProperty, out RuntimeProperty<ImmutableDictionary<String, HierarchyNode>> groupMap)
		{
			// The runtime properties are computed from triggers: the search result depends on the
			// selected measure group and the relayed HierarchyResult, the measure group map on
			// HierarchyStructure.
			CreateRuntimeProperty(PrivatePropertyNames.SearchResult, out searchResultProperty, SearchTrigger, SearchComputer);
			CreateRuntimeProperty(PrivatePropertyNames.MeasureGroupMap, out groupMap, MeasureGroupMapTrigger, MeasureGroupMapComputer);
			CreateRuntimeProperty(PrivatePropertyNames.HierarchyStructure, out structureResult, StructureTrigger, HierarchyComputer);
			// Relays HierarchyResult whenever HierarchyStructure or SelectedColumnCategory
			// changes, which in turn feeds the search trigger.
			CreateEventRelay(PropertyNames.HierarchyResult, HierarchyResultTrigger);
		}

		private static readonly StatelessDependencyDeclarer HierarchyResultTrigger = GetHierarchyResultTrigger;

		#endregion Initialization

		#region Nested classes

		/// <summary>
		/// Defines the property tree path nodes.
		/// </summary>
		internal enum PathNodeType
		{
			/// <summary>
			/// Specifies a measure group.
			/// </summary>
			MeasureGroup = 1,

			/// <summary>
			/// Specifies a dimension.
			/// </summary>
			Dimension = 2,

			/// <summary>
			/// Specifies a folder.
			/// </summary>
			Folder = 3
		}

		/// <summary>
		/// Defines the categories of columns.
		/// </summary>
		[PersistenceVersion(12, 0)]
		internal enum ColumnCategory
		{
			/// <summary>
			/// All column categories.
			/// </summary>
			All,

			/// <summary>
			/// Measure columns.
			/// </summary>
			Measures,

			/// <summary>
			/// Dimension columns.
			/// </summary>
			Dimensions
		}
		#endregion Nested classes

		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{

			/// <summary>
			/// Protect access to the instantiation of this class
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Specifies the HierarchyResult property name.
			/// </summary>
			/// <remarks>
			/// This event is relayed when the hierarchy structure or the selected column category changes.
			/// </remarks>
			public static readonly PropertyName HierarchyResult = CreatePropertyName("Result");

			/// <summary>
			/// Specifies the SearchResult property name.
			/// </summary>
			/// <remarks>
			/// This property contains the latest computed result of the search pattern.
			/// </remarks>
			public static readonly PropertyName SearchResult = CreatePropertyName("SearchResult");

			/// <summary>
			/// Specifies the SelectedMeasureGroup property name.
			/// </summary>
			public static readonly PropertyName SelectedMeasureGroup = CreatePropertyName("SelectedMeasureGroup");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Specifies the SelectedColumnCategory property name.
			/// </summary>
			public static readonly PropertyName SelectedColumnCategory = CreatePropertyName("SelectedColumnCategory");

			/// <summary>
			/// Specifies the HierarchyStructure property name.
			/// </summary>
			public static readonly PropertyName HierarchyStructure = CreatePropertyName("HierarchyStructure");

			/// <summary>
			/// Specifies the MeasureGroupMap property name.
			/// </summary>
			public static readonly PropertyName MeasureGroupMap = CreatePropertyName("MeasureGroupMap");

			/// <summary>
			/// Specifies the SearchResult property name.
			/// </summary>
			/// <remarks>
			/// This property contains the latest computed result of the search pattern.
			/// </remarks>
			public static readonly PropertyName SearchResult = CreatePropertyName("SearchResult");
		}

	}
}
