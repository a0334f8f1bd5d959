/*
 * Serves the Filter Panel of the document's active page to a browser-side script. InvokeReadImpl
 * answers client reads with JSON for the panel layout, filter init scripts, filter heights,
 * context menus and drop targets. InvokeModifyImpl applies client actions to the model: resets,
 * search, group toggling, drag-and-drop moves and filter edits. Each filter the client has
 * rendered is backed by a VisibleFilter in visibleFilters, a list shared across threads that every
 * access locks on itself. ResetVisibleFilters marks entries, InitializeFilters unmarks or creates
 * them, and a one-shot timer running Sweep disposes those that have expired, while model triggers
 * push invalidation scripts through Update.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Web.Forms.DragDrop;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using System.Linq;
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
namespace Elteno.Dxp.Web.Forms.Visuals.Filters
{
	/// <summary>
	/// <see cref="T:Elteno.Dxp.Application.WebView.WebView`1" /> for the tabular layout of the Filter Panel.
	/// </summary>
	[global::Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal sealed class FilterPanelWebView : WebView<Document>
	{
		/// <summary>
		/// Occurs when visibility has changed in the WebView.
		/// </summary>
		public event EventHandler<bool> VisibilityChanged;

		/// <summary>
		/// Gets or sets the id of the Filter Overview WebView that has been opened with the Filter Panel.
		/// </summary>
		/// <value>The id of the Filter Overview WebView that has been opened with the Filter Panel.</value>
		public Guid FilterOverviewId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating if the Filter Panel is visible and docked.
		/// </summary>
		/// <value>Whether the Filter Panel is visible and docked.</value>
		public bool IsVisible
		{
			// Reflects the visible field, which HandleVisibilityChange derives from the model and
			// ToggleVisibility overrides for an undocked panel.
			get
			{
				return this.visible;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating if the Filter Panel is in author mode, and therefore
		/// can be manipulated by the user in ways that are not supported by the server.
		/// </summary>
		public bool IsInAuthorMode
		{
			get
			{
				return this.isInAuthorMode;
			}
			// The value is also passed on to the context menu, so menu items built afterwards
			// follow the new mode.
			set
			{
				this.isInAuthorMode = value;
				this.filterContextMenu.IsInAuthorMode = value;
			}
		}

		/// <summary>
		/// Created last in the constructor; it pushes its own scripts to the client through this
		/// view's Update.
		/// </summary>
		private readonly FilterContextMenu filterContextMenu;
		private readonly FilterViewContext viewContext = new FilterViewContext();
		/// <summary>
		/// One entry per filter the client has asked to render, keyed by its filter id string.
		/// Every read and write happens under lock on the list itself, because Sweep runs on a
		/// timer thread.
		/// </summary>
		private readonly List<VisibleFilter> visibleFilters = new List<VisibleFilter>();
		private bool isInAuthorMode;
		/// <summary>
		/// Holds the handlers bound to the current page's filter panel; it is replaced each time
		/// the active page changes.
		/// </summary>
		private ExternalEventManager pageEventManager;
		/// <summary>
		/// Null while no sweep is scheduled. ResetVisibleFilters starts it and Sweep clears or
		/// re-arms it.
		/// </summary>
		private System.Threading.Timer cleanupTimer;
		/// <summary>
		/// True only when the panel exists and is docked and visible, or after the client toggles
		/// an undocked panel on.
		/// </summary>
		private bool visible;

		public FilterPanelWebView(Document document)
			: base(document)
		{
			// Attach page reference change event
			base.AddEventHandler(this.SetupPageEventHandlers, Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActivePageReference));

			// These handlers do not depend on the page, so they are registered once. The page
			// handlers are installed immediately for the page active at construction time and
			// re-installed by the ActivePageReference trigger above.
			this.SetupRelationsEventHandlers();
			this.SetupPageEventHandlers();

			// Toggling related-table indicators or changing a column's data type changes what the
			// panel renders, so either one rebuilds the whole panel through HandleModelChange.
			Trigger modelChange = Trigger.CreatePropertyTrigger(document.StyleManager, Elteno.Dxp.Framework.Styles.StyleManager.PropertyNames.ShowRelatedDataTablesIndicators);
			Trigger dataChange = Trigger.CreateSubTreeTrigger(document.Data, typeof(DataColumn), DataColumn.PropertyNames.DataType);
			base.AddEventHandler(this.HandleModelChange, modelChange, dataChange);

			this.filterContextMenu = FilterContextMenu.Create(this.Model, this.Id, script => this.Update(script));
		}
			
		protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
		{
			// Without an active page there is no panel to read from, so every method yields null,
			// including those the base class would handle.
			if (snapshotNode.ActivePageReference == null)
			{
				return null;
			}

			var filterPanel = snapshotNode.ActivePageReference.FilterPanel;
			// In live mode, we don't have to validate the dependencies between the read operations.
			// This only invalidates a read if a value in a cell has changed and is not needed in the UI.
			// We only use read operations in live mode to get updates on how many data rows will be selected when adjusting a filter.
			// In live mode, this is only done with the visible filters that currently have an open UI.
			readContext.CancelOnNotValidInLive = !IsStatic;

			switch (method)
			{
				case "GetPanel":
					{
						// A fresh panel request marks every existing VisibleFilter for expiry. The
						// client is expected to follow up with InitializeFilters, which unmarks
						// the filters it still shows; the rest are disposed by Sweep about five
						// seconds later.
						ResetVisibleFilters();
						if (filterPanel != null)
						{
							JsonBundle bundle = CreateFilterPanelSettings(filterPanel);
							bundle["filterOverviewId"] = FilterOverviewId;
							return bundle.AsReadResult();
						}
						break;
					}
				case "GetContextMenu":
					{
						var results = filterContextMenu.GetContextMenu(filterPanel, args);
						if (results == null)
						{
							return null;
						}
						return results.AsReadResult();
					}
				case "ReadControl":
					{
						var argsBundle = JsonBundle.Deserialize(args);
						var results = ReadFromFilter(filterPanel, argsBundle.GetString("id"), argsBundle.GetString("args"));
						if (results == null)
						{
							return null;
						}
						return results.AsReadResult();
					}
				case "BatchReadControl":
					return BatchReadControl(filterPanel, args).AsReadResult();
				case "InitializeFilters":
					// Initialization must finish even in live mode, because the returned init
					// scripts are needed to draw the filters at all.
					readContext.CancelOnNotValidInLive = false;
					return InitializeFilters(filterPanel, args).AsReadResult();
				case "InitializeFilterHeights":
					return InitializeFilterHeights(filterPanel, args).AsReadResult();
				case "GetDropTargetAreaSettings":
					{
						JsonBundle dropArgs;
						// Malformed drag arguments give no drop area instead of throwing.
						if (!JsonBundle.TryDeserialize(args, out dropArgs))
						{
							return null;
						}

						// The target is enabled as soon as one dragged column has no filter yet in
						// its table's filtering scheme. For example, dragging two columns where
						// only the second lacks a filter enables it on the second iteration.
						bool enabled = false;
						foreach (DataColumn column in DropTargetArea.GetDataColumns(filterPanel, dropArgs))
						{
							DataTable table = column.Context.GetAncestor<DataTable>();
							Filter existingFilter;
							if (!filterPanel.FilteringSchemeReference[table].TryGetFilter(column, out existingFilter))
							{
								enabled = true;
								break;
							}
						}

						var area = new DropTargetArea(null);
						// The drop callback of the target itself does nothing; filters are created
						// when the client sends OnDrop, which calls HandleDropCreateFilters.
						area.AddColumn().AddRow().AddTarget("Images/DropTargets/AddFilter.svg", WebControlResources.FilterPanelAddFilterDragDrop, dropped => { }, () => enabled);
						return area.ToBundle().AsReadResult();
					}
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		/// <summary>
		/// Return the height of the filters specified by their ids.
		/// Based on the height of the parent
		/// </summary>
		/// <param name="panel">The panel that the filters belong to.</param>
		/// <param name="args">List of filter ids: Json serialized string array.</param>
		private IEnumerable<JsonBundle> InitializeFilterHeights(FilterPanel panel, string args)
		{
			// Filters the client shows but that have no unmarked VisibleFilter are reported as
			// Pending with no height, so the client can wait for InitializeFilters instead of
			// sizing from stale data.
			List<JsonBundle> bundles = new List<JsonBundle>();

			var filterIds = JsonSerializer.Deserialize<string[]>(args);
			var filters = panel.GetFilters(filterIds).ToList();
			HashSet<string> loadedFilters;
			lock (this.visibleFilters)
			{
				// Only entries whose Expires equals DateTime.MaxValue count as loaded. Entries
				// marked by ResetVisibleFilters and not yet unmarked are treated as pending.
				loadedFilters = new HashSet<string>(this.visibleFilters.Where(vf => vf.Expires == DateTime.MaxValue).Select(filter => filter.Id));
			}

			foreach (var filter in filters)
			{
				var bundle = new JsonBundle();
				var filterBase = filter.FilterBase;
				var id = filterBase.DocumentNodeId.ToString();

				bundle["Id"] = id;
				if (!loadedFilters.Contains(id))
				{
					bundle["Pending"] = true;
				}
				else
				{
					bundle["Height"] = filterBase.ClientHeight;
				}

				bundles.Add(bundle);
			}

			return bundles;
		}

		public bool TryGetFilterPanel(out FilterPanel filterPanel)
		{
			Page page = Model.ActivePageReference;

			if (page == null)
			{
				filterPanel = null;
				return false;
			}

			filterPanel = page.FilterPanel;

			return filterPanel != null;
		}

		private static JsonBundle[] CreateFilterGroupItemsSettings(FilterGroup group)
		{
			List<JsonBundle> items = new List<JsonBundle>();

			// Skips hidden items and, for filters, those excluded by the current search pattern.
			// Nested groups are added recursively without forceExpand, so a collapsed subgroup
			// sends an empty item list.
			foreach (FilterGroupItem item in group.Items)
			{
				if (!item.Visible)
				{
					continue;
				}

				FilterHandle filterHandle = item as FilterHandle;
				if (filterHandle != null)
				{
					if (!filterHandle.MatchesSearchCriteria)
					{
						continue;
					}

					Guid id = filterHandle.FilterReference.FilterBase.DocumentNodeId;
					// Only the id is sent; the client fetches the filter's content later through
					// InitializeFilters.
					items.Add(new JsonBundle().Add("Id", id.ToString()));
				}

				var sub = item as FilterGroup;
				if (sub != null)
				{
					items.Add(CreateFilterGroupSettings(sub));
				}
			}

			return items.ToArray();
		}

		private static JsonBundle CreateFilterGroupSettings(FilterGroup group, bool forceExpand = false)
		{
			JsonBundle bundle = new JsonBundle();
			bundle["Name"] = group.Name;
			bundle["Expanded"] = group.Expanded;
			// forceExpand lists the items even when the group is collapsed, while Expanded still
			// reports the real state to the client.
			bundle["Items"] = group.Expanded || forceExpand ? CreateFilterGroupItemsSettings(group) : new JsonBundle[0];

			var id = group.DocumentNodeId;
			bundle["Id"] = id.ToString();

			TableGroup tableGroup = group as TableGroup;
			if (tableGroup != null)
			{
				var dataManager = tableGroup.Context.GetService<DataManager>();
				// The relations icon appears only when the table takes part in at least one
				// relation. It is marked Invalid, with the matching tooltip, if any one of those
				// relations is invalid.
				IList<DataRelation> relations = dataManager.Relations.FindRelations(tableGroup.DataTableReference, true);
				if (relations.Count > 0)
				{
					JsonBundle relationsIcon = new JsonBundle();
					bool anyRelationIsInvalid = relations.Any(r => !r.IsValid);
					relationsIcon["Invalid"] = anyRelationIsInvalid;
					relationsIcon["Tooltip"] = anyRelationIsInvalid ? WebControlResources.Relations_NoLongerValid : WebControlResources.Relations_FilteringInRelatedDataTables;
					bundle["RelationsIcon"] = relationsIcon;
				}
			}

			return bundle;
		}
		
		private static JsonBundle CreateFilterPanelSettings(FilterPanel filterPanel)
		{
			List<JsonBundle> tables = new List<JsonBundle>();
			// Only tables included in axis controls count here. With exactly one such table, the
			// count is 1, so headers are hidden and hideManyItems forces that table's items to be
			// listed even when its group is collapsed.
			bool multipleTablesVisible = filterPanel.TableGroups.Count(tg => tg.DataTableReference.IncludeInAxisControls) > 1;
			bool hideManyItems = !multipleTablesVisible;

			var document = filterPanel.Context.GetAncestor<Document>();
			DataTable currentActiveDataTable = document.ActiveDataTableReference;
			// Colour indicators need both the style setting and more than one visible table group,
			// a count that ignores IncludeInAxisControls.
			bool showRelatedDataTableIndicator = document.StyleManager.ShowRelatedDataTablesIndicators && filterPanel.TableGroups.Count(g => g.Visible) > 1;
			
			// A table group is sent only if it is visible and has at least one visible item
			// somewhere below it.
			foreach (TableGroup tableGroup in filterPanel.TableGroups.Where(HasVisibleChildren))
			{
				if(!tableGroup.Visible)
				{
					continue;
				}

				JsonBundle group = CreateFilterGroupSettings(tableGroup, hideManyItems);
				// Replaces the string id written by CreateFilterGroupSettings with the Guid
				// itself.
				group["Id"] = tableGroup.DocumentNodeId;
				group["ShowColor"] = showRelatedDataTableIndicator;
				group["Color"] = ColorTranslator.ToHtml(tableGroup.DataTableReference.Properties.Color);
				group["ShowHeader"] = multipleTablesVisible;
				group["ActiveTable"] = tableGroup.DataTableReference.Equals(currentActiveDataTable);
				group["ActiveTableGroup"] = currentActiveDataTable != null && tableGroup.DataTableReference.TableGroup.Equals(currentActiveDataTable.TableGroup);
				group["DataTableGroupId"] = tableGroup.DataTableReference.TableGroup.DocumentNodeId.ToString();
				tables.Add(group);
			}

			var settings = new JsonBundle();
			settings["Tables"] = tables.ToArray();
			settings["SearchPattern"] = filterPanel.InteractiveSearchPattern;

			// FilteringScheme is left out entirely when the scheme menu is hidden, and is sent as
			// an empty string when the menu is shown but no scheme is selected.
			if (filterPanel.FilteringSchemes.FilteringSchemeMenuVisible)
			{
				if (filterPanel.FilteringSchemeReference != null)
				{
					settings["FilteringScheme"] = filterPanel.FilteringSchemeReference.FilteringSelectionReference.Name;
				}
				else
				{
					settings["FilteringScheme"] = String.Empty;
				}
			}

			var licenseManager = filterPanel.Context.GetService<LicenseManager>();
			bool isAdvancedFilterPanelLicensed = licenseManager.IsEnabled(LicensedFeatures.AdvancedFilterPanelProperties);

			// The message shows only when the advanced panel feature is licensed and the panel
			// reports hidden filters.
			settings["showAllFiltersMessage"] = isAdvancedFilterPanelLicensed && filterPanel.AnyFiltersHidden();

			return settings;
		}

		private static void HandleDrop(FilterPanel filterPanel, string arguments)
		{
			JsonBundle argsJson = JsonBundle.Deserialize(arguments);
			string targetName = argsJson.GetString("targetName");
			string destination = argsJson.GetString("destination");
			string[] columnNames = argsJson.GetStringArray("columnNames", true);
			string groupName = argsJson.GetString("groupName");
			// A non-empty groupName means a whole group was dragged and any columnNames are
			// ignored. Otherwise the named columns are moved as filters.
			bool groupDragged = !string.IsNullOrEmpty(groupName);

			// With neither columns nor a group, there is nothing to move.
			if ((columnNames == null || columnNames.Length == 0) && !groupDragged)
			{
				return;
			}

			var dataManager = filterPanel.Context.GetService<DataManager>();

			FilterHandle targetHandle = null;

			// Target is a group
			FilterGroup targetGroup = filterPanel.GetGroup(targetName);
			if (targetGroup == null) //Find the filter handle.
			{
				targetHandle = filterPanel.GetFilterHandle(dataManager, targetName);
			}

			FilterTransferMedium transferMedium = new FilterTransferMedium(FilterTransferMediumType.Filters);
			if (groupDragged)
			{
				transferMedium = new FilterTransferMedium(FilterTransferMediumType.FilterGroups);
				transferMedium.AddGroup(filterPanel.GetGroup(groupName));
			}
			else
			{
				foreach (string columnName in columnNames)
				{
					transferMedium.AddFilter(filterPanel.GetFilterHandle(dataManager, columnName));
				}
			}

			var dragDropHelper = new FilterDragDropHelper(filterPanel);

			// Drop is above or below another group
			if (targetGroup != null)
			{
				// Each destination maps to one move: above and below place the dragged items
				// beside the target, and onto is honoured only when filters are dropped on a
				// group. Any other destination string moves nothing.
				if (transferMedium.MediumType == FilterTransferMediumType.Filters)
				{
					if (destination == "above")
					{
						dragDropHelper.MoveFiltersBeforeGroupFromMedium(targetGroup, transferMedium);
					}
					else if (destination == "below")
					{
						dragDropHelper.MoveFiltersAfterGroupFromMedium(targetGroup, transferMedium);
					}
					else if (destination == "onto")
					{
						dragDropHelper.MoveFiltersToGroupFromMedium(targetGroup, transferMedium);
					}
				}
				else if (transferMedium.MediumType == FilterTransferMediumType.FilterGroups)
				{
					if (destination == "above")
					{
						dragDropHelper.MoveGroupsBeforeGroupFromMedium(targetGroup, transferMedium);
					}
					else if (destination == "below")
					{
						dragDropHelper.MoveGroupsAfterGroupFromMedium(targetGroup, transferMedium);
					}
				}
			}
			// Drop is above or below a filter
			else if(targetHandle != null)
			{
				if (transferMedium.MediumType == FilterTransferMediumType.Filters)
				{
					if (destination == "above")
					{
						dragDropHelper.MoveFiltersBeforeFilterInGroupFromMedium(targetHandle, transferMedium);
					}
					else if (destination == "below")
					{
						dragDropHelper.MoveFiltersAfterFilterInGroupFromMedium(targetHandle, transferMedium);
					}
				}
				else if (transferMedium.MediumType == FilterTransferMediumType.FilterGroups)
				{
					if (destination == "above")
					{
						dragDropHelper.MoveGroupsBeforeFilterFromMedium(targetHandle, transferMedium);
					}
					else if (destination == "below")
					{
						dragDropHelper.MoveGroupsAfterFilterFromMedium(targetHandle, transferMedium);
					}
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposePageEventManager();
				// The timer is disposed before the list is emptied. Every remaining VisibleFilter
				// is disposed when the using block ends, while the lock is still held.
				this.cleanupTimer.DisposeIfNotNull();

				lock (this.visibleFilters)
				{
					using (var disposables = new Elteno.Dxp.Internal.Utilities.Collections.DisposableCollection())
					{
						disposables.AddRange(this.visibleFilters);
						this.visibleFilters.Clear();
					}
				}
			}

			base.Dispose(disposing);
		}

		protected override string GetContentCore(Document snapshotNode)
		{
			// The client script locates this element by the same Id passed to setView in the
			// initialization script.
			return String.Format(CultureInfo.InvariantCulture, "<div id=\"{0}\"></div>", Id);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
		{
			scriptBuilder.AppendFormat("Elteno.FilterPanel.setView('{0}');", Id);
		}

		protected override void CreateCssCore(IDictionary<string, string> css, Document snapshotNode)
		{
			base.CreateCssCore(css, snapshotNode);
			css["overflow"] = "hidden";
			css["font-size"] = "11px";
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// The base class handles its own methods first; everything below runs for every method
			// name as well.
			base.InvokeModifyImpl(method, args);

			if (method.Equals("ToggleVisibility", StringComparison.Ordinal))
			{
				FilterPanel filterPanel;
				// Client-side toggling is honoured only for a panel that is not docked. For a
				// docked panel, visibility comes from the model through HandleVisibilityChange.
				// Boolean.Parse throws if args is not "True" or "False", ignoring case.
				if (TryGetFilterPanel(out filterPanel) && filterPanel.PanelState != PanelState.Docked)
				{
					this.visible = Boolean.Parse(args);
					OnVisibilityChanged();
				}
				return;
			}

			Page page = Model.ActivePageReference;

			if (page == null)
			{
				return;
			}

			FilterPanel filterPanelHandler = page.FilterPanel;

			if (filterPanelHandler == null)
			{
				return;
			}

			// Keyboard methods are consumed here before the named actions are matched.
			if(HandleKeyDown(method, args))
			{
				return;
			}

			switch (method)
			{
				case ("Reset"):
					AnalysisApplication.LogAction(AnalysisAction.ResetAllFilters, true, null, null, "FilterPanel");
					filterPanelHandler.ResetAllVisibleFiltersWithNotifyNonResettable();
					break;
				case ("ContextMenu"):
					filterContextMenu.ContextMenuItemClick(args, filterPanelHandler);
					break;
				case ("Search"):
					filterPanelHandler.InteractiveSearchPattern = args;
					break;
				case ("ShowAllFilters"):
					filterPanelHandler.ShowAllFilters();
					break;
				case ("ToggleGroup"):
					FilterGroup group;
					// Guid.Parse throws on a malformed id; an unknown but well-formed id changes
					// nothing.
					if (filterPanelHandler.TryGetGroup(Guid.Parse(args), out group))
					{
						group.Expanded = !group.Expanded;
					}
					break;
				case ("ModifyControl"):
					ModifyFilter(filterPanelHandler, args);
					break;
				case ("HandleDrop"):
					HandleDrop(filterPanelHandler, args);
					break;
				case ("OnDrop"):
					HandleDropCreateFilters(filterPanelHandler, args);
					break;
				case ("ForceUpdate"):
					UpdateFilter(args);
					break;
			}
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
			lock (this.visibleFilters)
			{
				// With nothing rendered, the client redraws the whole panel. Otherwise each
				// rendered filter is refreshed in place and heights are rechecked, since new
				// content can change them.
				if (this.visibleFilters.Count == 0)
				{
					Update("Elteno.FilterPanel.invalidate();");
					return;
				}

				foreach (var vf in this.visibleFilters)
				{
					vf.Update(false);
				}

				HandleFilterHeightChange();
			}
		}

		/// <summary>
		/// A drop onto FilterPanel with a newly created filter.
		/// </summary>
		private static void HandleDropCreateFilters(FilterPanel filterPanel, string args)
		{
			JsonBundle argsJson;
			// Malformed drop arguments are ignored; the columns are read from the nested data
			// bundle.
			if (!JsonBundle.TryDeserialize(args, out argsJson))
			{
				return;
			}
			var data = argsJson.GetBundle("data");
			var columns = DropTargetArea.GetDataColumns(filterPanel, data);
			filterPanel.CreateFiltersWithProgress(columns);
		}

		/// <summary>
		/// Depth-first. A hidden subgroup still counts if something below it is visible, and an
		/// empty group yields false.
		/// </summary>
		private static bool HasVisibleChildren(FilterGroup group)
		{
			foreach (var item in group.Items)
			{
				if (item.Visible)
				{
					return true;
				}

				var subGroup = item as FilterGroup;
				if (subGroup != null && HasVisibleChildren(subGroup))
				{
					return true;
				}
			}

			return false;
		}

		private JsonBundle BatchReadControl(FilterPanel filterPanel, string args)
		{
			// Results are keyed by filter id. A missing filter or one without a VisibleFilter maps
			// to null rather than failing the whole batch.
			JsonBundle[] requests = JsonSerializer.Deserialize<JsonBundle[]>(args);

			JsonBundle results = new JsonBundle();

			foreach(JsonBundle request in requests)
			{
				string id = request.GetString("id");
				results[id] = ReadFromFilter(filterPanel, id, request.GetString("args"));
			}

			return results;
		}

		private void DisposePageEventManager()
		{
			// Nulling the field after disposal lets SetupPageEventHandlers and Dispose both call
			// this safely.
			if (pageEventManager != null)
			{
				pageEventManager.Dispose();
				pageEventManager = null;
			}
		}

		private void HandleActiveTableChange()
		{
			DataTable activeTable = Model.ActiveDataTableReference;
			bool hasActiveTable = activeTable != null;
			// With no active table, both values are empty strings. The name goes through
			// JsonSerializer so it becomes a valid script string literal whatever characters it
			// contains.
			string activeDataTableGroupId = hasActiveTable ? activeTable.TableGroup.DocumentNodeId.ToString() : String.Empty;
			string name = hasActiveTable ? activeTable.Name : String.Empty;
			string script = String.Format(CultureInfo.InvariantCulture, "Elteno.FilterPanel.activeTableChanged('{0}', {1});",
					activeDataTableGroupId, JsonSerializer.Serialize(name));
			this.Update(script);
		}

		private void HandleFilterHeightChange()
		{
			this.Update("Elteno.FilterPanel.invalidateFilterHeights();");
		}

		private void HandleVisibilityChange()
		{
			FilterPanel filterPanel;
			// Docked and Visible must both hold; without an active page or panel, the result is
			// false.
			this.visible = TryGetFilterPanel(out filterPanel)
				&& filterPanel.PanelState == PanelState.Docked
				&& filterPanel.Visible;

			this.OnVisibilityChanged();
		}

		private void OnVisibilityChanged()
		{
			// A hidden panel has no rendered filters, so all of them are marked and disposed by a
			// later Sweep unless the panel is shown again and re-initialized first.
			if (!this.visible)
			{
				ResetVisibleFilters();
			}

			this.VisibilityChanged?.Invoke(this, this.visible);
		}

		private void HandleModelChange()
		{
			// Pending reads are cancelled first, so none answers with the old model. Detached
			// filters are disposed at once and the rest are only marked, so entries that still
			// match can be reused when the client re-initializes.
			this.CancelAllReadOperations();
			CleanupVisibleFilters();
			ResetVisibleFilters();
			this.Update("Elteno.FilterPanel.invalidate();");
		}
		private IEnumerable<JsonBundle> InitializeFilters(FilterPanel panel, string args)
		{
			List<JsonBundle> bundles = new List<JsonBundle>();

			var bundle = JsonBundle.Deserialize(args);
			var filterIds = bundle.GetStringArray("filterIds", true);
			var filters = panel.GetFilters(filterIds).ToList();

			// Filters the client dropped are marked for expiry before the requested ones are
			// processed. If an id is in both lists, it is marked and then unmarked in the loop
			// below, so it survives.
			IList<string> removedFilterIds = null;
			if (bundle.ContainsKey("removedFilterIds"))
			{
				removedFilterIds = bundle.GetStringArray("removedFilterIds", true);
			}
			Dictionary<string, bool> pendingFilters = new Dictionary<string, bool>();

			ColumnValuesMaterializationService materializationService = this.GetService<ColumnValuesMaterializationService>();
			HtmlRenderContext htmlRenderContext = CreateContext();
			// Local snapshot taken under the lock; the second loop reads it without locking. It
			// holds an entry for every requested id that is not pending.
			Dictionary<string, VisibleFilter> visibleFilters; // By filter id
			lock (this.visibleFilters)
			{
				visibleFilters = this.visibleFilters.ToDictionary(vf => vf.Id);
				if (removedFilterIds != null)
				{
					// ResetVisibleFilters takes the same lock again; C# locks are reentrant on the
					// same thread.
					ResetVisibleFilters(new Elteno.Dxp.Internal.Utilities.Collections.Set<string>(removedFilterIds));
				}

				foreach (var filter in filters)
				{
					FilterBase filterBase = filter.FilterBase;
					string id = filterBase.DocumentNodeId.ToString();

					VisibleFilter visibleFilter;
					if (!visibleFilters.ContainsKey(id))
					{
						// Only new filters are checked for pending materialization. Such a filter
						// gets no VisibleFilter yet, so the client receives Pending and has to ask
						// again.
						if (materializationService.IsPendingMaterialization(filterBase, ExchangeSnapshot))
						{
							pendingFilters.Add(id, true);
							continue;
						}

						// Add missing filters
						visibleFilter = new VisibleFilter(ApplicationThread.GetImpl(), DocumentView, id, filterBase, script => this.Update(script), htmlRenderContext,
							false,
							IsStatic);
						this.visibleFilters.Add(visibleFilter);
						visibleFilters.Add(id, visibleFilter);
					}
					else
					{
						// Reusing an existing entry cancels its expiry mark, so Sweep will not
						// dispose it.
						visibleFilters[id].UnMark();
					}
				}
			}

			foreach (var filter in filters)
			{
				var filterBundle = new JsonBundle();
				FilterBase filterBase = filter.FilterBase;
				var id = filterBase.DocumentNodeId.ToString();

				string name = filter.NameWithoutLineBreaks;
				filterBundle["Id"] = id;
				filterBundle["Name"] = name;

				DataColumn dataColumn = FilterHandle.GetColumnForFilter(filter);
				filterBundle["FullyQualifiedName"] = dataColumn.EscapedQualifiedName;

				if (pendingFilters.ContainsKey(id))
				{
					filterBundle["Pending"] = true;
				}
				else
				{
					StringBuilder builder = new StringBuilder();
					// Builds the filter's init script from its current state.
					visibleFilters[id].InitializeFilter(filterBase, builder, RenderPurpose.Display);

					// Height is read after InitializeFilter, so it reflects the rendering that was
					// just done.
					filterBundle["Height"] = filterBase.ClientHeight;
					filterBundle["InitScript"] = builder.ToString();
				}

				bundles.Add(filterBundle);
			}

			return bundles;
		}

		private void ModifyFilter(FilterPanel panel, string arguments)
		{
			JsonBundle argsJson = JsonBundle.Deserialize(arguments);
			string id = argsJson.GetString("id");

			FilterBase filter;
			// Edits are dropped silently if the filter no longer exists or the client never
			// initialized it.
			if (!panel.TryGetFilter(id, out filter))
			{
				return;
			}

			VisibleFilter visibleFilter;
			if (TryGetVisibleFilter(id, out visibleFilter))
			{
				visibleFilter.ModifyFilter(argsJson, this.viewContext, "FilterPanel");
			}
		}

		private JsonBundle ReadFromFilter(FilterPanel filterPanel, string filterId, string args)
		{
			FilterBase filter;
			// Both the model filter and its VisibleFilter must exist; otherwise the result is
			// null, and callers turn that into an empty read.
			if (!filterPanel.TryGetFilter(filterId, out filter))
			{
				return null;
			}

			VisibleFilter visibleFilter;
			if (TryGetVisibleFilter(filterId, out visibleFilter))
			{
				return visibleFilter.ReadFromFilter(args, this.viewContext);
			}

			return null;
		}

		private void CleanupVisibleFilters()
		{
			lock (this.visibleFilters)
			{
				using (var toDispose = new Elteno.Dxp.Internal.Utilities.Collections.DisposableCollection())
				{
					// Don't remove filters currently pending for visualization, they may be part of a filter type change.
					List<VisibleFilter> filtersToDispose = new List<VisibleFilter>();
					foreach (var visibleFilter in this.visibleFilters)
					{
						if (!visibleFilter.FilterAttached)
						{
							filtersToDispose.Add(visibleFilter);
							toDispose.Add(visibleFilter);
						}
					}

					// Removal happens after the scan, because the list cannot change while it is
					// being enumerated.
					foreach (var filter in filtersToDispose)
					{
						this.visibleFilters.Remove(filter);
					}
				}
			}
		}

		private void ResetVisibleFilters(Elteno.Dxp.Internal.Utilities.Collections.IImmutableSet<string> filters = null)
		{
			DateTime now = DateTime.UtcNow;

			bool anyMarkedAsExpiring = false;
			lock (this.visibleFilters)
			{
				// Null means mark all. Otherwise only entries whose id is in the set are marked,
				// and all of them get the same timestamp.
				var filtersToMark = this.visibleFilters.Where(vf => filters == null || filters.Contains(vf.Id));
				foreach (var visibleFilter in filtersToMark)
				{
					visibleFilter.Mark(now);
					anyMarkedAsExpiring = true;
				}
			}

			// At most one sweep is pending at a time; a sweep already scheduled will also pick up
			// these marks.
			if (this.cleanupTimer == null && anyMarkedAsExpiring)
			{
				this.cleanupTimer = new System.Threading.Timer(this.Sweep, null, 5000, System.Threading.Timeout.Infinite);
			}
		}

		private void Sweep(object args)
		{
			// Runs on a thread-pool thread, so the application thread's identity is taken on
			// before touching filters.
			ApplicationThread.GetImpl().ApplicationThreadSettings.ImpersonateWithNoCheck(() =>
			{
				using (var toDispose = new Elteno.Dxp.Internal.Utilities.Collections.DisposableCollection())
				{
					bool anyMarkedButNotExpired = false;
					// Cleared before scanning, so a ResetVisibleFilters call made during the sweep
					// can schedule its own timer.
					this.cleanupTimer = null;
					lock (this.visibleFilters)
					{
						// Expired reports through anyMarkedButNotExpired whether an entry is still
						// waiting. For example, an entry marked two seconds before this sweep
						// survives it and causes the timer to be re-armed for another 5000 ms.
						var toRemove = new List<VisibleFilter>(this.visibleFilters.Where(vf => vf.Expired(ref anyMarkedButNotExpired)));
						toDispose.AddRange(toRemove);
						foreach (var vf in toRemove)
						{
							this.visibleFilters.Remove(vf);
						}
					}

					// Removed entries are disposed when the using block ends, after the lock has
					// been released.
					if (anyMarkedButNotExpired)
					{
						this.cleanupTimer = new System.Threading.Timer(this.Sweep, null, 5000, System.Threading.Timeout.Infinite);
					}
				}
			});
		}

		private void SetupPageEventHandlers()
		{
			// Handlers for the previous page are dropped and its rendered filters marked before
			// the new page is inspected. Without an active panel, nothing is registered and
			// visibility stays false.
			DisposePageEventManager();
			ResetVisibleFilters();

			HandleVisibilityChange();

			Page page = Model.ActivePageReference;
			if (page == null)
			{
				return;
			}

			FilterPanel filterPanel = page.FilterPanel;
			if (filterPanel == null)
			{
				return;
			}

			// Any change to the search, the scheme menu, tables, group structure or names, or item
			// visibility rebuilds the panel.
			Trigger collectionsChange = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(filterPanel, FilterPanel.PropertyNames.InteractiveSearchPattern),
				Trigger.CreatePropertyTrigger(filterPanel.FilteringSchemes, FilteringSchemeCollection.PropertyNames.FilteringSchemeMenuVisible),
				Trigger.CreateSubTreeTrigger(filterPanel, typeof(TableGroupCollection), TableGroupCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(filterPanel, typeof(FilterGroupItem), FilterGroupItem.PropertyNames.Visible),
				Trigger.CreateSubTreeTrigger(filterPanel, typeof(FilterGroup), FilterGroup.PropertyNames.Expanded, FilterGroup.PropertyNames.Name),
				Trigger.CreateSubTreeTrigger(filterPanel, typeof(FilterGroupItemCollection), FilterGroupItemCollection.PropertyNames.Items)
				);

			// Mutable property triggers follow the current filtering scheme, so switching schemes
			// re-targets the nested filter triggers.
			Trigger modelChange = Trigger.CreateMutablePropertyTrigger<FilteringScheme>(filterPanel, FilterPanel.PropertyNames.FilteringSchemeReference, filteringScheme =>
				Trigger.CreateCompositeTrigger(
					Trigger.CreateSubTreeTrigger(filteringScheme, typeof(Filter), Filter.PropertyNames.Name, Filter.PropertyNames.FilterBase),
					Trigger.CreateSubTreeTrigger(filteringScheme, typeof(FilterCollection), FilterCollection.PropertyNames.Items),
					Trigger.CreateMutablePropertyTrigger<DataFilteringSelection>(filteringScheme, FilteringScheme.PropertyNames.FilteringSelectionReference, DataSelection.PropertyNames.Name)
				)
			);

			DataTableCollection dataTables = filterPanel.Context.GetService<DataManager>().Tables;
			Trigger dataTablesChange = Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(dataTables, typeof(DataTable), DataTable.PropertyNames.Name),
				Trigger.CreateSubTreeTrigger(dataTables.Groups, typeof(DataTableGroup), DataTableGroup.PropertyNames.Color)
			);

			this.pageEventManager = new ExternalEventManager();
			this.pageEventManager.AddThreadSafeEventHandler(this.Model, this.HandleModelChange, Trigger.CreateCompositeTrigger(collectionsChange, dataTablesChange, modelChange));

			// Height changes only ask the client to re-measure; they do not rebuild the panel.
			Trigger filteringChanged = Trigger.CreateMutablePropertyTrigger<FilteringScheme>(filterPanel, FilterPanel.PropertyNames.FilteringSchemeReference, filteringScheme =>
				Trigger.CreateSubTreeTrigger(filteringScheme, typeof(FilterBase), FilterBase.PropertyNames.ClientHeightRelay));
			this.pageEventManager.AddThreadSafeEventHandler(this.Model, this.HandleFilterHeightChange, filteringChanged);

			Trigger activeTableChanged = Trigger.CreatePropertyTrigger(this.Model, Document.PropertyNames.ActiveDataTableReference);
			this.pageEventManager.AddThreadSafeEventHandler(this.Model, this.HandleActiveTableChange, activeTableChanged);

			Trigger visibilityChanged = Trigger.CreatePropertyTrigger(filterPanel, Panel.PropertyNames.PanelState, Panel.PropertyNames.Visible);
			this.pageEventManager.AddThreadSafeEventHandler(this.Model, this.HandleVisibilityChange, visibilityChanged);
		}

		private void SetupRelationsEventHandlers()
		{
			DataRelationCollection dataRelations = this.Model.Data.Relations;
			Trigger trigger = Trigger.CreatePropertyTrigger(dataRelations, DataRelationCollection.PropertyNames.Items);
			// Adding, removing or editing a relation changes the relation icons, so the panel is
			// rebuilt.
			Trigger childTrigger = Trigger.CreateSubTreeTrigger(dataRelations, typeof(DataRelation), DataRelation.PropertyNames.Expression, DataRelation.PropertyNames.IsValid, DataRelation.PropertyNames.LeftTable, DataRelation.PropertyNames.RightTable);

			this.AddEventHandler(this.HandleModelChange, trigger, childTrigger);
		}

		private bool TryGetVisibleFilter(string filterId, out VisibleFilter visibleFilter)
		{
			lock (this.visibleFilters)
			{
				// Returns the first entry with this id; the lookup is done under the lock, the use
				// of the result is not.
				visibleFilter = this.visibleFilters.FirstOrDefault(vf => vf.Id == filterId);
			}

			return visibleFilter != null;
		}

		private void UpdateFilter(string idString)
		{
			VisibleFilter visibleFilter;
			lock (this.visibleFilters)
			{
				visibleFilter = this.visibleFilters.FirstOrDefault(f => f.Id == idString);
			}
			// Unknown ids are ignored. The update itself runs outside the lock, as in
			// ReadFromFilter and ModifyFilter.
			if (visibleFilter != null)
			{
				visibleFilter.Update(false);
			}
		}
	}
}
