/*
 * Keeps a check-box tree filter's state as undoable document properties: which nodes are checked,
 * which are expanded, the search settings and the height settings. From that state it derives four
 * cached runtime values: the rows it lets through, the nodes other filters leave, the search
 * result and the flat list of visible nodes. Each value is rebuilt by a static computer when its
 * declared trigger fires. Initialize and Update send settings to the client script, Read serves
 * pages of items and the search-level menu, and Modify applies batches of client actions. Two
 * recursive cursor walks build the text descriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using log4net;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// The check box hierarchy filter has a collection of nodes, displayed as check boxes in a
	/// tree view.
	/// </summary>
	/// <seealso cref="ICheckBoxHierarchyFilter"/>
	[ToolContext]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityFieldAdded(21, 0, "IncludeAllNode", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(21, 0, "TriStateEnabled", typeof(bool))]
	[Serializable]
	[ApiVersion("2.0")]
	public sealed class CheckBoxHierarchyFilter : HierarchyFilter, ICheckBoxHierarchyFilter
	{
		/// <summary>
		/// Defaults for new filters and for Reset; the deserialization path uses false instead of
		/// the two visibility and height defaults for documents older than major version 14.
		/// </summary>
		internal const bool DefaultFixedHeight = true;
		internal const int DefaultHeight = 15;
		internal const bool DefaultSearchAllLevels = true;
		internal const bool DefaultSearchFieldVisible = true;
		internal const int DefaultSearchLevel = 0;
		internal const bool DefaultIncludeAllNode = false;
		internal const bool DefaultTriStateEnabled = false;
		// Keep in sync with client
		private const int ItemHeight = 20;
		/// <summary>
		/// Entry limits for the text descriptions: the clipboard text when the full text is not
		/// asked for, the filtering panel text, and the comma-joined print and export text.
		/// </summary>
		private const int MaxEntryCountInDataObjectTextData = 40;
		private const int MaxEntryCountInFilteringDescription = 20;
		private const int MaxEntryCountInFilteringDescriptionPrintAndExport = 20;
		/// <summary>
		/// Most items sent to the client in non-fixed-height mode; GetClientHeightCore reserves
		/// room for one row more than this.
		/// </summary>
		private const int MaxItemCount = 1000;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(CheckBoxHierarchyFilter));

		/// <summary>
		/// Root of the check-state tree; IsNodeChecked on it returns true, false or null, and null
		/// is shown to the client as a tri-state box that counts as checked.
		/// </summary>
		private readonly UndoableProperty<HierarchyFilterCheckStateNode> checkState;
		/// <summary>
		/// Created as a read-only property, so the collection object itself is never replaced;
		/// Expand, Collapse, Clear and Add change its contents instead.
		/// </summary>
		private readonly ExpandedHierarchyNodeCollection expandedNodes;

		/// <summary>
		/// Runtime properties are not serialized; they are created again by InitRuntimeProperties
		/// in both constructors and recomputed on demand.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Selection> filteredRows;

		private readonly UndoableProperty<bool> hasFixedHeight;
		private readonly UndoableProperty<int> height;
		private readonly UndoableProperty<bool> includeAllNode;

		[NonSerialized]
		private readonly RuntimeProperty<IndexSet> nodeIndexesFilteredByOthers;

		private readonly UndoableProperty<bool> searchAllLevels;
		private readonly UndoableProperty<string> searchExpression;
		private readonly UndoableProperty<bool> searchFieldVisible;
		private readonly UndoableProperty<int> searchLevel;

		[NonSerialized]
		private readonly RuntimeProperty<HierarchyFilterSearchResult> searchResult;

		/// <summary>
		/// Holds this filter while HasFixedHeight is false and null while it is true, so the client
		/// height trigger can follow the view trigger only in non-fixed mode.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<CheckBoxHierarchyFilter> selfReferenceSetInNonFixedMode;
		private readonly UndoableProperty<bool> triStateEnabled;

		[NonSerialized]
		private readonly RuntimeProperty<HierarchyFilterView> view;

		/// <summary>
		/// The static computers and dependency declarers are shared by every instance and bound to
		/// the four runtime properties in InitRuntimeProperties; each receives the document node
		/// and casts it back to this class.
		/// </summary>
		private static readonly StatelessPropertyComputer<Selection> FilteredRowsCompute =
			new StatelessPropertyComputer<Selection>(ComputeFilteredRows);

		/// <summary>
		/// Reference trigger used for FilteredRows: it refires when the referenced column changes
		/// its hierarchy implementation or its table is renamed.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DataColumn> FilteredRowsReferenceTrigger =
			new ReferenceTriggerDeclarer<DataColumn>(GetFilteredRowsReferenceTrigger);

		private static readonly StatelessDependencyDeclarer FilteredRowsTrigger =
			new StatelessDependencyDeclarer(GetFilteredRowsTrigger);

		/// <summary>
		/// The two reference triggers follow whichever column DataColumnReference points to,
		/// watching its hierarchy implementation or its partial-hierarchy property respectively.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DataColumn> HierarchyReferenceTrigger =
			new ReferenceTriggerDeclarer<DataColumn>(GetHierarchyReferenceTrigger);

		private static readonly ReferenceTriggerDeclarer<DataColumn> PartialHierarchyReferenceTrigger =
			new ReferenceTriggerDeclarer<DataColumn>(GetPartialHierarchyReferenceTrigger);

		private static readonly StatelessPropertyComputer<IndexSet> NodeIndexesFilteredByOthersCompute =
			new StatelessPropertyComputer<IndexSet>(ComputeNodeIndexesFilteredByOthers);

		private static readonly StatelessDependencyDeclarer NodeIndexesFilteredByOthersTrigger =
			new StatelessDependencyDeclarer(GetNodeIndexesFilteredByOthersTrigger);

		private static readonly StatelessPropertyComputer<HierarchyFilterSearchResult> SearchResultComputer =
			new StatelessPropertyComputer<HierarchyFilterSearchResult>(ComputeSearchResult);

		private static readonly StatelessDependencyDeclarer SearchResultTrigger =
			new StatelessDependencyDeclarer(GetSearchResultTriggerStatic);

		private static readonly StatelessPropertyComputer<HierarchyFilterView> ViewNodesComputer =
			new StatelessPropertyComputer<HierarchyFilterView>(ComputeViewNodes);

		private static readonly StatelessDependencyDeclarer ViewNodesTrigger =
			new StatelessDependencyDeclarer(GetViewNodesTrigger);

		/// <summary>
		/// Creates the filter for a column with every stored property at its default, except
		/// IncludeAllNode and TriStateEnabled, which come from the caller. The runtime properties
		/// are registered after the stored properties they are computed from.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal CheckBoxHierarchyFilter(DataColumn dataColumn, bool triStateEnabled, bool includeAllNode) :
			base(dataColumn)
		{
			CreateReadOnlyProperty(PrivatePropertyNames.ExpandedNodes, new ExpandedHierarchyNodeCollection(),
			                       out expandedNodes);
			CreateProperty(PropertyNames.SearchExpression, out searchExpression, string.Empty);
			CreateProperty(PropertyNames.SearchAllLevels, out searchAllLevels, DefaultSearchAllLevels);
			CreateProperty(PropertyNames.SearchLevel, out searchLevel, DefaultSearchLevel);
			CreateProperty(PropertyNames.SearchFieldVisible, out searchFieldVisible, DefaultSearchFieldVisible);
			CreateProperty(PropertyNames.IncludeAllNode, out this.includeAllNode, includeAllNode);
			CreateProperty(PropertyNames.TriStateEnabled, out this.triStateEnabled, triStateEnabled);
			CreateProperty(PropertyNames.Height, out height, DefaultHeight);
			CreateProperty(PropertyNames.HasFixedHeight, out hasFixedHeight, DefaultFixedHeight);
			CreateProperty(PropertyNames.SelfReferenceSetInNonFixedMode, out selfReferenceSetInNonFixedMode,
			               default(CheckBoxHierarchyFilter));
			CreateProperty(PropertyNames.CheckState, out checkState, new HierarchyFilterCheckStateNode(false));
			InitRuntimeProperties(out filteredRows, out nodeIndexesFilteredByOthers, out view, out searchResult);
		}

		/// <summary>
		/// Serialization constructor. Each property is either read from the stream or created with
		/// a default, depending on the persisted major version, so every field is assigned exactly
		/// once before InitRuntimeProperties runs.
		/// </summary>
		private CheckBoxHierarchyFilter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpandedNodes, out expandedNodes);

			// The version is read once and tested against three thresholds (14, 8 and 21); the
			// checks are independent, so a very old document can match all three.
			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof (CheckBoxHierarchyFilter));
			if (persistedVersion.MajorVersion < 14)
			{
				// Before major version 14 the check state was stored as a collection of unchecked
				// nodes under "UncheckedNodes". It is read here and converted later.
				UncheckedHierarchyNodeCollection uncheckedNodes;

				CreateProperty(PropertyNames.SearchExpression, out searchExpression, string.Empty);
				CreateProperty(PropertyNames.SearchAllLevels, out searchAllLevels, DefaultSearchAllLevels);
				CreateProperty(PropertyNames.SearchLevel, out searchLevel, DefaultSearchLevel);
				// Old documents get false for SearchFieldVisible and HasFixedHeight, not the
				// current defaults of true.
				CreateProperty(PropertyNames.SearchFieldVisible, out searchFieldVisible, false);
				CreateProperty(PropertyNames.Height, out height, DefaultHeight);
				CreateProperty(PropertyNames.HasFixedHeight, out hasFixedHeight, false);
				CreateProperty(PropertyNames.SelfReferenceSetInNonFixedMode, out selfReferenceSetInNonFixedMode,
				               default(CheckBoxHierarchyFilter));
				CreateProperty(PropertyNames.CheckState, out checkState, new HierarchyFilterCheckStateNode(false));

				uncheckedNodes = (UncheckedHierarchyNodeCollection) info.GetValue("UncheckedNodes",
				                                                                  typeof (UncheckedHierarchyNodeCollection));
				// The conversion into CheckState is deferred to a post-deserialization callback;
				// by then the rest of the graph has been deserialized. The lambda captures the
				// local collection.
				DeserializationContext.AddPostDeserializationCallback(context, () => CheckState.SetCheckStateFromUncheckedNodes(uncheckedNodes));
				// Marks the filter so ResolveCompatibility registers CompatibilityCallbackPre140,
				// which sets the self reference to match the restored HasFixedHeight.
				AddCompatibilityItem(context, "pre_14_0", true);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.SearchExpression, out searchExpression);
				DeserializeProperty(info, context, PropertyNames.SearchAllLevels, out searchAllLevels);
				DeserializeProperty(info, context, PropertyNames.SearchLevel, out searchLevel);
				DeserializeProperty(info, context, PropertyNames.SearchFieldVisible, out searchFieldVisible);
				DeserializeProperty(info, context, PropertyNames.Height, out height);
				DeserializeProperty(info, context, PropertyNames.HasFixedHeight, out hasFixedHeight);
				DeserializeProperty(info, context, PropertyNames.SelfReferenceSetInNonFixedMode,
				                    out selfReferenceSetInNonFixedMode);
				DeserializeProperty(info, context, PropertyNames.CheckState, out checkState);
			}

			// Add compatibility item for Elteno 8.0
			if (persistedVersion.MajorVersion < 8)
			{
				// Marks the filter so ResolveCompatibility registers CompatibilityCallback, which
				// removes stored unchecked nodes whose key types no longer match the hierarchy
				// levels.
				AddCompatibilityItem(context, "pre_8_0", true);
			}

			// IncludeAllNode and TriStateEnabled were added in version 21, as the class attributes
			// declare; older streams lack them, so both get the false defaults.
			if (persistedVersion.MajorVersion < 21)
			{
				CreateProperty(PropertyNames.IncludeAllNode, out includeAllNode, DefaultIncludeAllNode);
				CreateProperty(PropertyNames.TriStateEnabled, out triStateEnabled, DefaultTriStateEnabled);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.IncludeAllNode, out includeAllNode);
				DeserializeProperty(info, context, PropertyNames.TriStateEnabled, out triStateEnabled);
			}

			InitRuntimeProperties(out filteredRows, out nodeIndexesFilteredByOthers, out view, out searchResult);
		}

		#region Public

		// Properties

		/// <summary>
		/// Gets or sets a flag indicating whether the filter has a fixed height or an automatic, app
		/// dependent height.
		/// </summary>
		[ApiVersion("6.5.0")]
		public bool HasFixedHeight
		{
			get { return hasFixedHeight.Value; }
			set
			{
				// The flag and the self reference are changed in one transaction, so observers
				// never see a fixed-height flag paired with a stale self reference.
				Transactions.ExecuteTransaction(() =>
				{
					hasFixedHeight.Value = value;
					UpdateSelfReference();
				});
			}
		}

		/// <summary>
		/// Gets or sets the height of the filter in pixels. Ignored if <see cref="HasFixedHeight"/>
		/// is <c>False</c>.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if given value is less than 1.</exception>
		[ApiVersion("6.5.0")]
		public int Height
		{
			get { return height.Value; }
			set
			{
				// Zero or any negative value throws; the stored value is the number of rows, which
				// GetClientHeightCore multiplies by ItemHeight.
				Robustness.ValidateArgumentRange("value", 1, int.MaxValue, value);
				height.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the flag that indicates whether the search should include all levels in the hierarchy or not.
		/// </summary>
		/// <seealso cref="SearchLevel"/>
		[ApiVersion("6.5.0")]
		public bool SearchAllLevels
		{
			get { return searchAllLevels.Value; }
			set { searchAllLevels.Value = value; }
		}

		/// <summary>
		/// Gets or sets the expression to use when displaying values in the filter.
		/// </summary>
		/// <exception cref="ArgumentNullException"> Thrown if given value is null.</exception>
		[ApiVersion("6.5.0")]
		public string SearchExpression
		{
			get { return searchExpression.Value; }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				searchExpression.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets a flag indicating whether the search field of the filter should be visible or
		/// not.
		/// </summary>
		[ApiVersion("6.5.0")]
		public bool SearchFieldVisible
		{
			get { return searchFieldVisible.Value; }
			set { searchFieldVisible.Value = value; }
		}

		internal bool ShowSearchField
		{
			// A partial hierarchy never shows the search field, whatever SearchFieldVisible says.
			get { return !IsPartialHierarchy && SearchFieldVisible; }
		}

		/// <summary>
		/// Gets or sets the level in the hierarchy at which to perform the search.
		/// Applying a value greater than the number of hierarchy levels will result in no search result.
		/// This value is only applied if <see cref = "SearchAllLevels" /> is false.
		/// </summary>
		/// <seealso cref="SearchAllLevels"/>
		[ApiVersion("6.5.0")]
		public int SearchLevel
		{
			get { return searchLevel.Value; }
			set { searchLevel.Value = value; }
		}

		/// <summary>
		/// Gets the type identifier of the class.
		/// </summary>
		[ApiVersion("2.0")]
		public override TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.CheckBoxHierarchyFilter; }
		}

		/// <summary>
		/// The selection this filter contributes is the FilteredRows runtime property, recomputed
		/// from the check state by ComputeFilteredRows.
		/// </summary>
		internal override Selection FilterSelection
		{
			get { return filteredRows.Value; }
		}

		internal override bool IncludeInBookmarkWhenNotModified
		{
			// True when any search setting differs from what Reset restores. For example,
			// SearchLevel 2 makes it true even while SearchAllLevels is true.
			get { return !string.IsNullOrEmpty(SearchExpression) || !SearchAllLevels || SearchLevel != 0; }
		}

		internal override bool ModifiedSymbols
		{
			// Delegated to the check-state tree.
			get { return CheckState.ModifiedSymbols; }
		}

		internal IndexSet NodeIndexesFilteredByOthers
		{
			get { return nodeIndexesFilteredByOthers.Value; }
		}

		internal HierarchyFilterSearchResult SearchResult
		{
			get { return searchResult.Value; }
		}

		internal bool HasSearchResult
		{
			// A partial hierarchy never reports a search result, so ComputeViewNodes falls back to
			// the expansion-based tree even when a search expression is set.
			get { return !IsPartialHierarchy && SearchResult != null; }
		}

		internal HierarchyFilterView View
		{
			get { return view.Value; }
		}

		private bool IsStreaming
		{
			get
			{
				// Without a column there is no table, so the filter is not treated as streaming.
				if (DataColumnReference == null)
				{
					return false;
				}
				return DataColumnReference.GetAncestor<DataTable>().IsContinuousStreaming;
			}
		}

		HierarchyFilterCheckStateNode ICheckBoxHierarchyFilter.CheckState
		{
			get { return CheckState; }
			set
			{
				// The supplied tree is pruned in place of paths absent from the current hierarchy
				// before it is stored, so the caller's object is changed too.
				value.RemoveNodesNotInHierarchy(HierarchyColumnImpl);
				CheckState = value;
			}
		}

		private HierarchyFilterCheckStateNode CheckState
		{
			get { return checkState.Value; }
			set { checkState.Value = value; }
		}

		Dictionary<DistinctDataValue, ExpandedHierarchyNode> ICheckBoxHierarchyFilter.ExpandedNodes
		{
			get
			{
				// Returns a pruned clone copied into a plain dictionary, so callers can change the
				// result without touching the stored expansion state.
				ExpandedHierarchyNodeCollection clone = expandedNodes.Clone();
				clone.RemoveNodesNotInHierarchy(HierarchyColumnImpl);
				return new Dictionary<DistinctDataValue, ExpandedHierarchyNode>(clone);
			}
			set
			{
				// Replaces the contents instead of the collection object, which is a read-only
				// property; entries not present in the hierarchy are dropped after copying.
				expandedNodes.Clear();
				foreach (KeyValuePair<DistinctDataValue, ExpandedHierarchyNode> keyValuePair in value)
				{
					expandedNodes.Add(keyValuePair.Key, keyValuePair.Value);
				}
				expandedNodes.RemoveNodesNotInHierarchy(HierarchyColumnImpl);
			}
		}

		// Public methods

		/// <summary>
		/// Check the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to check.</param>
		[ApiVersion("2.0")]
		public void Check(params DistinctDataValue[] nodePath)
		{
			// The params overloads copy the array into a list and forward to the list overloads.
			Check(new List<DistinctDataValue>(nodePath));
		}

		/// <summary>
		/// Check the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to check.</param>
		[ApiVersion("2.0")]
		public void Check(List<DistinctDataValue> nodePath)
		{
			// The path is walked from depth 0; the check-state tree change runs inside a
			// transaction.
			Transactions.ExecuteTransaction(() =>
			                                CheckState.Check(nodePath, 0));
		}

		/// <summary>
		/// Checks all nodes.
		/// </summary>
		[ApiVersion("2.0")]
		public void CheckAllNodes()
		{
			Transactions.ExecuteTransaction(() =>
			                                CheckState.CheckSubTree());
		}

		/// <summary>
		/// Collapses the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to collapse. Empty paths aren't allowed.</param>
		/// <exception cref="ArgumentException">Thrown if given path is empty.</exception>
		[ApiVersion("2.0")]
		public void Collapse(params DistinctDataValue[] nodePath)
		{
			Collapse(new List<DistinctDataValue>(nodePath));
		}

		/// <summary>
		/// Collapses the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to collapse. Empty paths aren't allowed.</param>
		/// <exception cref="ArgumentException">Thrown if given path is empty.</exception>
		[ApiVersion("2.0")]
		public void Collapse(List<DistinctDataValue> nodePath)
		{
            // The empty-path check runs before the transaction starts, so nothing is changed when
            // it throws.
            if (nodePath.Count == 0)
            {
                throw new ArgumentException("Empty paths are invalid.");
            }

            Transactions.ExecuteTransaction(() =>
                expandedNodes.Collapse(nodePath, 0));
        }

		/// <summary>
		/// Expands the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to expand. Must not be empty.</param>
		/// <exception cref="ArgumentException">Thrown if given path is empty.</exception>
		[ApiVersion("2.0")]
		public void Expand(params DistinctDataValue[] nodePath)
		{
			Expand(new List<DistinctDataValue>(nodePath));
		}

		/// <summary>
		/// Expands the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to expand. Must not be empty.</param>
		/// <exception cref="ArgumentException">Thrown if given path is empty.</exception>
		[ApiVersion("2.0")]
		public void Expand(List<DistinctDataValue> nodePath)
		{
			if (nodePath.Count == 0)
			{
				throw new ArgumentException("Empty paths are invalid.");
			}

			Transactions.ExecuteTransaction(() =>
				expandedNodes.Expand(nodePath, 0));
		}

		/// <summary>
		/// Gets the check state of the node given by the path.
		/// If the path cannot be resolved <c>true</c> is returned.
		/// </summary>
		/// <param name="nodePath"> The path of the node to get check state for.</param>
		/// <returns>
		/// <c>True</c> if the node exists and is checked or the node doesn't exist; <c>false</c> otherwise.
		/// </returns>
		[ApiVersion("2.0")]
		public bool IsChecked(params DistinctDataValue[] nodePath)
		{
			return IsChecked(new List<DistinctDataValue>(nodePath));
		}

		/// <summary>
		/// Gets the check state of the node given by the path.
		/// If the path cannot be resolved <c>true</c> is returned.
		/// </summary>
		/// <param name="nodePath"> The path of the node to get check state for.</param>
		/// <returns>
		/// <c>True</c> if the node exists and is checked or the node doesn't exist; <c>false</c> otherwise.
		/// </returns>
		[ApiVersion("2.0")]
		public bool IsChecked(List<DistinctDataValue> nodePath)
		{
			// A null result covers both a path that cannot be resolved and a mixed node; both are
			// reported as checked, matching the IsChecked flag that CreateItemSettings sends to
			// the client.
			bool? isChecked = IsNodeChecked(nodePath);
			return !isChecked.HasValue || isChecked.Value;
		}

		/// <summary>
		/// Returns whether the node given by the path is expanded.
		/// </summary>
		/// <param name="nodePath"> The path of the node to check. Empty paths aren't allowed.</param>
		/// <returns> <c>true</c> if the node is expanded</returns>
		/// <exception cref="ArgumentException">Thrown if given path is empty.</exception>
		[ApiVersion("2.0")]
		public bool IsExpanded(params DistinctDataValue[] nodePath)
		{
			return IsExpanded(new List<DistinctDataValue>(nodePath));
		}

		/// <summary>
		/// Returns whether the node given by the path is expanded.
		/// </summary>
		/// <param name="nodePath"> The path of the node to check. Empty paths aren't allowed.</param>
		/// <returns> <c>true</c> if the node is expanded</returns>
		/// <exception cref="ArgumentException">Thrown if given path is empty.</exception>
		[ApiVersion("2.0")]
		public bool IsExpanded(List<DistinctDataValue> nodePath)
		{
			if (nodePath.Count == 0)
			{
				throw new ArgumentException("Empty paths are invalid.");
			}
			return expandedNodes.IsExpanded(nodePath, 0);
		}

		/// <summary>
		/// Resets the filter to the initial state where all nodes are checked and the search field is empty.
		/// </summary>
		[ApiVersion("2.0")]
		public override void Reset()
		{
			// Restores check state and search settings in one transaction; expansion, height and
			// visibility settings are left as they are.
			Transactions.ExecuteTransaction(() =>
			                                {
			                                	CheckState.Reset();
			                                	SearchExpression = string.Empty;
			                                	SearchAllLevels = DefaultSearchAllLevels;
			                                	SearchLevel = DefaultSearchLevel;
			                                });
		}

        /// <summary>
		/// Convert the filter into a list of its constituent entries
		/// </summary>
		/// <returns> A text describing the settings of the filter.</returns>
		[ApiVersion("2.0")]
        public override string ToString()
		{
			// Uses no entry limit. Sub-hierarchies that are still missing are collected but no
			// fetch is queued, so they appear as placeholder lines.
			List<HierarchyNodeId> missingSubHierarchies = new List<HierarchyNodeId>();
			return GetFilteringDescription(true, int.MaxValue, missingSubHierarchies);
		}

		/// <summary>
		/// Uncheck the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to uncheck.</param>
		[ApiVersion("2.0")]
		public void UnCheck(params DistinctDataValue[] nodePath)
		{
			UnCheck(new List<DistinctDataValue>(nodePath));
		}

		/// <summary>
		/// Uncheck the node with the given path.
		/// The path should go from the root to a leaf node.
		/// If the path does not exist, nothing will happen.
		/// </summary>
		/// <param name="nodePath"> The path of the node to uncheck.</param>
		[ApiVersion("2.0")]
		public void UnCheck(List<DistinctDataValue> nodePath)
		{
			Transactions.ExecuteTransaction(() =>
			                                CheckState.Uncheck(nodePath, 0));
		}

		/// <summary>
		/// Unchecks all nodes.
		/// </summary>
		[ApiVersion("2.0")]
		public void UncheckAllNodes()
		{
			Transactions.ExecuteTransaction(() =>
			                                CheckState.UncheckSubTree());
		}

		/// <summary>
		/// Returns one data type per hierarchy level, in level order; a hierarchy with no levels
		/// gives an empty array.
		/// </summary>
		DataType[] ICheckBoxHierarchyFilter.GetDataTypesForAllLevels()
		{
			IDataHierarchyMetaData metaData = HierarchyColumnImpl.MetaData;
			DataType[] data = new DataType[metaData.LevelCount];
			for (int i = 0; i < metaData.LevelCount; i++)
			{
				data[i] = metaData.GetLevelDataType(i);
			}
			return data;
		}

		#endregion

		#region Internal non API

		/// <summary>
		/// Collects the filtering schemes into a set first, so a scheme shared by several pages is
		/// visited once. Then, in a single document transaction, every check-box hierarchy filter
		/// in those schemes loads its missing parts.
		/// </summary>
		internal static void EnsureValidFilteringDescriptionsOfPartialCheckBoxHierarchies(Document document,
		                                                                                  IList<Page> withinPages)
		{
			var filteringSchemes = new HashSet<FilteringScheme>();
			foreach (Page page in withinPages)
			{
				filteringSchemes.Add(page.FilterPanel.FilteringSchemeReference);
			}

			document.Transactions.ExecuteTransaction(() =>
			                                         {
			                                         	foreach (FilteringScheme filteringScheme in filteringSchemes)
			                                         	{
			                                         		foreach (FilterCollection filterCollection in filteringScheme)
			                                         		{
			                                         			foreach (Filter filter in filterCollection)
			                                         			{
			                                         				CheckBoxHierarchyFilter checkBoxHierarchyFilter =
			                                         					filter.FilterBase as CheckBoxHierarchyFilter;
			                                         				if (checkBoxHierarchyFilter != null)
			                                         				{
			                                         					checkBoxHierarchyFilter.EnsureFilteringDescriptionIsComplete();
			                                         				}
			                                         			}
			                                         		}
			                                         	}
			                                         });
		}

		/// <summary>
		/// @exclude from documentation.
		/// </summary>
		/// <param name="value"> the CubePages value. </param>
		/// <returns> true if null or empty string (empty and null is the same value from CubePages) </returns>
		[DoNotUseOutsideAssembly]
		internal static bool IsValueNullValueFromCube(object value)
		{
			// A null and an empty string are both treated as the null value; any non-string
			// object, including numbers, is not.
			if (value == null)
		    {
				return true;
			}

			string stringValue = value as string;
			if (stringValue != null)
		    {
				return string.IsNullOrEmpty(stringValue);
			}

			return false;
		}

		[DoNotUseOutsideAssembly]
		internal static bool ShouldNodeBeExcluded(bool includeNullValuesInFilter, object currentNodeValue)
		{
			// When the table's capabilities include null values in the filter, no node is
			// excluded; otherwise nodes whose key is null or empty are excluded.
			if (includeNullValuesInFilter)
			{
				return false;
			}
			return IsValueNullValueFromCube(currentNodeValue);
		}

		internal void ApplySearchResult(HierarchyFilterSearchResult searchResult, bool uncheck, bool negateSearchResult)
		{
			// uncheck chooses between checking and unchecking the matched nodes, and
			// negateSearchResult applies that change to the nodes outside the search result.
			Transactions.ExecuteTransaction(() =>
			                                CheckState.ApplySearchResult(searchResult.Root, uncheck, negateSearchResult));
		}

		internal void ApplyToNegatedPath(IList<DistinctDataValue> nodePath, bool uncheck)
		{
			// Applies the change through the check-state tree from depth 0 inside a transaction.
			Transactions.ExecuteTransaction(() =>
			                                CheckState.ApplyToNegatedPath(nodePath, uncheck, 0));
		}

		/// <summary>
		/// Resolves one client node id to its key path. It returns false with a null path when the
		/// JSON is not a valid id, or when the id has no path in the mapping.
		/// </summary>
		internal bool TryTranslateToPath(JsonBundle nodeIdBundle, out List<DistinctDataValue> path)
		{
			HierarchyNodeId nodeId;
			if (!HierarchyNodeId.TryConvertFromJson(nodeIdBundle, out nodeId))
			{
				path = null;
				return false;
			}
			HashSet<HierarchyNodeId> nodeIds = new HashSet<HierarchyNodeId>{ nodeId };

			return HierarchyColumnImpl.BuildNodeIdToPathMapping(nodeIds).TryGetValue(nodeId, out path);
		}

		#endregion

		#region Filter non API

		internal override string CreateDataObjectTextData(bool includeFilteringText, bool includeFullFilteringText)
		{
			List<HierarchyNodeId> missingSubHierarchies = new List<HierarchyNodeId>();
			// Clipboard text is limited to 40 entries unless the full text is requested.
			return GetFilteringDescription(includeFilteringText,
			                               includeFullFilteringText ? int.MaxValue : MaxEntryCountInDataObjectTextData,
			                               missingSubHierarchies);
		}

		internal void DeselectNegatedSearchResultWithProgress(HierarchyFilterSearchResult searchResult)
		{
			// The four Select/Deselect wrappers differ only in the progress texts and the two
			// flags passed to ApplySearchResult; a cancel raised through the progress service ends
			// the call silently.
			ProgressService progressService = Context.GetService<ProgressService>();
			try
			{
				progressService.ExecuteWithProgress(Resources.HierarchyFilterSearchDeselectOtherValueProgressTitle,
				                                    Resources.HierarchyFilterSearchDeselectOtherValueProgressDescription,
				                                    () => ApplySearchResult(searchResult, true, true));
			}
			catch (CanceledException)
			{
				// Ignored
			}
		}

		internal void DeselectSearchResultWithProgress(HierarchyFilterSearchResult searchResult)
		{
			ProgressService progressService = Context.GetService<ProgressService>();
			try
			{
				progressService.ExecuteWithProgress(Resources.HierarchyFilterSearchDeselectProgressTitle,
				                                    Resources.HierarchyFilterSearchDeselectProgressDescription,
				                                    () => ApplySearchResult(searchResult, true, false));
			}
			catch (CanceledException)
			{
				// Ignored
			}
		}

		internal Trigger GetCheckStateTrigger()
		{
			// Fires when CheckState is replaced, when items are added to or removed from any
			// check-state collection below this filter, and when any node's
			// IsCheckStateDifferentFromParent flag changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.CheckState),
				Trigger.CreateSubTreeTrigger(this, typeof (HierarchyFilterCheckStateNodeCollection),
				                             HierarchyFilterCheckStateNodeCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(this, typeof (HierarchyFilterCheckStateNode),
				                             HierarchyFilterCheckStateNode.PropertyNames.IsCheckStateDifferentFromParent));
		}

		internal override int GetClientHeightCore()
		{
			// Example: fixed height 15 with the search field shown gives 20*15 + 24 + 6 = 330
			// pixels. Non-fixed with 5000 view nodes uses min(1001, 5000) = 1001 rows, so 20020 +
			// 24 + 6 = 20050 pixels.
			int numberOfRows = HasFixedHeight ? Height : Math.Min(MaxItemCount + 1,View.ViewNodes.Count);
			int searchFieldHeight = ShowSearchField ? 24 : 0;
			return ItemHeight * numberOfRows + searchFieldHeight + 6;
		}

		internal override Trigger GetClientHeightTriggerCore()
		{
			// Follows whichever column the filter references and fires when that column's source
			// changes.
			var dataColumnTrigger =
				Trigger.CreateMutablePropertyTrigger<DataColumn>(
					this, PropertyNames.DataColumnReference,
						dataColumn => Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.Source));

			// The view trigger is reached only through the self reference, which is null while
			// HasFixedHeight is true, so view changes affect the height only in non-fixed mode.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.Height, PropertyNames.SearchFieldVisible),
				Trigger.CreateMutablePropertyTrigger<CheckBoxHierarchyFilter>(this, PropertyNames.SelfReferenceSetInNonFixedMode,
				                                     GetViewTriggerWithNoRuntimePropertyDependencyStatic),
				dataColumnTrigger);
		}

		internal Trigger GetExpansionStateTrigger()
		{
			// Fires when items are added to or removed from any expanded-node collection, or when
			// any node's Expanded flag changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(
					this, typeof (ExpandedHierarchyNodeCollection), ExpandedHierarchyNodeCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(
					this, typeof (ExpandedHierarchyNode), ExpandedHierarchyNode.PropertyNames.Expanded));
		}

		internal override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			// nothing to subscribe to, just return a dummy handle
			return new DummyStreamingSubscriptionHandle();
		}

		internal override Trigger GetAdditionalDescriptionTrigger()
		{
			// The additional description never changes on its own.
			return Trigger.NeverTrigger;
		}

		internal override string GetFilteringDescription()
		{
			// Always fetch 20 entries else the bodies in the filtering/data panel will cause a lot of transactions.
			List<HierarchyNodeId> missingSubHierarchies = new List<HierarchyNodeId>();
			// Missing sub-hierarchies found during the walk are queued for background fetching
			// after the text is built, so a later call can show their values instead of
			// placeholders.
			string description = GetFilteringDescription(true, MaxEntryCountInFilteringDescription, missingSubHierarchies);
			HierarchyColumnImpl.EnqueueJobsToFetchMissingSubHierarchies(missingSubHierarchies);
			return description;
		}

		internal override string GetFilteringDescriptionForPrintAndExport()
		{
			List<HierarchyNodeId> missingSubHierarchies = new List<HierarchyNodeId>();
			// The missing sub-hierarchies collected here are not fetched;
			// EnsureFilteringDescriptionIsComplete runs the same walk and does fetch them.
			return GetFilteringDescriptionForPrintAndExport(MaxEntryCountInFilteringDescriptionPrintAndExport, missingSubHierarchies);
		}

		internal void EnsureFilteringDescriptionIsComplete()
		{
			// Only partial hierarchies load sub-hierarchies on demand; a full hierarchy has
			// nothing to fetch.
			if (!IsPartialHierarchy)
		    {
				return;
			}

			// Each pass rebuilds the print description and fetches only the first missing
			// sub-hierarchy on the application thread, because that fetch can reveal further
			// missing children. The loop ends when a pass finds none.
			while (true)
			{
				List<HierarchyNodeId> missingSubHierarchies = new List<HierarchyNodeId>();
				GetFilteringDescriptionForPrintAndExport(MaxEntryCountInFilteringDescriptionPrintAndExport, missingSubHierarchies);
				if (missingSubHierarchies.Count == 0)
				{
					break;
				}
				HierarchyColumnImpl.FetchMissingSubHierarchiesOnApplicationThread(missingSubHierarchies[0]);
			}
		}

		internal IndexSet GetNodeIndeces(IList<DistinctDataValue> nodePath)
		{
			// Starts at the roots and, for each key in the path, finds the matching node among the
			// current siblings and descends to its children. The result is the child set of the
			// last node in the path; an empty path returns the roots.
			var nodeIndexes = CxxDataHierarchy.Roots;
			foreach (DistinctDataValue checkStateNodeKey in nodePath)
			{
				bool found = false;
				int checkStateNodeIndex = -1;
				// Each index is paired with the next key from the enumerator, so GetNodeKeys must
				// yield one key per index in the same order.
				using (IEnumerator<object> enumerator = CxxDataHierarchy.GetNodeKeys(nodeIndexes).GetEnumerator())
				{
					foreach (int nodeIndex in nodeIndexes)
					{
						enumerator.MoveNext();
						DistinctDataValue key = new DistinctDataValue(enumerator.Current);
						if (key.Equals(checkStateNodeKey))
						{
							found = true;
							checkStateNodeIndex = nodeIndex;
							break;
						}
					}
				}
				if (!found)
				{
					// A key missing at any depth aborts the whole lookup instead of returning a
					// partial result.
					throw new InvalidOperationException("Path not found in hierarchy");
				}
				nodeIndexes = CxxDataHierarchy.GetChildren(checkStateNodeIndex);
			}
			return nodeIndexes;
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<object> GetNodeValues(IndexSet nodeIndexes)
		{
			// Keys come back in the order of the given index set.
			return CxxDataHierarchy.GetNodeKeys(nodeIndexes);
		}

		internal override Trigger GetUpdateTrigger()
		{
			// Client updates are needed when any of these stored or runtime properties change,
			// when the check state changes, or when anything the visible tree depends on changes.
			Trigger filterTrigger = Trigger.CreatePropertyTrigger(this,
			                                                      PropertyNames.NodeIndexesFilteredByOthers,
			                                                      PropertyNames.SearchFieldVisible,
			                                                      PropertyNames.SearchExpression,
			                                                      PropertyNames.SearchAllLevels,
			                                                      PropertyNames.SearchLevel,
			                                                      PropertyNames.TriStateEnabled,
			                                                      PropertyNames.IncludeAllNode);
			Trigger checkStateTrigger = GetCheckStateTrigger();
			// Uses the search inputs instead of the SearchResult runtime property, so subscribing
			// does not depend on that property's own computation.
			Trigger viewTrigger = GetViewTriggerWithNoRuntimePropertyDependency();
			return Trigger.CreateCompositeTrigger(filterTrigger, checkStateTrigger, viewTrigger);
		}

		internal override void Initialize(StringBuilder scriptBuilder, string id, RenderPurpose renderPurpose, long token)
		{
			// The first render always sends client generation 0, together with the full settings
			// bundle.
			base.Initialize(scriptBuilder, id, renderPurpose, token);
			JsonBundle settings = CreateSettings(0);
			scriptBuilder.AppendFormat("Elteno.Filters.CheckBoxHierarchyFilter.create('{0}', {1});", id,
			                           JsonSerializer.Serialize(settings));
		}

		internal bool? IsNodeChecked(List<DistinctDataValue> nodePath)
		{
			// Returns null for a mixed node, and for a path the check-state tree cannot resolve.
			return CheckState.IsNodeChecked(nodePath, 0);
		}

		internal override bool Modify(string arguments, FilterViewContext viewContext)
		{
			// The first pass only collects node ids from check and expand actions, so a single
			// BuildNodeIdToPathMapping call resolves every path in the batch. The second pass then
			// applies the actions in the order they arrived.
			JsonBundle[] actions = JsonSerializer.Deserialize<JsonBundle[]>(arguments);

			HashSet<HierarchyNodeId> nodeIds = new HashSet<HierarchyNodeId>();
			foreach (JsonBundle action in actions)
			{
				string name = action.GetString("action", null);
				if (StringComparer.Ordinal.Equals("SetCheckState", name) 
					|| StringComparer.Ordinal.Equals("ToggleExpand", name))
				{
					HierarchyNodeId nodeId;
					if (HierarchyNodeId.TryConvertFromJson(action.GetBundle("nodeId"), out nodeId))
					{
						nodeIds.Add(nodeId);
					}
				}
			}
			
			Dictionary<HierarchyNodeId, List<DistinctDataValue>> nodeIdToPathMapping = HierarchyColumnImpl.BuildNodeIdToPathMapping(nodeIds);

			// Actions are matched by ordinal name. Unknown names are ignored, and ids that cannot
			// be parsed or mapped to a path are skipped without error.
			foreach (JsonBundle action in actions)
			{
				string name = action.GetString("action", null);
				
				//Handle SearchExpression before the other methods so the client knows that searching is done before for example expanding nodes
				if (StringComparer.Ordinal.Equals("SearchExpression", name))
				{
					SearchExpression = action.GetString("expression", null);
				}
				
				if (StringComparer.Ordinal.Equals("SetCheckState", name))
				{
					HierarchyNodeId nodeId;
					if (HierarchyNodeId.TryConvertFromJson(action.GetBundle("nodeId"), out nodeId))
					{
						List<DistinctDataValue> path;
						if (nodeIdToPathMapping.TryGetValue(nodeId, out path))
						{
							bool isChecked = action.GetBool("checked", false);
							// Check and UnCheck receive a copy of the mapped path, so the list in
							// the mapping is not handed over to the check-state tree.
							Transactions.ExecuteTransaction(() =>
							                                {
																if (isChecked)
																{
																	Check(path.ToList());
																}
																else
																{
																	UnCheck(path.ToList());
																}
							                                });
						}
					}
				}
				if (StringComparer.Ordinal.Equals("ToggleExpand", name))
				{
					HierarchyNodeId nodeId;
					if (HierarchyNodeId.TryConvertFromJson(action.GetBundle("nodeId"), out nodeId))
					{
						List<DistinctDataValue> path;
						if (nodeIdToPathMapping.TryGetValue(nodeId, out path))
						{
							// The state is read and toggled inside one transaction, so the expand
							// or collapse depends on the state at the time of this action.
							Transactions.ExecuteTransaction(() =>
															{
																if (IsExpanded(path))
																{
																	Collapse(path);
																}
																else
																{
																	Expand(path);
																}
															});
						}
					}
				}

				if (StringComparer.Ordinal.Equals("Retry", name))
				{
					// Retry only applies to partial hierarchies; the node is marked as retrying
					// and its sub-hierarchy is queued for fetching again.
					if (IsPartialHierarchy)
				    {
						HierarchyNodeId nodeId;
						if (HierarchyNodeId.TryConvertFromJson(action.GetBundle("nodeId"), out nodeId))
						{
							HierarchyColumnImpl.MarkNodeAsRetryingAndEnqueueJobToFetchMissingSubHierarchies(nodeId);
						}
					}
				}

				if (StringComparer.Ordinal.Equals("SetSearchSettings", name))
				{
					string tag = action.GetString("tag", null);
					// The tags are the ones GetSearchSettingsMenu sends. "All" switches to all
					// levels and resets the level to 0; a numeric tag selects that single level;
					// any other tag changes nothing.
					if (tag.Equals("All"))
					{
						Transactions.ExecuteTransaction(() =>
						                                {
						                                	SearchAllLevels = true;
						                                	SearchLevel = 0;
						                                });
					}
					else
					{
						int level;
						if (int.TryParse(tag, out level))
						{
							Transactions.ExecuteTransaction(() =>
							                                {
							                                	SearchAllLevels = false;
							                                	SearchLevel = level;
							                                });
						}
					}
				}
			}
			// The result is true whether or not any action was applied.
			return true;
		}

		internal override JsonBundle Read(string arguments, FilterViewContext viewContext, Snapshot<FilterBase> otherSnapshot,
		                                  Action<bool> invalidCallback)
		{
			JsonBundle argumentsBundle = JsonBundle.Deserialize(arguments);
			if (StringComparer.Ordinal.Equals("GetInitialVisibleValues", argumentsBundle.GetString("method", null)))
			{
				// Missing bounds default to 0, which requests only the first item.
				int low = argumentsBundle.GetInt("low", 0);
				int high = argumentsBundle.GetInt("high", 0);
				// The view is read once, so the missing-part fetch and the items both come from
				// the same computed snapshot.
				HierarchyFilterView viewCopy = View;
				
				HierarchyColumnImpl.EnqueueJobsToFetchMissingSubHierarchies(viewCopy.MissingSubHierarchies);
				
				ChunkedList<HierarchyFilterViewNode> viewNodes = viewCopy.ViewNodes;

				// When the requested window runs past the end, it is shifted back without going
				// below 0. Example: 50 nodes with low 45 and high 60 gives an adjustment of
				// min(45, 11) = 11, so items 34 to 49 are returned. With low 5 and high 60 the
				// adjustment is 5, and the loop stops at item 49.
				if (high >= viewNodes.Count)
				{
					int adjustment = Math.Min(low, (high - viewNodes.Count + 1));
					low -= adjustment;
					high -= adjustment;
				}
				
				List<JsonBundle> settings = new List<JsonBundle>();
				for (int i = low; i < viewNodes.Count && i <= high; i++)
				{
					HierarchyFilterViewNode viewNode = viewNodes[i];
					settings.Add(CreateItemSettings(viewNode, this));
				}
				// TopIndex reports the possibly shifted start, so the client can place the
				// returned items.
				return new JsonBundle
				{
					{"TotalVisibleValues", viewNodes.Count},
					{"TopIndex", low},
					{"Items", settings.ToArray()},
					{"TriStateEnabled", TriStateEnabled}
				};
			}
			// Unlike the initial request, this one neither shifts the window nor queues missing
			// sub-hierarchies; a window past the end simply returns fewer items.
			if (StringComparer.Ordinal.Equals("GetVisibleValues", argumentsBundle.GetString("method", null)))
			{
				List<JsonBundle> settings = new List<JsonBundle>();
				int low = argumentsBundle.GetInt("low", 0);
				int high = argumentsBundle.GetInt("high", 0);
				ChunkedList<HierarchyFilterViewNode> viewNodes = View.ViewNodes;
				for (int i = low; i < viewNodes.Count && i <= high; i++)
				{
					HierarchyFilterViewNode viewNode = viewNodes[i];
					settings.Add(CreateItemSettings(viewNode, this));
				}
				return new JsonBundle
				{
					{"TopIndex", low},
					{"Items", settings.ToArray()},
					{"TriStateEnabled", TriStateEnabled}
				};
			}
			if (StringComparer.Ordinal.Equals("GetSearchSettingsMenu", argumentsBundle.GetString("method", null)))
			{
				List<JsonBundle> items = new List<JsonBundle>();
				// The menu has the "All" entry followed by one entry per level. Exactly one entry
				// is checked, as long as SearchLevel lies within the level range.
				JsonBundle all = new JsonBundle
				{
					{"text", Resources.HierachyFilterSearchLevelAll},
					{"enabled", true},
					{"checked", SearchAllLevels},
					{"tag", "All"}
				};
				items.Add(all);
				IDataHierarchyMetaData metaData = HierarchyColumnImpl.MetaData;
				for (int level = 0; level < metaData.LevelCount; level++)
				{
					string header = metaData.GetLevelDisplayName(level);
					JsonBundle item = new JsonBundle
					{
						{"text", header},
						{"enabled", true},
						{"checked", !SearchAllLevels && SearchLevel == level},
						{"tag", level.ToString(CultureInfo.InvariantCulture)}
					};
					items.Add(item);
				}
				return new JsonBundle().Add("items", items.ToArray());
			}
			return base.Read(arguments, viewContext, otherSnapshot, invalidCallback);
		}

		[DoNotUseOutsideAssembly]
		internal void RemoveUncheckedNodesWithWrongType()
		{
			bool warningLogged = false;
			// The check needs a column and a modifiable filter; otherwise nothing is removed.
			if (DataColumnReference != null && CanBeModified)
			{
				warningLogged = RemoveUncheckedNodesWithWrongType(CheckState.Children, 0, false);
			}
			// A true result means check state was stored deeper than the hierarchy has levels, so
			// all check state below the root is discarded, not just the bad entries.
			if (warningLogged)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.WarnFormat("Node path and levels in {0} doesn't match, removing unchecked nodes.", CxxDataHierarchy.Name);
				}
				CheckState.Children.Clear();
			}
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// Each compatibility marker set during deserialization adds its own configure
			// callback.
			if (compatibilityItems.Get(this, "pre_8_0") != null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, CompatibilityCallback);
			}
			if (compatibilityItems.Get(this, "pre_14_0") != null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, CompatibilityCallbackPre140);
			}
		}

		internal void SelectNegatedSearchResultWithProgress(HierarchyFilterSearchResult searchResult)
		{
			ProgressService progressService = Context.GetService<ProgressService>();
			try
			{
				progressService.ExecuteWithProgress(Resources.HierarchyFilterSearchSelectOtherValueProgressTitle,
				                                    Resources.HierarchyFilterSearchSelectOtherValueProgressDescription,
				                                    () => ApplySearchResult(searchResult, false, true));
			}
			catch (CanceledException)
			{
				// Ignored
			}
		}

		internal void SelectSearchResultWithProgress(HierarchyFilterSearchResult searchResult)
		{
			ProgressService progressService = Context.GetService<ProgressService>();
			try
			{
				progressService.ExecuteWithProgress(Resources.HierarchyFilterSearchSelectProgressTitle,
				                                    Resources.HierarchyFilterSearchSelectProgressDescription,
				                                    () => ApplySearchResult(searchResult, false, false));
			}
			catch (CanceledException)
			{
				// Ignored
			}
		}

		internal override void Update(StringBuilder scriptBuilder, string id, UrlGenerator urlGenerator, int clientGeneration, long token, bool isStreaming)
		{
			base.Update(scriptBuilder, id, urlGenerator, clientGeneration, token, isStreaming);
			JsonBundle settings = CreateSettings(clientGeneration);
			scriptBuilder.AppendFormat("Elteno.Filters.CheckBoxHierarchyFilter.update('{0}', {1});", id,
			                           JsonSerializer.Serialize(settings));
		}

		#endregion

		#region DocumentNode

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, checkState);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpandedNodes, expandedNodes);
			SerializeProperty(info, context, searchExpression);
			SerializeProperty(info, context, searchLevel);
			SerializeProperty(info, context, searchAllLevels);
			SerializeProperty(info, context, searchFieldVisible);
			SerializeProperty(info, context, height);
			SerializeProperty(info, context, hasFixedHeight);
			SerializeProperty(info, context, selfReferenceSetInNonFixedMode);
			SerializeProperty(info, context, includeAllNode);
			SerializeProperty(info, context, triStateEnabled);
		}

		/// <summary>
		/// Verifies that the filter is in a valid state given its configuration.
		/// </summary>
		protected override void OnConfigure()
		{
			if (DataColumnReference == null || !DataColumnReference.IsValid)
			{
				return;
			}
			RemoveNodesNotInHierarchy();
			base.OnConfigure();
		}

		#endregion

		#region Helpers

		private static void CompatibilityCallback(CompatibilityItemCollection compatibilityItems, DocumentNode node)
		{
			((CheckBoxHierarchyFilter) node).RemoveUncheckedNodesWithWrongType();
		}

		private static void CompatibilityCallbackPre140(CompatibilityItemCollection compatibilityItems, DocumentNode node)
		{
			((CheckBoxHierarchyFilter) node).UpdateSelfReference();
		}

		private static Selection ComputeFilteredRows(DocumentNode node)
		{
			CheckBoxHierarchyFilter filter = (CheckBoxHierarchyFilter) node;
			IHierarchyColumnImpl hierarchyColumnImpl = filter.HierarchyColumnImpl;
			// Without valid metadata the filter lets every row through.
			if (!hierarchyColumnImpl.MetaData.IsValid)
			{
				return Selection.CreateFull();
			}

			DataTable dataTable = filter.DataColumnReference.Context.GetAncestor<DataTable>();
			// Rows are computed from the check-state tree against the table that owns the
			// referenced column.
			return filter.CheckState.ComputeFilteredRows(dataTable, hierarchyColumnImpl);
		}

		private static IndexSet ComputeNodeIndexesFilteredByOthers(DocumentNode node)
		{
			var filter = (CheckBoxHierarchyFilter) node;
			var cxxDataHierarchy = filter.CxxDataHierarchy;
			// An invalid hierarchy, an external table or a missing filter collection all give a
			// set with every node index marked, which CreateItemSettings reports as
			// FilteredByOthers for every node.
			if (!cxxDataHierarchy.IsValid)
			{
				return new IndexSet(filter.CxxDataHierarchy.NodeCount, true);
			}
			var dataTable = filter.DataColumnReference.Context.GetAncestor<DataTable>();
			var filterCollection = filter.FilterCollection;
			if (dataTable.IsExternal || filterCollection == null)
			{
				return new IndexSet(filter.CxxDataHierarchy.NodeCount, true);
			}

			// The rows left by the other filters are looked up under this filter's name, which is
			// why GetNodeIndexesFilteredByOthersTrigger also watches the name. They are then
			// mapped to hierarchy nodes.
			string name = filter.Context.GetAncestor<Filter>().Name;
			IndexSet filteredByOthers = filterCollection.FilteredByOthers[name].GetIndexSet(dataTable);


			return cxxDataHierarchy.GetNodesForRows(filteredByOthers);
		}

		private static HierarchyFilterSearchResult ComputeSearchResult(DocumentNode node)
		{
			CheckBoxHierarchyFilter filter = (CheckBoxHierarchyFilter) node;
			bool searchAllLevels = filter.SearchAllLevels;
			int searchLevel = filter.SearchLevel;
			string searchExpression = filter.SearchExpression;
			// The search runs over the whole hierarchy with the current settings and the table's
			// null-value capability.
			return HierarchyFilterSearcher.Search(filter.CxxDataHierarchy, searchExpression, searchAllLevels, searchLevel,
								    filter.IncludeNullValuesInFilter);
		}

		internal bool IsPartialHierarchy
		{
			get { return HierarchyColumnImpl.IsPartialHierarchy; }
		}

		private bool IncludeNullValuesInFilter
		{
			get
			{
				// Read from the capabilities of the table that owns the referenced column.
				DataTable dataTable = DataColumnReference.Context.GetAncestor<DataTable>();
				return dataTable.Capabilites.IncludeNullValuesInHierarchyFilter;
			}
		}

		internal bool IncludeAllNode
		{
			get { return includeAllNode.Value; }
			set { includeAllNode.Value = value; }
		}

		internal bool TriStateEnabled
		{
			get { return triStateEnabled.Value; }
			set { triStateEnabled.Value = value; }
		}

		private static HierarchyFilterView ComputeViewNodes(DocumentNode node)
		{
			var filter = (CheckBoxHierarchyFilter) node;
			IHierarchyColumnImpl hierarchyColumnImpl = filter.HierarchyColumnImpl;

			// Without valid metadata the view is empty.
			if (!hierarchyColumnImpl.MetaData.IsValid)
			{
				return new HierarchyFilterView();
			}

			IHierarchyCursorBuilder hierarchyCursorBuilder = hierarchyColumnImpl.CreateHierarchyCursorBuilder();
			IHierarchyNodeCursor<string> formattedValueCursor = hierarchyCursorBuilder.CreateFormatted();
			IHierarchyNodeCursorBase keyCursor = hierarchyCursorBuilder.CreateKeys();

			HierarchyFilterView hierarchyFilterView;
			// The cursor is disposed before the view is returned, so the view must not depend on
			// it afterwards.
			using (IHierarchyCursor hierarchyCursor = hierarchyCursorBuilder.Build())
			{
				if (filter.HasSearchResult)
				{
					HierarchyFilterSearchResult searchResult = filter.SearchResult;
					var viewNodes = new ChunkedList<HierarchyFilterViewNode>();
					// With a search result, the visible nodes follow the search tree, using the
					// expansion state to decide which matches show children.
					filter.expandedNodes.AddViewNodesFromSearch(hierarchyCursor, formattedValueCursor, keyCursor, filter.IncludeNullValuesInFilter, filter.IncludeAllNode, searchResult.Root, viewNodes);
					hierarchyFilterView = new HierarchyFilterView(viewNodes);
				}
				else
				{
					// Without a search result, the view is built from a copy of the expansion
					// state, so CreateView does not work on the live collection.
					var expandedNodesCopy = new Dictionary<DistinctDataValue, ExpandedHierarchyNode>(filter.expandedNodes);
					hierarchyFilterView = ExpandedHierarchyNodeCollection.CreateView(hierarchyCursor, formattedValueCursor, keyCursor, filter.IncludeNullValuesInFilter, filter.IncludeAllNode, expandedNodesCopy);
				}
			}

			return hierarchyFilterView;
		}
		
		private static JsonBundle CreateItemSettings(HierarchyFilterViewNode viewNode, CheckBoxHierarchyFilter filter)
		{
			// A null check state becomes a checked box with IsTriState set; true or false is sent
			// as it is with IsTriState false.
			bool? isNodeChecked = filter.IsNodeChecked(viewNode.NodePath.ToList());
			JsonBundle itemSettings = new JsonBundle();
			itemSettings["NodeId"] = viewNode.NodeId.CreateJsonBundle();
			itemSettings["Text"] = viewNode.FormattedValue;
			itemSettings["IsChecked"] = isNodeChecked ?? true;
			itemSettings["IsTriState"] = !isNodeChecked.HasValue ;
			itemSettings["IsLeaf"] = viewNode.HierarchyFilterViewNodeType == HierarchyFilterViewNodeType.Leaf;
			itemSettings["IsInProgress"] = viewNode.IsInProgress;
			itemSettings["IsExpanded"] = viewNode.IsExpanded;
			itemSettings["NodeMatchesSearch"] = viewNode.NodeMatchesSearch;
			// A node without an index (NodeIndex -1) is always reported as filtered by others; any
			// other node uses its bit in NodeIndexesFilteredByOthers.
			itemSettings["FilteredByOthers"] = (viewNode.NodeIndex == -1) || filter.NodeIndexesFilteredByOthers[viewNode.NodeIndex];
			itemSettings["Level"] = viewNode.Level;
			ViewHandleError viewHandleError = viewNode.Error;
			// Error details are sent only for nodes that carry an error.
			if (viewHandleError != null)
			{
				JsonBundle errorData = new JsonBundle();
				errorData["ShortDisplayMessage"] = viewHandleError.GetShortDisplayMessage();
				errorData["ErrorDetails"] = viewHandleError.GetErrorDetails();
				itemSettings["Error"] = errorData;
			}
			return itemSettings;
		}

		private static Trigger GetFilteredRowsReferenceTrigger(DataColumn dataColumn)
		{
			// Fires when the column's table is renamed or when the column's hierarchy
			// implementation changes.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(dataColumn.Context.GetAncestor<DataTable>(), DataTable.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.ImplementationHierarchy));
		}

		private static Trigger GetFilteredRowsTrigger(DocumentNode node)
		{
			CheckBoxHierarchyFilter filter = (CheckBoxHierarchyFilter) node;
			Trigger checkStateTrigger = filter.GetCheckStateTrigger();
			// Filtered rows depend on the check state and on the referenced column's table and
			// hierarchy.
			return Trigger.CreateCompositeTrigger(
				checkStateTrigger,
				Trigger.CreateMutablePropertyTrigger(filter, PropertyNames.DataColumnReference,
				                                     FilteredRowsReferenceTrigger));
		}

		private static Trigger GetHierarchyReferenceTrigger(DataColumn dataColumn)
		{
			return Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.ImplementationHierarchy);
		}

		private static Trigger GetPartialHierarchyReferenceTrigger(DataColumn dataColumn)
		{
			return Trigger.CreatePropertyTrigger(dataColumn, DataColumn.PropertyNames.PartialHierarchy);
		}

		private static Trigger GetNodeIndexesFilteredByOthersTrigger(DocumentNode node)
		{
			CheckBoxHierarchyFilter filter = (CheckBoxHierarchyFilter) node;
			// Without a filter collection there is no filtered-by-others value to watch, so that
			// part never fires.
			Trigger documentFilteredByOthersTrigger = filter.FilterCollection == null
			                                          	? Trigger.NeverTrigger
			                                          	: Trigger.CreatePropertyTrigger(
			                                          		filter.FilterCollection,
															FilterCollection.PropertyNames.FilteredByOthers);
			return Trigger.CreateCompositeTrigger(
				documentFilteredByOthersTrigger,
				Trigger.CreateMutablePropertyTrigger(filter, PropertyNames.DataColumnReference, HierarchyReferenceTrigger),
				Trigger.CreatePropertyTrigger(filter.Context.GetAncestor<Filter>(), Filter.PropertyNames.Name)
			);
		}

		private static Trigger GetSearchResultTriggerStatic(DocumentNode node)
		{
			return ((CheckBoxHierarchyFilter) node).GetSearchResultTrigger();
		}

		private static Trigger GetViewNodesTrigger(DocumentNode node)
		{
			CheckBoxHierarchyFilter filter = (CheckBoxHierarchyFilter) node;
			// The view depends on the SearchResult runtime property, on expansion, on
			// IncludeAllNode, and on the column's hierarchy and partial-hierarchy settings.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateMutablePropertyTrigger(filter, PropertyNames.DataColumnReference, HierarchyReferenceTrigger),
				filter.GetExpansionStateTrigger(),
				Trigger.CreatePropertyTrigger(filter, PropertyNames.SearchResult, PropertyNames.IncludeAllNode),
				Trigger.CreateMutablePropertyTrigger(filter, PropertyNames.DataColumnReference, PartialHierarchyReferenceTrigger)
			);
		}

		private static Trigger GetViewTriggerWithNoRuntimePropertyDependencyStatic(CheckBoxHierarchyFilter thisNode)
		{
			return thisNode.GetViewTriggerWithNoRuntimePropertyDependency();
		}

		/// <summary>
		/// Walks one level of the cursor and appends indented lines for nodes that are checked or
		/// mixed. It returns whether anything at or below this level was included, so the caller
		/// can drop a mixed parent whose subtree contributed nothing.
		/// </summary>
		private bool BuildFilteringDescriptionEntries(IHierarchyCursor hierarchyCursor,
		                                              IHierarchyNodeCursor<string> formattedValueCursor,
		                                              IHierarchyNodeCursorBase keyCursor,
		                                              bool includeNullValuesInFilter, int maxItemCount,
		                                              List<DistinctDataValue> nodePath, string indentation,
		                                              List<string> entries,
		                                              List<HierarchyNodeId> missingSubHierarchies, ref int entryCount)
		{
			ViewHandleError error;
			bool isRetrying;
			if (hierarchyCursor.IsSubHierarchyMissing(out error, out isRetrying))
			{
				// A missing sub-hierarchy adds one placeholder line and returns true, so its
				// parent line stays in place. Only sub-hierarchies without an error are recorded
				// for fetching.
				if (error == null)
				{
					missingSubHierarchies.Add(hierarchyCursor.ParentNodeId);
					entries.Add(indentation + Resources.CheckBoxHierarchyFilterBuildFilteringDescriptionEntriesFetchingValues);
				}
				else
				{
					entries.Add(indentation + (isRetrying
						            ? Resources.CheckBoxHierarchyFilterGetFilteringDescriptionRetrying
						            : Resources.CheckBoxHierarchyFilterGetFilteringDescriptionCouldNotFetchValues));
				}
				return true;
			}

			bool anyNodesIncluded = false;
			// Leaf status applies to the whole level, so it is read once before iterating.
			bool isLeaf = hierarchyCursor.IsLeaf();
			
			while (hierarchyCursor.MoveNext())
			{
				// entryCount is updated only when a fully included line is added. Example with
				// maxItemCount 20: the 21st line is an ellipsis that sets entryCount to 21, and
				// the next pass breaks.
				if (entryCount > maxItemCount)
				{
					break;
				}

				string formattedValue = formattedValueCursor.CurrentValue;
				// An invalid key becomes a null key, which the exclusion test treats as a null
				// value.
				object keyValue = keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null;
				DistinctDataValue keyDataValue = new DistinctDataValue(keyValue);
				// nodePath mirrors the cursor's position and is popped at the end of each pass, so
				// IsNodeChecked always sees the full path of the current node.
				nodePath.Add(keyDataValue);
				bool? isNodeChecked = IsNodeChecked(nodePath);
				// Unchecked nodes add nothing and are not descended into.
				if (!isNodeChecked.HasValue || isNodeChecked.Value)
				{
					bool isNodeExcluded = ShouldNodeBeExcluded(includeNullValuesInFilter, keyValue);
					if (!isNodeExcluded)
					{
						if (entries.Count < maxItemCount)
						{
							entries.Add(indentation + formattedValue);
						}
						else
						{
							entries.Add(indentation + Resources.CheckBoxFilterEllipsis);
						}
					}
					
					// Only mixed non-leaf nodes are expanded; a fully checked node's line stands
					// for its whole subtree.
					if (!isNodeChecked.HasValue && !isLeaf)
					{
						hierarchyCursor.MoveDown();
						bool isSubTreeIncluded = BuildFilteringDescriptionEntries(hierarchyCursor,
						                                           formattedValueCursor, keyCursor, includeNullValuesInFilter, maxItemCount,
						                                           nodePath, indentation + "   ",
						                                           entries, missingSubHierarchies, ref entryCount);
						// MoveUp must pair with MoveDown so the outer loop keeps moving over the
						// siblings.
						hierarchyCursor.MoveUp();
						// Unless excluded, the parent line was added just before the recursion, so it is the last
						// entry unless the subtree added lines that remain. If nothing was
						// included, the subtree leaves nothing behind and this removes the parent.
						if (!isSubTreeIncluded)
						{
							// Remove the parent node.
							if (!isNodeExcluded)
							{
								// Removing the last entry relies on the failed subtree having left
								// no lines behind it.
								int lastEntryIndex = entries.Count - 1;
								entries.RemoveAt(lastEntryIndex);
							}
						}
						else
						{
							anyNodesIncluded = true;
						}
					}
					else
					{
						// Node is fully checked or a leaf; include it.
						anyNodesIncluded = true;
						// Counts every line added so far, placeholders and nested lines included.
						entryCount = entries.Count;
					}
				}

				nodePath.RemoveAt(nodePath.Count - 1);
			}

			return anyNodesIncluded;
		}

		/// <summary>
		/// Builds flat print and export entries: only fully checked nodes are listed, each prefixed
		/// by its ancestors' text and the level delimiter. For example, mixed A with checked B and
		/// unchecked C yields the single entry A, then the delimiter, then B. Mixed nodes are never
		/// listed themselves.
		/// </summary>
		private void BuildFilteringDescriptionEntriesForPrintAndExport(IHierarchyCursor hierarchyCursor,
		                                                               IHierarchyNodeCursor<string>
		                                                               	formattedValueCursor,
		                                                               IHierarchyNodeCursorBase keyCursor,
		                                                               int maxItemCount, List<DistinctDataValue> nodePath,
		                                                               string prefix, List<string> entries, List<HierarchyNodeId> missingSubHierarchies)
		{
			ViewHandleError error;
			bool isRetrying;
			if (hierarchyCursor.IsSubHierarchyMissing(out error, out isRetrying))
			{
				// Unlike the panel walk, a sub-hierarchy with an error always shows the
				// could-not-fetch text, even while it is being retried.
				if (error == null)
				{
					missingSubHierarchies.Add(hierarchyCursor.ParentNodeId);
					entries.Add(prefix + Resources.CheckBoxHierarchyFilterBuildFilteringDescriptionEntriesFetchingValues);
					return;
				}
				entries.Add(prefix + Resources.CheckBoxHierarchyFilterGetFilteringDescriptionCouldNotFetchValues);
				return;
			}

			bool isLeaf = hierarchyCursor.IsLeaf();
			while (hierarchyCursor.MoveNext())
			{
				// The limit is tested against the running entry count, so up to maxItemCount + 1
				// entries can be produced before the walk stops at this level.
				if (entries.Count > maxItemCount)
				{
					break;
				}

				string formattedValue = formattedValueCursor.CurrentValue;

				DistinctDataValue keyDataValue = new DistinctDataValue(keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null);
				nodePath.Add(keyDataValue);
				
				bool? isNodeChecked = IsNodeChecked(nodePath);
				if (isNodeChecked.HasValue && isNodeChecked.Value)
				{
					entries.Add(prefix + formattedValue);
				}
				else if (!isNodeChecked.HasValue && !isLeaf)
				{
					hierarchyCursor.MoveDown();
					BuildFilteringDescriptionEntriesForPrintAndExport(hierarchyCursor,
					                                                  formattedValueCursor, keyCursor, maxItemCount, nodePath,
					                                                  prefix + formattedValue +
					                                                  Resources.LevelDelimiterDisplayString, entries, missingSubHierarchies);
					hierarchyCursor.MoveUp();
				}
				nodePath.RemoveAt(nodePath.Count - 1);
			}
		}

		private JsonBundle CreateSettings(int clientGeneration)
		{
			// The same bundle serves creation and update; ClientGeneration lets the client match
			// an update to its generation.
			JsonBundle settings = new JsonBundle();

			settings["ClientGeneration"] = clientGeneration;
			settings["SearchFieldVisible"] = ShowSearchField;
			settings["SearchExpression"] = SearchExpression;
			settings["SearchAllLevels"] = SearchAllLevels;
			settings["SearchLevel"] = SearchLevel;
			settings["ItemHeight"] = ItemHeight;
			settings["TriStateEnabled"] = TriStateEnabled;

			// When streaming is not allowed, the streaming error is sent and any hierarchy table
			// error is not checked.
			if (IsStreaming && !FeatureToggles.AllowStreamingEverywhere)
			{
				settings["Error"] = FilterError.CreateStreamingNotSupportedJsonBundle(null);
			}
			else
			{
				ViewHandleError error = CxxDataHierarchy.HierarchyTable.Error;
				if (error != null)
				{
					settings["Error"] = FilterError.CreateJsonBundle(error);
				}
			}

			settings["HasFixedHeight"] = HasFixedHeight;
			// Fixed mode sends only the height; the client then fetches items through Read.
			if (HasFixedHeight)
			{
				settings["Height"] = Height;
			}
			else
			{
				List<JsonBundle> items = new List<JsonBundle>();
				// Non-fixed mode sends the first items directly. Example: 1500 view nodes gives
				// 1000 items with IsTruncated true, and 800 nodes gives 800 items with IsTruncated
				// false.
				HierarchyFilterView viewCopy = View;
				
				// Missing sub-hierarchies in the current view are queued before the items are
				// built, so later updates can show them.
				HierarchyColumnImpl.EnqueueJobsToFetchMissingSubHierarchies(viewCopy.MissingSubHierarchies);
				
				ChunkedList<HierarchyFilterViewNode> viewNodes = viewCopy.ViewNodes;
				
				int length = Math.Min(MaxItemCount, viewNodes.Count);
				for (int i = 0; i < length; i++)
				{
					HierarchyFilterViewNode viewNode = viewNodes[i];
					items.Add(CreateItemSettings(viewNode, this));
				}
				settings["Items"] = items.ToArray();
				settings["IsTruncated"] = viewNodes.Count > length;
			}

			return settings;
		}

		private string GetFilteringDescription(bool includeFilteringText, int maxItemCount, List<HierarchyNodeId> missingSubHierarchies)
		{
			// The first line is always the filter name followed by a resource string. Streaming, a
			// request without filtering text, or invalid metadata each return just that line.
			StringBuilder filteringDescription = new StringBuilder();
			filteringDescription.AppendLine(Context.GetAncestor<Filter>().Name + Resources.FilterToString);
			if (IsStreaming && !FeatureToggles.AllowStreamingEverywhere)
			{
				return filteringDescription.ToString();
			}
			if (includeFilteringText)
			{
				IHierarchyColumnImpl hierarchyColumnImpl = HierarchyColumnImpl;
				if (hierarchyColumnImpl.MetaData.IsValid)
				{
					IHierarchyCursorBuilder hierarchyCursorBuilder = hierarchyColumnImpl.CreateHierarchyCursorBuilder();
					IHierarchyNodeCursor<string> formattedValueCursor = hierarchyCursorBuilder.CreateFormatted();
					IHierarchyNodeCursorBase keyCursor = hierarchyCursorBuilder.CreateKeys();

					List<string> entry = new List<string>();

					int entryCount = 0;
					using (var hierarchyCursor = hierarchyCursorBuilder.Build())
					{
						string prefix = string.Empty;
						// The walk starts with an empty path and an empty indentation; its return
						// value is not needed at the top level.
						BuildFilteringDescriptionEntries(hierarchyCursor, formattedValueCursor, keyCursor, IncludeNullValuesInFilter, maxItemCount, new List<DistinctDataValue>(), prefix, entry, missingSubHierarchies, ref entryCount);
					}

					foreach (string line in entry)
					{
						filteringDescription.AppendLine(line);
					}
				}
			}

			return filteringDescription.ToString();
		}

		private string GetFilteringDescriptionForPrintAndExport(int maxItemCount, List<HierarchyNodeId> missingSubHierarchies)
		{
			StringBuilder filteringDescription = new StringBuilder();
			filteringDescription.AppendLine(Context.GetAncestor<Filter>().Name + Resources.FilterToString);
			if (IsStreaming && !FeatureToggles.AllowStreamingEverywhere)
			{
				return filteringDescription.ToString();
			}
			IHierarchyColumnImpl hierarchyColumnImpl = HierarchyColumnImpl;
			if (hierarchyColumnImpl.MetaData.IsValid)
			{
				IHierarchyCursorBuilder hierarchyCursorBuilder = hierarchyColumnImpl.CreateHierarchyCursorBuilder();
				IHierarchyNodeCursor<string> formattedValueCursor = hierarchyCursorBuilder.CreateFormatted();
				IHierarchyNodeCursorBase keyCursor = hierarchyCursorBuilder.CreateKeys();

				List<string> entries = new List<string>();

				using (var hierarchyCursor = hierarchyCursorBuilder.Build())
				{
					BuildFilteringDescriptionEntriesForPrintAndExport(hierarchyCursor, formattedValueCursor, keyCursor, maxItemCount, new List<DistinctDataValue>(), string.Empty, entries, missingSubHierarchies);
				}

				// The entries are joined with commas on a single line after the name line.
				filteringDescription.Append(string.Join(", ", entries.ToArray()));
			}

			return filteringDescription.ToString();
		}

		private Trigger GetSearchResultTrigger()
		{
			// The search result depends on the referenced column's hierarchy and the three search
			// settings.
			Trigger hierarchyReferenceTrigger = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataColumnReference,
			                                                                         HierarchyReferenceTrigger);
			Trigger searchResultsTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.SearchExpression,
			                                                             PropertyNames.SearchAllLevels, PropertyNames.SearchLevel);

			return Trigger.CreateCompositeTrigger(
				hierarchyReferenceTrigger,
				searchResultsTrigger);
		}
		
		/// <summary>
		/// Covers the same inputs as the view's own trigger but uses the search inputs in place of
		/// the SearchResult runtime property. It serves GetUpdateTrigger and, through the self
		/// reference, the client height trigger.
		/// </summary>
		private Trigger GetViewTriggerWithNoRuntimePropertyDependency()
		{
			Trigger hierarchyReferenceTrigger = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataColumnReference,
																					 HierarchyReferenceTrigger);
			Trigger partialHierarchyReferenceTrigger = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataColumnReference,
			                                                                                PartialHierarchyReferenceTrigger);
			Trigger expansionStateTrigger = GetExpansionStateTrigger();
			Trigger searchResultsTrigger = GetSearchResultTrigger();
			

			return Trigger.CreateCompositeTrigger(
				hierarchyReferenceTrigger,
				partialHierarchyReferenceTrigger,
				expansionStateTrigger,
				searchResultsTrigger);
		}

		private void InitRuntimeProperties(out RuntimeProperty<Selection> filteredRowsRtp,
		                                   out RuntimeProperty<IndexSet> nodeIndexesFilteredByOthersRtp,
		                                   out RuntimeProperty<HierarchyFilterView> viewNodes,
		                                   out RuntimeProperty<HierarchyFilterSearchResult> searchResult)
		{
			// Binds each runtime property to its shared static trigger and computer; called last
			// in both constructors.
			CreateRuntimeProperty(PropertyNames.FilteredRows, out filteredRowsRtp,
			                      FilteredRowsTrigger, FilteredRowsCompute);
			CreateRuntimeProperty(PropertyNames.NodeIndexesFilteredByOthers, out nodeIndexesFilteredByOthersRtp,
			                      NodeIndexesFilteredByOthersTrigger, NodeIndexesFilteredByOthersCompute);
			CreateRuntimeProperty(PropertyNames.SearchResult, out searchResult, SearchResultTrigger,
			                      SearchResultComputer);
			CreateRuntimeProperty(PropertyNames.View, out viewNodes, ViewNodesTrigger, ViewNodesComputer);
		}

		private void RemoveNodesNotInHierarchy()
		{
			// Check state and expansion state are pruned against the same hierarchy.
			CheckState.RemoveNodesNotInHierarchy(HierarchyColumnImpl);
			expandedNodes.RemoveNodesNotInHierarchy(HierarchyColumnImpl);
		}

		/// <summary>
		/// Removes stored keys whose non-null value type differs from the level's representation
		/// type; null keys are kept. It returns true only when a non-empty collection lies deeper
		/// than the hierarchy's level count, which stops the walk so the caller can clear
		/// everything.
		/// </summary>
		private bool RemoveUncheckedNodesWithWrongType(HierarchyFilterCheckStateNodeCollection collection, int level, bool warningLogged = false)
		{
			if (collection.Count == 0)
			{
				return false;
			}
			if (level >= CxxDataHierarchy.LevelCount)
			{
				return true;
			}

			string hierarchyName = null;
			Type type = CxxDataHierarchy.GetLevelDataType(level).RepresentationType;
			foreach (var item in collection)
			{
				DistinctDataValue key = item.Key;
				if (key.Value != null && key.Value.GetType() != type)
				{
					if (Logger.IsWarnEnabled && !warningLogged)
					{
						hierarchyName = CxxDataHierarchy.Name;
						warningLogged = true;
					}
					collection.Remove(key);
				}
				else if (RemoveUncheckedNodesWithWrongType(item.Value.Children, level + 1, warningLogged))
				{
					return true;
				}
			}

			// At most one warning is logged per collection in which keys were removed.
			if (Logger.IsWarnEnabled && hierarchyName != null)
			{
				Logger.WarnFormat("Found unchecked node with wrong type in hierarchy {0}, removing.", CxxDataHierarchy.Name);
			}
			return false;
		}

		private void UpdateSelfReference()
		{
			// Null in fixed mode, this filter otherwise.
			selfReferenceSetInNonFixedMode.Value = HasFixedHeight ? null : this;
		}

		#endregion

		#region Nested types

		/// <exclude/>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : HierarchyFilter.PropertyNames
		{
			#region Public

			/// <seealso cref="HasFixedHeight" />
			[ApiVersion("6.5.0")]
			public static readonly PropertyName HasFixedHeight = CreatePropertyName("HasFixedHeight");

			/// <seealso cref="Height" />
			[ApiVersion("6.5.0")]
			public static readonly PropertyName Height = CreatePropertyName("Height");

			/// <seealso cref="SearchAllLevels" />
			[ApiVersion("6.5.0")]
			public static readonly PropertyName SearchAllLevels = CreatePropertyName("SearchAllLevels");

			/// <seealso cref="SearchExpression" />
			[ApiVersion("6.5.0")]
			public static readonly PropertyName SearchExpression = CreatePropertyName("SearchExpression");

			/// <seealso cref="SearchFieldVisible" />
			[ApiVersion("6.5.0")]
			public static readonly PropertyName SearchFieldVisible = CreatePropertyName("SearchFieldVisible");

			/// <seealso cref="SearchLevel" />
			[ApiVersion("6.5.0")]
			public static readonly PropertyName SearchLevel = CreatePropertyName("SearchLevel");

			#endregion

			#region Internal non API

			/// <summary>
			/// Names for internal stored and runtime properties, used in triggers, persistence and
			/// CreateRuntimeProperty.
			/// </summary>
			internal static readonly PropertyName CheckState = CreatePropertyName("CheckState");
			internal static readonly PropertyName NodeIndexesFilteredByOthers = CreatePropertyName("NodeIndexesFilteredByOthers");
			internal static readonly PropertyName SearchResult = CreatePropertyName("SearchResult");
			internal static readonly PropertyName SelfReferenceSetInNonFixedMode = CreatePropertyName("SelfReferenceSetInNonFixedMode");
			internal static readonly PropertyName View = CreatePropertyName("View");
			internal static readonly PropertyName IncludeAllNode = CreatePropertyName("IncludeAllNode");
			internal static readonly PropertyName TriStateEnabled = CreatePropertyName("TriStateEnabled");
			#endregion
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Kept out of the public names; it identifies the read-only expansion collection in
			/// serialization.
			/// </summary>
			public static readonly PropertyName ExpandedNodes = CreatePropertyName("ExpandedNodes");
		}

		#endregion
	}
}
