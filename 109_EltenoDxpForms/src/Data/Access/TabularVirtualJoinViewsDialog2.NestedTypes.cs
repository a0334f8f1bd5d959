/*
 * Nested helper types used by the virtual join views dialog. Three immutable result holders carry
 * either data or a DataAdapterError from adapter-related work back to the dialog.
 * SourceTablesTreeViewModel and SourceTablesTreeViewNode show the source tables as a multi-select
 * tree that is kept as a flat list of the rows now visible. The tag classes attach the builder,
 * schema, relation paths and column settings to table, column and parameter entries, and
 * PrimaryKeyStatus classifies a column's key state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Data.Access
{
	internal partial class TabularVirtualJoinViewsDialog2 : Form
	{
		/// <summary>
		/// Each constructor fills only its own pair of fields, so on the adapter path SourceTables
		/// and ViewNodes are null, and on the table path DataAdapter and AdapterError are null.
		/// </summary>
		private class ReplaceDataAdapterResult
		{
			private readonly IReadOnlyList<TableIdentifier> sourceTables;
			private readonly IEnumerable<SourceTablesTreeViewNode> viewNodes;

			private readonly DataAdapterError adapterError;

			private readonly DataAdapterViewModel dataAdapter;

			public ReplaceDataAdapterResult(DataAdapterViewModel dataAdapter, DataAdapterError adapterError)
			{
				this.dataAdapter = dataAdapter;
				this.adapterError = adapterError;
			}

			public ReplaceDataAdapterResult(IReadOnlyList<TableIdentifier> sourceTables, IEnumerable<SourceTablesTreeViewNode> viewNodes)
			{
				this.sourceTables = sourceTables;
				this.viewNodes = viewNodes;
			}

			public IReadOnlyList<TableIdentifier> SourceTables => this.sourceTables;

			public IEnumerable<SourceTablesTreeViewNode> ViewNodes => this.viewNodes;

			public DataAdapterError AdapterError => this.adapterError;

			public DataAdapterViewModel DataAdapter => this.dataAdapter;
		}

		private sealed class GetVirtualTablesResult
		{
			/// <summary>
			/// Bundles the adapter's schema call result with prompt definitions keyed by string, so
			/// both reach the caller as one value.
			/// </summary>
			public GetVirtualTablesResult(DataAdapterMethodResult<IReadOnlyList<DataTableSchema>> schemaResult, IReadOnlyDictionary<string, PromptDefinitionCollection> promptDefinitions)
			{
				SchemaResult = schemaResult;
				PromptDefinitions = promptDefinitions;
			}

			public DataAdapterMethodResult<IReadOnlyList<DataTableSchema>> SchemaResult { get; private set; }

			public IReadOnlyDictionary<string, PromptDefinitionCollection> PromptDefinitions { get; private set; }
		}

		private sealed class SourceInfoResult
		{
			/// <summary>
			/// Success is decided only by the absence of an error, and no other field is checked.
			/// </summary>
			public bool Successful => this.Error == null;

			public DataAdapterError Error { get; }

			public IReadOnlyList<TableIdentifier> TableIdentifiers { get; }

			public IEnumerable<SourceTablesTreeViewNode> ViewNodes { get; }

			public ConsolidatedAdapterCapabilities Capabilities { get; }

			public SourceInfoResult(IReadOnlyList<TableIdentifier> tableIdentifiers, IEnumerable<SourceTablesTreeViewNode> viewNodes, ConsolidatedAdapterCapabilities capabilities)
			{
				TableIdentifiers = tableIdentifiers;
				ViewNodes = viewNodes;
				Capabilities = capabilities;
			}

			/// <summary>
			/// Used for failures, and leaves TableIdentifiers, ViewNodes and Capabilities null.
			/// </summary>
			public SourceInfoResult(DataAdapterError error)
			{
				Error = error;
			}
		}

		private class SourceTablesTreeViewModel : VirtualTreeViewModel
		{
			private IEnumerable<SourceTablesTreeViewNode> rootNodes;

			public event EventHandler SelectedTablesChanged;

			/// <summary>
			/// Selected indexes point into the flattened ViewNodes list. Group header rows carry no
			/// TableIdentifier and are dropped here, so selecting a group header adds nothing to
			/// the result.
			/// </summary>
			public IEnumerable<TableIdentifier> SelectedTables => from i in base.SelectedIndexes
																			  select ((SourceTablesTreeViewNode)base.ViewNodes[i]).TableIdentifier into t
																				  where (object)t != null
																				  select t;

			/// <summary>
			/// Runs the SelectedTables query again on every read.
			/// </summary>
			public int SelectedTableCount => SelectedTables.Count();

			public SourceTablesTreeViewModel()
			{
				// rootNodes and the visible list start as the same empty list, so the tree is
				// empty until SetRootNodes is called.
				List<SourceTablesTreeViewNode> nodes = new List<SourceTablesTreeViewNode>();
				rootNodes = nodes;
				base.ViewNodes = nodes;
			}

			public static IEnumerable<SourceTablesTreeViewNode> CreateRootNodes(IEnumerable<TableIdentifier> tableIdentifiers)
			{
				// Duplicates are removed first, then tables are grouped by DisplayGroup and the
				// groups are sorted case-insensitively using the current culture.
				List<IGrouping<string, TableIdentifier>> list = tableIdentifiers.Distinct()
																					 .GroupBy((TableIdentifier ti) => ti.DisplayGroup)
																					 .OrderBy((IGrouping<string, TableIdentifier> g) => g.Key, StringComparer.CurrentCultureIgnoreCase)
																					 .ToList();
				if (list.Count == 0)
				{
					return new List<SourceTablesTreeViewNode>();
				}
				// Table rows use image 5 when the table supports a custom definition, otherwise
				// image 1. Group headers use image 0.
				Func<TableIdentifier, int> getImageIndex = (TableIdentifier ti) => ti.SupportsCustomDefinition ? 5 : 1;
				// If every table falls in one unnamed group, the tables are returned flat at level
				// 0 with no header. For example, tables B and a with empty groups become rows a
				// then B.
				if (list.Count == 1 && string.IsNullOrEmpty(list[0].Key))
				{
					return list[0].OrderBy((TableIdentifier ti) => ti.DisplayName, StringComparer.CurrentCultureIgnoreCase)
							  .Select((TableIdentifier ti) => new SourceTablesTreeViewNode(ti.DisplayName, 0, ti, null, getImageIndex(ti))).ToList();
				}
				// With named or multiple groups, each group becomes an expanded level-0 header
				// whose level-1 children are its tables sorted by name. Groups "HR" and "Sales"
				// give rows HR, its tables, Sales, its tables.
				List<SourceTablesTreeViewNode> result = new List<SourceTablesTreeViewNode>();
				foreach (IGrouping<string, TableIdentifier> group in list)
				{
					List<SourceTablesTreeViewNode> children = group.OrderBy((TableIdentifier ti) => ti.DisplayName, StringComparer.CurrentCultureIgnoreCase)
																					.Select((TableIdentifier ti) => new SourceTablesTreeViewNode(ti.DisplayName, 1, ti, null, getImageIndex(ti))).ToList();
					result.Add(new SourceTablesTreeViewNode(group.Key, 0, null, children, 0)
					{
						IsExpanded = true
					});
				}
				return result;
			}

			/// <summary>
			/// Replaces the whole tree and rebuilds the visible rows at once. Any index held from
			/// before the call may now point to another row.
			/// </summary>
			public void SetRootNodes(IEnumerable<SourceTablesTreeViewNode> nodes)
			{
				rootNodes = nodes;
				UpdateViewNodes();
			}

			protected override bool IsMultiSelectCore()
			{
				return true;
			}

			protected override void OnSelectionChangedCore()
			{
				OnSelectedTablesChanged();
			}

			/// <summary>
			/// The index refers to the flattened visible list. After the rebuild, the indexes of
			/// every row below this one shift, because the children are no longer listed.
			/// </summary>
			protected override void CollapseCore(int index)
			{
				base.ViewNodes[index].IsExpanded = false;
				UpdateViewNodes();
			}

			protected override void ExpandCore(int index)
			{
				base.ViewNodes[index].IsExpanded = true;
				UpdateViewNodes();
			}

			private void UpdateViewNodes()
			{
				// Flattens the roots in pre-order and includes only descendants of expanded nodes.
				// This list is what the indexes used by selection, expand and collapse refer to.
				base.ViewNodes = (from rootNode in rootNodes
										from node in rootNode.EnumerateNodeAndVisibleDescendants()
										select node).ToList();
			}

			private void OnSelectedTablesChanged()
			{
				this.SelectedTablesChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private class SourceTablesTreeViewNode : VirtualTreeViewNode
		{
			private readonly IReadOnlyList<SourceTablesTreeViewNode> children;

			/// <summary>
			/// Group header nodes are built with a null tag, so this is null for them.
			/// </summary>
			public TableIdentifier TableIdentifier => (TableIdentifier)base.Tag;

			public SourceTablesTreeViewNode(string text, int level, TableIdentifier tableIdentifier, IReadOnlyList<SourceTablesTreeViewNode> children, int imageIndex)
			{
				this.children = children;
				base.Text = text;
				base.TooltipText = text;
				base.Level = level;
				// Only nodes given a child list report HasChildren. Table rows pass null.
				base.HasChildren = children != null;
				base.Tag = tableIdentifier;
				base.ImageIndex = imageIndex;
			}

			/// <summary>
			/// Yields this node, then the visible subtree of each child in order, but only while
			/// this node is expanded. Collapsed nodes hide all their descendants.
			/// </summary>
			public IEnumerable<SourceTablesTreeViewNode> EnumerateNodeAndVisibleDescendants()
			{
				yield return this;
				if (!base.IsExpanded)
				{
					yield break;
				}
				foreach (SourceTablesTreeViewNode node in children.SelectMany((SourceTablesTreeViewNode child) => child.EnumerateNodeAndVisibleDescendants()))
				{
					yield return node;
				}
			}
		}

		private sealed class VirtualTableTag
		{
			private readonly DataTableSchema baseTableSchema;

			private readonly VirtualJoinViewBuilder virtualJoinViewBuilder;

			private readonly List<VirtualJoinViewRelationPath> relationPaths;

			public DataTableSchema BaseTableSchema => this.baseTableSchema;

			public VirtualJoinViewBuilder VirtualJoinViewBuilder => this.virtualJoinViewBuilder;

			public IReadOnlyList<VirtualJoinViewRelationPath> RelationPaths => this.relationPaths;

			/// <summary>
			/// A path with no relation names stands for the base table itself. The tag counts as a
			/// root when any of its paths is such a path.
			/// </summary>
			public bool IsRootNode => RelationPaths.Any((VirtualJoinViewRelationPath rp) => !rp.RelationNames.Any());

			public VirtualTableTag(DataTableSchema baseTableSchema, VirtualJoinViewBuilder builder, IEnumerable<MutableVirtualJoinViewRelationPath> mutableRelationPaths)
			{
				this.baseTableSchema = baseTableSchema;
				virtualJoinViewBuilder = builder;
				relationPaths = new List<VirtualJoinViewRelationPath>();
				foreach (MutableVirtualJoinViewRelationPath mutableRelationPath in mutableRelationPaths)
				{
					// Each mutable path is converted with AsImmutable when the tag is built, and
					// the tag keeps that converted form.
					relationPaths.Add(mutableRelationPath.AsImmutable());
				}
			}

			/// <summary>
			/// Tag with a builder only. With no paths, IsRootNode is false, and BaseTableSchema is
			/// null.
			/// </summary>
			public VirtualTableTag(VirtualJoinViewBuilder builder)
			{
				baseTableSchema = null;
				virtualJoinViewBuilder = builder;
				relationPaths = new List<VirtualJoinViewRelationPath>();
			}
		}

		private sealed class VirtualColumnTag
		{
			private readonly VirtualJoinViewBuilder virtualJoinViewBuilder;

			private readonly DataColumnSchema sourceColumn;

			private readonly IReadOnlyList<string> relationPath;

			private readonly string externalName;

			private readonly bool isHierarchy;

			private readonly PrimaryKeyStatus primaryKeyStatus;

			private readonly DataValueType currentDataType;

			private readonly MutablePromptDefinition promptDefinition;

			public VirtualJoinViewBuilder VirtualJoinViewBuilder => this.virtualJoinViewBuilder;

			public DataColumnSchema SourceColumn => this.sourceColumn;

			public IReadOnlyList<string> RelationPath => this.relationPath;

			public string ExternalName => this.externalName;

			public bool IsHierarchy => this.isHierarchy;

			public PrimaryKeyStatus PrimaryKeyStatus => this.primaryKeyStatus;

			public DataValueType CurrentDataType => this.currentDataType;

			public MutablePromptDefinition PromptDefinition => this.promptDefinition;

			public bool IsFromRelationPath(IEnumerable<string> relationNames)
			{
				// Compares element by element, so order matters: a path of X then Y does not match
				// one of Y then X.
				return RelationPath.SequenceEqual(relationNames);
			}

			public VirtualColumnTag(VirtualJoinViewBuilder virtualJoinViewBuilder, DataColumnSchema sourceColumn, IReadOnlyList<string> relationPath, string externalName, bool isHierarchy, PrimaryKeyStatus primaryKeyStatus, DataValueType currentDataType, MutablePromptDefinition promptDefinition)
			{
				this.virtualJoinViewBuilder = virtualJoinViewBuilder;
				this.sourceColumn = sourceColumn;
				this.relationPath = relationPath;
				this.externalName = externalName;
				this.isHierarchy = isHierarchy;
				this.primaryKeyStatus = primaryKeyStatus;
				this.currentDataType = currentDataType;
				this.promptDefinition = promptDefinition;
			}
		}

		private sealed class ParameterTag
		{
			private readonly bool hasPrompt;

			public bool HasPrompt => this.hasPrompt;

			public ParameterTag(bool hasPrompt)
			{
				this.hasPrompt = hasPrompt;
			}
		}

		private enum PrimaryKeyStatus
		{
			None,
			AdapterPrimaryKey,
			CustomPrimaryKey,
			ColumnHidden,
			ColumnMissing
		}
	}
}
