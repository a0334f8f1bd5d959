using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Web.Forms.Visuals.Filters
{
	/// <summary>
	/// This class handles the WebView for filtering overview rendering.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FilterOverviewWebView : WebView<Document>
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(FilterOverviewWebView));
		private DisposeTracker disposeTracker = DisposeTrackerLog<FilterOverviewWebView>.CreateDisposeTracker();

		private readonly DataPanel dataPanel;
		private Guid? dataTableidGuid;
		private ExternalEventManager pageEventManager;
		private VisibilityAwareStreamingSubscriptionHandle subscriptionHandle;
		private bool includeHiddenFilters;
		private Func<bool> getExpandedState;
		private Action<bool> setExpandedState;
		private Guid filterPopoutId;
		private bool visible;

		/// <summary>
		/// Filters Overview WebView
		/// </summary>
		/// <param name="model">Document  model object.</param>
		public FilterOverviewWebView(Document model)
			: base(model)
		{
			AddEventHandler(SetupEventsAndSubscriptions, Trigger.CreatePropertyTrigger(model, Document.PropertyNames.ActivePageReference));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterOverviewWebView"/> class.
		/// </summary>
		/// <param name="dataPanel">Data panel object.</param>
		public FilterOverviewWebView(DataPanel dataPanel)
			: this(dataPanel.Context.GetAncestor<Document>())
		{
			// This is assigned after the chained constructor has already registered the
			// page-change handler, so that handler may see dataPanel as null if it fires before
			// this point.
			this.dataPanel = dataPanel;
		}

		/// <summary>
		/// Initialize some things for this view. Should only be called by server code.
		/// </summary>
		/// <param name="includeHiddenFilters">Set to true to include hidden filters.</param>
		public void Initialize(bool includeHiddenFilters, Func<bool> getExpandedState, Action<bool> setExpanedState, Guid filterPopoutId)
		{
			this.includeHiddenFilters = includeHiddenFilters;
			this.getExpandedState = getExpandedState;
			this.setExpandedState = setExpanedState;
			this.filterPopoutId = filterPopoutId;

			if (dataPanel != null)
			{
				// The view is linked to a data panel, handle updates to the selected table.
				AddEventHandler(UpdateSelectedTable, Trigger.CreatePropertyTrigger(dataPanel, DataPanel.PropertyNames.SelectedTable));
				// The table id is set before the final SetupEventsAndSubscriptions in Initialize,
				// so the first setup is already restricted to the panel's table.
				UpdateSelectedTable();
			}
			else
			{
				// The view is independent.
				dataTableidGuid = null;
			}

			SetupEventsAndSubscriptions();
		}

		/// <summary>
		/// Retrieve page model if there is such.
		/// </summary>
		/// <param name="filterPanel">The filter panel if the visual exists.</param>
		/// <returns>True if there is a page, otherwise false.</returns>
		public bool TryGetFilterPanel(out FilterPanel filterPanel)
		{
			if (!TryGetPage(Model, out Elteno.Dxp.Application.Page page))
			{
				filterPanel = null;
				return false;
			}

			filterPanel = page.FilterPanel;
			return true;
		}

		/// <summary>
		/// Show the view.
		/// </summary>
		public void Show()
		{
			// Setting visible comes first, because both setups return early while it is false.
			visible = true;
			SetupEventsAndSubscriptions();
			UpdateFilterOverview();
		}

		/// <summary>
		/// Hide the view.
		/// </summary>
		public void Hide()
		{
			visible = false;
			// While hidden, no events or subscriptions are kept, so a hidden view does no update
			// work.
			DisposeEventAndSub();
		}

		/// <inheritdoc />
		protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
		{
			if (method != "GetState")
			{
				return null;
			}

			if (!TryGetPage(snapshotNode, out Elteno.Dxp.Application.Page page))
			{
				// With no active page an empty state is still returned, so the client can render a
				// collapsed, empty overview instead of failing.
				return GetSettings(null, false, false, null, filterPopoutId).AsReadResult();
			}

			Logger.Debug("InvokeRead GetState");
			using (Timing.BeginBlock("FilterOverview.GetState"))
			{
				DataTable dataTable = null;
				if (dataTableidGuid.HasValue)
				{
					snapshotNode.Data.Tables.TryGetValue(dataTableidGuid.Value, out dataTable);
				}

				// The table is looked up in the snapshot document rather than in Model, so the
				// filters read match the snapshot being rendered. If the table no longer exists,
				// dataTable stays null and every table's filters are included.
				return GetSettings(page, getExpandedState(), includeHiddenFilters, dataTable, filterPopoutId).AsReadResult();
			}
		}

		/// <inheritdoc />
		protected override void OnUpdateRequired(bool isStreaming)
		{
			UpdateFilterOverview();
		}

		/// <inheritdoc />
		protected override void InvokeModifyImpl(string method, string args)
		{
			var arguments = JsonBundle.Deserialize(args);
			if (!TryGetPage(Model, out Elteno.Dxp.Application.Page page))
			{
				return;
			}

			switch (method)
			{
				case "ResetFilter":
					Logger.Debug(Localization.FormatInvariant("InvokeModify ResetFilter. args = {0}", args));
					using (Timing.BeginBlock("DataPanel.ResetFilter"))
					{
						OnResetFilter(page.FilterPanel, arguments);
					}

					break;

				case "ToggleFiltersExpanded":
					Logger.Debug(Localization.FormatInvariant("InvokeModify ToggleFiltersExpanded. args = {0}", args));
					using (Timing.BeginBlock("DataPanel.ToggleFiltersExpanded"))
					{
						// The subscription depends on the expanded state, so it is rebuilt right
						// after the toggle.
						setExpandedState(!getExpandedState());
						SetupEventsAndSubscriptions();
						UpdateFilterOverview();
					}

					break;

				default:
					Logger.Debug(Localization.FormatInvariant("InvokeModify (unhandled). args = {0}", args));
					base.InvokeModifyImpl(method, args);
					break;
			}
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				DisposePageEventManager();
				DisposeSubscription();
			}

			base.Dispose(disposing);
		}

		#region Private methods

		private void UpdateSelectedTable()
		{
			var dataTable = dataPanel.SelectedTable;

			if (dataTable == null)
			{
				dataTableidGuid = null;
			}
			else
			{
				dataTableidGuid = dataTable.Id;
			}

			SetupEventsAndSubscriptions();
			UpdateFilterOverview();
		}

		/// <summary>
		/// Retrieve page model if there is such.
		/// </summary>
		/// <param name="document">Document object.</param>
		/// <param name="page">Page object.</param>
		/// <returns>True if there is a page, otherwise false.</returns>
		private static bool TryGetPage(Document document, out Elteno.Dxp.Application.Page page)
		{
			page = document.ActivePageReference;

			return page != null;
		}

		private static bool HasPage(Document document)
		{
			return document.ActivePageReference != null;
		}

		private static Filter FindFilter(IEnumerable<FilterCollection> filteringScheme, Guid id)
		{
			return (from tg in filteringScheme from filter in tg where filter.DocumentNodeId.Equals(id) select filter).FirstOrDefault();
		}

		/// <summary>
		/// Gets the settings from the document
		/// </summary>
		/// <param name="page">Page object.</param>
		/// <param name="includeHiddenFilters">Set to true to include hidden filters.</param>
		/// <param name="dataTable">If specified (non-null), only filters for this table will be included in the result.</param>
		/// <returns>Returns an JSON object.</returns>
		private static JsonBundle GetSettings(Elteno.Dxp.Application.Page page, bool filterExpanded, bool includeHiddenFilters, DataTable dataTable, Guid filterPopoutId)
		{
			var items = new List<JsonBundle>();

			// In the Filter Overview, we want to show filtering per table. If filters are collapsed, a subheader per table is shown. If all
			// filters are expanded, then we don't need to show the table subheaders since the data table names appear on each filter.
			var showMultipleDataTables =
				page != null &&
				dataTable == null && // if the data tables is fetch from a data panel, we don't need a subheader per table, since it's a single table page.
				page.FilterPanel.TableGroups.Count > 1; // If only one data table is used on the page we don't need to add a subheader regardless.

			DataTable currentTable = null;
			var count = 0;
			// The predicate keeps only filters with a FilterSelection, so the count and the item
			// list can be smaller than what the streaming subscription and page triggers track for
			// the same page.
			ProcessModifiedFilters(page, dataTable, includeHiddenFilters,
				filter => filter.FilterSelection != null,
				(filter, table) =>
				{
					if (showMultipleDataTables)
					{
						if (currentTable == null || currentTable != table)
						{
							// Found a new table, add subheader.
							currentTable = table;
							JsonBundle subHeader = new JsonBundle
							{
								["text"] = currentTable.Name,
							};
							items.Add(subHeader);
						}
					}

					// The count covers filter rows only and leaves subheaders out. With two tables
					// holding three modified filters, items has 5 entries and modifiedFilters is
					// 3.
					count++;
					items.Add(new JsonBundle
					{
						["text"] = Strings.Truncate(filter.GetFilteringDescription(), 512),
						["id"] = filter.DocumentNodeId,
						["name"] = filter.NameWithoutLineBreaks,
						["baseid"] = filter.FilterBase.DocumentNodeId,
						["resetEnabled"] = filter.CanBeReset,
					});
				});

			var result = new JsonBundle
			{
				["expanded"] = filterExpanded,
				["includeHidden"] = includeHiddenFilters,
				["filterPopoutId"] = filterPopoutId,
				["modifiedFilters"] = count,
				["items"] = items,
			};

			return result;
		}

		/// <summary>
		/// Process the modified filters or filtered columns for a Page with view predicate.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="dataTable">If non-null, only filters for this table will be included.</param>
		/// <param name="includeHiddenFilters">If true, include modified filters that have been hidden in the panel.</param>
		/// <param name="predicate">Predicate which the filter needs to fulfill (can be <see langword="null"/>).</param>
		/// <param name="action">Action to be invoked for every modified filter.</param>
		private static void ProcessModifiedFilters(Elteno.Dxp.Application.Page page, DataTable dataTable, bool includeHiddenFilters, Func<Filter, bool> predicate, Action<Filter, DataTable> action)
		{
			if (page == null)
				return;

			if (page.FilterPanel.FilteringSchemeReference == null)
				return;

			HashSet<Filter> processedFilters = new HashSet<Filter>();

			void ProcessItem(FilterGroupItem item, DataTable table)
			{
				// A hidden group hides its whole subtree, because recursion stops here before
				// visiting its children.
				if (!includeHiddenFilters && !item.Visible)
					return;

				switch (item)
				{
					case FilterGroup group:
						foreach (var child in group.Items)
						{
							ProcessItem(child, table);
						}

						break;

					case FilterHandle handle:
						var fr = handle.FilterReference;

						// Skipping filters already reported keeps a filter that appears under
						// several handles or groups from being listed or counted twice.
						if (processedFilters.Contains(fr))
							return;

						if (predicate != null && !predicate(fr))
							return;

						// Only filters whose ModifiedSymbols is set are reported. The predicate
						// runs first, so an unmodified filter that fails it is never added to
						// processedFilters.
						if (fr.ModifiedSymbols)
						{
							processedFilters.Add(fr);
							action(fr, table);
						}

						break;
				}
			}

			foreach (var group in page.FilterPanel.TableGroups)
			{
				if (dataTable != null && group.DataTableReference != dataTable)
				{
					continue;
				}

				if (!includeHiddenFilters && !group.Visible)
				{
					continue;
				}

				foreach (var item in group.Items)
				{
					ProcessItem(item, group.DataTableReference);
				}
			}
		}

		private void DisposeEventAndSub()
		{
			DisposePageEventManager();
			DisposeSubscription();
		}

		private void DisposePageEventManager()
		{
			if (pageEventManager != null)
			{
				pageEventManager.Dispose();
				pageEventManager = null;
			}
		}

		private void DisposeSubscription()
		{
			if (subscriptionHandle != null)
			{
				subscriptionHandle.Dispose();
				subscriptionHandle = null;
			}
		}

		private void OnResetFilter(FilterPanel filterPanel, JsonBundle args)
		{
			FilteringScheme filterScheme = filterPanel.FilteringSchemeReference;
			DataTable dataTable = null;

			if (dataTableidGuid.HasValue)
			{
				Model.Data.Tables.TryGetValue(dataTableidGuid.Value, out dataTable);
			}

			// All resets run in one transaction so they apply as a single document change.
			Model.Transactions.ExecuteTransaction(() =>
			{
				// Empty args mean reset all filters. Otherwise args must carry a parseable "id",
				// because Guid.Parse throws on null or malformed text.
				if (args.IsEmpty)
				{
					if (includeHiddenFilters)
					{
						// If hidden filters should be shown we need to modify all filters. 
						AnalysisApplication.LogAction(AnalysisAction.ResetAllFilters, true, null, null, "FilterOverview");
						if (dataTable != null)
						{
							filterScheme[dataTable].ResetAllFilters();
						}
						else
						{
							filterScheme.ResetAllFilters();
						}

						// This checks after the reset: any filter in the affected set that cannot
						// be reset triggers the notification.
						var groupFilters = dataTable == null ? filterScheme.SelectMany(filterCollection => filterCollection) : filterScheme[dataTable];
						if (groupFilters.Any(f => !f.CanBeReset))
						{
							// The reset was ignored since at least one filter might not be filterable.
							FilterPanel.NotifyResetIgnored(Model.Context);
						}
					}
					else
					{
						// If hidden filters should not be shown we need to only modify the filters in the group.
						filterPanel.TableGroups.TryGet(dataTable, out var group);
						AnalysisApplication.LogAction(AnalysisAction.ResetAllVisibleFilters, true, null, null, "FilterOverview");
						filterPanel.ResetAllVisibleFiltersWithNotifyNonResettable(group);
					}
				}
				else
				{
					var id = Guid.Parse(args.GetString("id", null));
					var filter = FindFilter(filterScheme, id);
					if (filter != null)
					{
						AnalysisApplication.LogAction(AnalysisAction.ResetFilter, true, filter.Name, filter.TypeId.Name, "FilterOverview");
						filter.Reset();
					}
				}
			});
		}

		private void UpdateFilterOverview()
		{
			TraceLogger.Trace(Logger, "Update modified filters.");
			// Id is embedded in single quotes, so this relies on Id containing no quote
			// characters.
			string script = Localization.FormatInvariant("Elteno.Filters.FilterOverview.update('{0}');", Id);
			Update(script);
		}

		private void SetupSubscription()
		{
			DisposeSubscription();

			if (!visible)
			{
				return;
			}

			if (!TryGetPage(Model, out Elteno.Dxp.Application.Page page))
			{
				return;
			}

			// Streaming data is only subscribed while the list is expanded and visible, because
			// the collapsed view does not show per-filter descriptions.
			if (getExpandedState == null || !getExpandedState())
			{
				return;
			}

			subscriptionHandle = new VisibilityAwareStreamingSubscriptionHandle(() =>
			{
				DocumentNodeHandle<DataTable> dataTableHandle = null;
				if (TryGetDataTable(out DataTable selectedDataTable))
				{
					dataTableHandle = new DocumentNodeHandle<DataTable>(selectedDataTable);
				}

				// The flag is captured into a local when the subscription is built, so later
				// evaluations use that value.
				var showHidden = includeHiddenFilters;
				return new DynamicStreamingSubscriptionHandle<Elteno.Dxp.Application.Page, FilterBase>(page,
					p =>
					{
						// Return all filters modified filters
						// that are not hidden (unless includeHiddenFilters is true)
						var filters = new List<FilterBase>();
						// The table is resolved again on every evaluation. If it was selected but
						// has since been removed, Node is null and no filters are streamed, rather
						// than falling back to all tables.
						var dataTable = dataTableHandle?.Node;
						if (dataTableHandle == null || dataTable != null)
						{
							ProcessModifiedFilters(p, dataTable, showHidden, null, (filter, table) =>
							{
								filters.Add(filter.FilterBase);
							});
						}
						return filters;
					}, fb => fb.SubscribeToStreamingData(), FilteringTrigger(page.FilterPanel));
			}, DocumentView);
		}

		private bool TryGetDataTable(out DataTable dataTable)
		{
			dataTable = null;
			return dataTableidGuid.HasValue && Model.Data.Tables.TryGetValue(dataTableidGuid.Value, out dataTable);
		}

		private void SetupPageEvents()
		{
			DisposePageEventManager();

			if (!TryGetPage(Model, out Elteno.Dxp.Application.Page page))
			{
				return;
			}

			if (!visible)
			{
				return;
			}

			pageEventManager = new ExternalEventManager();
			// Any filtering change rebuilds this manager, because the set of modified filters, and
			// with it the description triggers below, may have changed.
			pageEventManager.AddThreadSafeEventHandler(page.FilterPanel, () =>
			{
				UpdateFilterOverview();
				// Calling this disposes the manager that raised the event and replaces it with a
				// new one.
				SetupPageEvents();
			}, FilteringTrigger(page.FilterPanel));

			// No need to process active filters, if nothing is filtered.
			if (page.FilterPanel.FilteringSchemeReference == null)
			{
				return;
			}

			var triggers = new List<Trigger>();

			// Add triggers for any other filter properties that is used to generate the filters additionaldescription.
			TryGetDataTable(out var dataTable);
			// Triggers are collected only for filters that are currently modified. A filter
			// becoming modified is caught by the FilteringTrigger handler above, which re-runs
			// this setup.
			ProcessModifiedFilters(page, dataTable, includeHiddenFilters, null, (filter, currentTable) =>
			{
				triggers.Add(filter.FilterBase.GetAdditionalDescriptionTrigger());
			});

			pageEventManager.AddThreadSafeEventHandler(UpdateFilterOverview, Trigger.CreateCompositeTrigger(triggers.ToArray()));
		}

		private void SetupEventsAndSubscriptions()
		{
			// Both setups dispose their previous state first, so calling this repeatedly, for
			// example on page change, expand toggle or table change, never leaves stale handlers
			// behind.
			SetupPageEvents();
			SetupSubscription();
		}

		private Trigger FilteringTrigger(FilterPanel filterPanel)
		{
			var context = filterPanel.Context;
			var dataManager = context.GetService<DataManager>();

			// When hidden filters are included, visibility changes cannot alter the list, so no
			// visibility trigger is needed.
			var filterVisibilityTrigger = includeHiddenFilters == false
				? Trigger.CreateSubTreeTrigger(filterPanel, typeof(FilterGroupItem), FilterGroupItem.PropertyNames.Visible)
				: Trigger.NeverTrigger;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateMutablePropertyTrigger<FilteringScheme>(filterPanel, FilterPanel.PropertyNames.FilteringSchemeReference, fs => Trigger.CreateCompositeTrigger(
					Trigger.CreateSubTreeTrigger(fs, typeof(Filter), Filter.PropertyNames.FilterBase),
					Trigger.CreateSubTreeTrigger(fs, typeof(FilterBase), FilterBase.PropertyNames.FilteredRows),
					Trigger.CreateSubTreeTrigger(fs, typeof(FilterCollection), FilterCollection.PropertyNames.Items))),
				filterVisibilityTrigger,
				Trigger.CreateSubTreeTrigger(dataManager, typeof(DataColumn), DataColumn.PropertyNames.PartialHierarchy));
		}

		#endregion
	}
}
