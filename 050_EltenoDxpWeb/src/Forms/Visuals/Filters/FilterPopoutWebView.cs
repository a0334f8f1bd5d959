/*
 * Serves the client side of a popped-out filter: one filter from the active page's filter panel,
 * shown in a separate client container. At most one popped filter is held, in poppedFilter and
 * poppedFilterId under lockObject; handlers copy both under the lock and then work on the copies.
 * Client requests arrive through InvokeReadImpl (control reads, heights, initialization, context
 * menu) and InvokeModifyImpl (create, modify, close, menu clicks). On each active-page change the
 * handlers are re-registered: filter-scheme triggers call UpdatePoppedFilter when filters change
 * and UpdateFilterHeight when a filter's height changes, and both send script to the client
 * through Update.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Elteno.Dxp.Application.WebView.WebView<Elteno.Dxp.Application.Document>;

namespace Elteno.Dxp.Web.Forms.Visuals.Filters
{
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class FilterPopoutWebView : WebView<Document>
	{
		DisposeTracker disposeTracker;
		/// <summary>
		/// Length of a Guid in its default hyphenated string form, 36 characters.
		/// </summary>
		internal static readonly int GuidLength = Guid.Empty.ToString().Length;

		static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FilterPopoutWebView));

		/// <summary>
		/// Guards poppedFilter and poppedFilterId, which are read and replaced from client request
		/// handlers and from trigger handlers.
		/// </summary>
		readonly object lockObject = new object();
		private readonly FilterContextMenu filterContextMenu;
		/// <summary>
		/// One shared context, passed to every ReadFromFilter and ModifyFilter call on the popped
		/// filter.
		/// </summary>
		readonly FilterViewContext viewContext = new FilterViewContext();

		/// <summary>
		/// Document node id of the popped filter. It is null while a filter is being created from a
		/// column, because CreateFilter clears it before storing a placeholder VisibleFilter.
		/// </summary>
		Guid? poppedFilterId;
		VisibleFilter poppedFilter;


		/// <summary>
		/// Column handed to CreateFilter. UpdatePoppedFilter uses it to find the new filter when
		/// there is no id yet, then clears it.
		/// </summary>
		private DataColumn createdFilterColumn;


		/// <summary>
		/// Holds the handlers registered on the current page's filter panel; it is disposed and
		/// rebuilt on each active-page change.
		/// </summary>
		ExternalEventManager pageEventManager;

		public FilterPopoutWebView(Document model)
			: base(model)
		{
			disposeTracker = DisposeTrackerLog<FilterPopoutWebView>.CreateDisposeTracker();

            // The trigger re-registers handlers whenever the active page changes, and the direct
            // call covers the page that is active at construction.
            AddEventHandler(SetupPageEventHandlers, Trigger.CreatePropertyTrigger(model, Document.PropertyNames.ActivePageReference));
            SetupPageEventHandlers();

            // Scripts produced by the context menu are sent to the client through this view's
            // Update.
            filterContextMenu = FilterContextMenu.Create(Model, Id, script =>
            {
                this.Update(script);
            });
        }

        /// <summary>
        /// Write-only; the value is forwarded to the context menu.
        /// </summary>
        internal bool IsInAuthorMode
        {
            set { this.filterContextMenu.IsInAuthorMode = value; }
        }

		/// <summary>
		/// Returns false with a null panel when the document has no active page.
		/// </summary>
		public bool TryGetFilterPanel(out FilterPanel filterPanel)
		{
			Page page;
			if (!TryGetPage(Model, out page))
			{
				filterPanel = null;
				return false;
			}

			filterPanel = page.FilterPanel;
			return true;
		}

		/// <summary>
		/// Works against the snapshot's active page; with no page, or for an unknown method, the
		/// result is null. The popped filter and its id are copied once under the lock, so every
		/// case sees one consistent pair.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
		{
            if (!TryGetPage(snapshotNode, out var page))
            {
                return null;
            }

            Guid? localPoppedFilterId;
            VisibleFilter localPopedFilter;
            lock (this.lockObject)
            {
                localPoppedFilterId = this.poppedFilterId;
                localPopedFilter = this.poppedFilter;
            }

            switch (method)
			{
				case "ReadControl":
				{
					var argsJson = JsonBundle.Deserialize(args);
					var filteringScheme = page.FilterPanel.FilteringSchemeReference;
					var filterId = argsJson.GetString("id", null);
					var filterArgs = argsJson.GetString("args", null);
                    var readFromFilter = this.ReadFromFilter(localPopedFilter, localPoppedFilterId, filterId, filterArgs, filteringScheme);
					return readFromFilter != null ? readFromFilter.AsReadResult() : null;
				}
				case "BatchReadControl":
				{
					// Each entry's result is stored under its own filter id, and that value is
					// null when the entry is not the popped filter.
					var argss = JsonSerializer.Deserialize<JsonBundle[]>(args);
					var filteringScheme = page.FilterPanel.FilteringSchemeReference;
					var bundle = new JsonBundle();
					foreach (var argsJson in argss)
					{
						var filterId = argsJson.GetString("id", null);
						var filterArgs = argsJson.GetString("args", null);
                        var readFromFilter = this.ReadFromFilter(localPopedFilter, localPoppedFilterId, filterId, filterArgs, filteringScheme);
						bundle[filterId] = readFromFilter;
					}
					return bundle.AsReadResult();
				}
				case "GetFilterHeight":
				{
					var argsJson = JsonBundle.Deserialize(args);
					argsJson.TryGetGuid("id", out Guid id);
					var filterContainerId = argsJson.GetString("filterContainerId", null);

					JsonBundle result = null;
					// Answers only for the container that currently shows the popped filter. The
					// filter is looked up by id in the current scheme, so a deleted filter yields
					// null.
					if (localPopedFilter != null && localPopedFilter.Id == filterContainerId)
					{
						var filter = FindFilter(page.FilterPanel.FilteringSchemeReference, id);
						if (filter != null)
						{
							result = new JsonBundle();
							result["height"] = filter.FilterBase.ClientHeight;
						}
					}

					return result != null ? result.AsReadResult() : null;
				}
				case "InitializeFilter":
				{
					var argsJson = JsonBundle.Deserialize(args);
					argsJson.TryGetGuid("id", out Guid id);
					var filterContainerId = argsJson.GetString("filterContainerId", null);

					var filterPanel = page.FilterPanel;

					VisibleFilter visibleFilter = null;
					Filter filter;
					// Cleanup and replacement happen under one lock, so no reader sees the old
					// VisibleFilter paired with the new id. CleanupPoppedFilter takes the same
					// lock again, which Monitor allows on the same thread. If no filter has this
					// id, poppedFilterId is still set but poppedFilter stays null.
					lock (lockObject)
					{
						CleanupPoppedFilter();
						var filteringScheme = filterPanel.FilteringSchemeReference;
						poppedFilterId = id;
						filter = FindFilter(filteringScheme, id);

						if (filter != null)
						{
							visibleFilter = poppedFilter = new VisibleFilter(ApplicationThread.GetImpl(), DocumentView, filterContainerId,
								filter.FilterBase, script => { this.Update(script); },
								CreateContext(), false, IsStatic);
						}
					}

					if (visibleFilter != null)
					{
						// The initialization script and height are built outside the lock.
						var initializationScript = new StringBuilder();
						visibleFilter.InitializeFilter(filter.FilterBase, initializationScript, RenderPurpose.Display);

						var result = new JsonBundle();
						result["height"] = filter.FilterBase.ClientHeight;
						result["script"] = initializationScript.ToString();
						return result.AsReadResult();
					}

					return null;
				}
                case "GetContextMenu":
                    {
                        var mneuItems = filterContextMenu.GetContextMenu(page.FilterPanel, args);
                        return mneuItems != null ? mneuItems.AsReadResult() : null;
                    }
                default:
					return null;
			}
		}

		/// <summary>
		/// Reads only when a filter is popped, has an id (so it is not mid-creation), and its
		/// container id equals filterId; every other case gives null.
		/// </summary>
		JsonBundle ReadFromFilter(VisibleFilter visibleFilter, Guid? guid, string filterId, string args, FilteringScheme filteringScheme)
		{
			if (visibleFilter != null && guid != null && visibleFilter.Id == filterId)
			{
				return visibleFilter.ReadFromFilter(args, viewContext);
			}
			return null;
		}


		/// <summary>
		/// Refreshes the popped filter and then its height, but only once both the id and the view
		/// are set; a placeholder from CreateFilter is skipped.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
			Guid? localPoppedFilterId;
			VisibleFilter localPopedFilter;
			lock (lockObject)
			{
				localPoppedFilterId = poppedFilterId;
				localPopedFilter = poppedFilter;
			}
			if (localPoppedFilterId != null && localPopedFilter != null)
			{
				localPopedFilter.Update(false);
				UpdateFilterHeight(isStreaming);
			}
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// Args are parsed before the page check; with no active page the request is dropped.
			var objArgs = JsonBundle.Deserialize(args);

			if (!TryGetPage(Model, out var page))
			{
				return;
			}

			switch (method)
			{
				case "CreateFilter":
					CreateFilter(page.FilterPanel, objArgs);
					break;
				case "ModifyControl":
					Guid? localPoppedFilterId;
					VisibleFilter localPopedFilter;
					lock (lockObject)
					{
						localPoppedFilterId = poppedFilterId;
						localPopedFilter = poppedFilter;
					}
					ModifyFilter(page.FilterPanel, objArgs, localPoppedFilterId, localPopedFilter);
					break;
				// Closes only when the given container id matches the popped filter's; see
				// CleanupPoppedFilter.
				case "CloseFilter":
					var closingFilterId = objArgs.GetString("filterContainerId", null);
					CleanupPoppedFilter(closingFilterId);
					break;
				case "ContextMenu":
					this.filterContextMenu.ContextMenuItemClick(args, page.FilterPanel);
					break;
				// Unknown methods are logged at debug level and passed on to the base class.
				default:
					Logger.Debug(Localization.FormatInvariant("InvokeModify (unhandled). args = {0}", args));
					base.InvokeModifyImpl(method, args);
					break;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Page handlers are disposed before the popped filter, under the lock, so the
				// filter is disposed once and the field is left null.
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				DisposePageEventManager();

				lock (lockObject)
				{
					if (poppedFilter != null)
					{
						poppedFilter.Dispose();
						poppedFilter = null;
					}
				}
			}
			base.Dispose(disposing);
		}

		static bool TryGetPage(Document document, out Page page)
		{
			page = document.ActivePageReference;
			return page != null;
		}

		/// <summary>
		/// Flattens every collection in the scheme and returns the first filter whose node id
		/// matches, or null.
		/// </summary>
		static Filter FindFilter(IEnumerable<FilterCollection> filteringScheme, Guid id)
		{
			return filteringScheme.SelectMany(filterCollection => filterCollection).FirstOrDefault(filter => filter.DocumentNodeId.Equals(id));
		}

		/// <summary>
		/// Looks in the scheme entry for the column's own DataTable, found as the column's
		/// ancestor; returns null when that entry has no filter for the column.
		/// </summary>
		static Filter FindFilter(FilteringScheme filteringScheme, DataColumn column)
		{
			var columnDataTable = column.Context.GetAncestor<DataTable>();
			return filteringScheme[columnDataTable].TryGetFilter(column, out var filter)
				? filter
				: null;
		}

		private void DisposePageEventManager()
		{
			if (pageEventManager != null)
			{
				pageEventManager.Dispose();
				pageEventManager = null;
			}
		}

		/// <summary>
		/// Forwards the change only while the popped id still resolves in the current scheme, so a
		/// filter that has been deleted is not modified.
		/// </summary>
		void ModifyFilter(FilterPanel filterPanel, JsonBundle objArgs, Guid? filterId, VisibleFilter visibleFilter)
		{
			var filteringScheme = filterPanel.FilteringSchemeReference;
			if (filterId != null && visibleFilter != null)
			{
				var filter = FindFilter(filteringScheme, filterId.Value);
				if (filter != null)
				{
					visibleFilter.ModifyFilter(objArgs, viewContext, "FilterPopout");
				}
			}
		}

		/// <summary>
		/// With an id, it disposes only when the popped filter's container id matches ordinally.
		/// For example, with "A" popped, a call for "B" returns early and leaves both fields
		/// unchanged. With no id, on a match, or with nothing popped, poppedFilterId is cleared.
		/// </summary>
		private void CleanupPoppedFilter(string id = null)
		{
			lock (lockObject)
			{
				if (poppedFilter != null)
				{
					if (id != null)
					{
						if (!poppedFilter.Id.EqualsOrdinal(id))
						{
							return;
						}
					}

					poppedFilter.Dispose();
					poppedFilter = null;
				}
				poppedFilterId = null;
			}
		}

        /// <summary>
        /// Clears any popped filter, finds the column by id, stores a placeholder VisibleFilter
        /// holding only the container id, then asks the panel to create a filter for the column.
        /// The new filter comes back through the scheme trigger into UpdatePoppedFilter, which
        /// finds it by createdFilterColumn. Guid.Parse throws when the id is missing or malformed.
        /// </summary>
        void CreateFilter(FilterPanel filterPanel, JsonBundle objArgs)
        {
            CleanupPoppedFilter();

            var columnId = Guid.Parse(objArgs.GetString("id", null));
            var filterContainerId = objArgs.GetString("filterContainerId", null);

            var tables = this.Model.Data.Tables;

            DataColumn column = null;
            // Stops at the first table whose columns contain the id. If no table does, nothing is
            // created.
            foreach (var columnDataTable in tables)
            {
                if (columnDataTable.Columns.TryGetValue(columnId, out column))
                {
                    break;
                }
            }

            if (column != null)
            {
                lock (this.lockObject)
                {
                    this.createdFilterColumn = column;
                    this.poppedFilter = new VisibleFilter(this.ApplicationThread.GetImpl(), filterContainerId);
                }

                filterPanel.CreateFiltersWithProgress(new[] { column });
            }
        }

        void SetupPageEventHandlers()
		{
			// On a page change, an open popout is closed on the client and its state is cleared,
			// because its filter belongs to the previous page's scheme.
			DisposePageEventManager();

            lock (lockObject)
            {
                if (poppedFilter != null)
                {
                    Update("Elteno.Filters.FilterPopout.closePoppedFilter();");
                    CleanupPoppedFilter();
                }
            }

			if (TryGetPage(Model, out var page))
			{
				pageEventManager = new ExternalEventManager();

				var filterPanel = page.FilterPanel;
				// Follows whichever FilteringScheme the panel currently references. It fires when
				// any filter's FilterBase or any collection's Items changes within that scheme.
				var filteringSchemeTrigger = Trigger.CreateMutablePropertyTrigger<FilteringScheme>(
					filterPanel,
					FilterPanel.PropertyNames.FilteringSchemeReference,
					filteringScheme => Trigger.CreateCompositeTrigger(
						Trigger.CreateSubTreeTrigger(filteringScheme, typeof(Filter), Filter.PropertyNames.FilterBase),
						Trigger.CreateSubTreeTrigger(filteringScheme, typeof(FilterCollection), FilterCollection.PropertyNames.Items)));
				pageEventManager.AddThreadSafeEventHandler(filterPanel, UpdatePoppedFilter, filteringSchemeTrigger);

				// A separate streaming trigger on each FilterBase's ClientHeightRelay feeds
				// UpdateFilterHeight, passing the isStreaming flag.
				var filteringSchemeTriggerFilterHeight = Trigger.CreateMutablePropertyTrigger<FilteringScheme>(
					filterPanel,
					FilterPanel.PropertyNames.FilteringSchemeReference,
					filteringScheme => Trigger.CreateSubTreeTrigger(filteringScheme, typeof(FilterBase), FilterBase.PropertyNames.ClientHeightRelay));
				pageEventManager.AddThreadSafeStreamingEventHandler(UpdateFilterHeight, filteringSchemeTriggerFilterHeight);
			}
		}

		/// <summary>
		/// Takes the popped filter out of the field under the lock and disposes it through using on
		/// every path; poppedFilterId is left as is. A filter popped by id is found again by id. A
		/// placeholder from CreateFilter has no id, so it is found by createdFilterColumn. If the
		/// filter is gone, the client closes the popout and the state is cleared. Otherwise the
		/// client receives the filter's id, name and base id.
		/// </summary>
		void UpdatePoppedFilter()
		{
			ExchangeSnapshot();

			if (!TryGetPage(Model, out var page))
			{
				return;
			}

			Guid? localPoppedFilterId;
            VisibleFilter filter;
			lock (lockObject)
			{
                filter = poppedFilter;
                localPoppedFilterId = poppedFilterId;
				poppedFilter = null;
			}

			if (filter == null)
			{
				return;
			}

			using (filter)
			{
				var updateScript = new StringBuilder();
				var filteringScheme = page.FilterPanel.FilteringSchemeReference;

                Filter updatedFilter;
				if (localPoppedFilterId.HasValue)
				{
					updatedFilter = FindFilter(filteringScheme, localPoppedFilterId.Value);
				}
				else
				{
					updatedFilter = FindFilter(filteringScheme, createdFilterColumn);
					createdFilterColumn = null;
				}

				if (updatedFilter == null)
				{
					updateScript.Append("Elteno.Filters.FilterPopout.closePoppedFilter(true);");
				    this.Update(updateScript.ToString());

				    this.CleanupPoppedFilter();
				    return;
				}
				else
				{
					var jsonBundle = new JsonBundle();
					jsonBundle["id"] = updatedFilter.DocumentNodeId;
				    jsonBundle["name"] = updatedFilter.NameWithoutLineBreaks;
				    jsonBundle["baseid"] = updatedFilter.FilterBase.DocumentNodeId;

					// filter.Id is the client container id, and this.Id addresses this view on the
					// client.
					updateScript.Append(Localization.FormatInvariant("Elteno.Filters.FilterPopout.updatePoppedFilter('{0}','{1}', {2});",
						filter.Id, this.Id, JsonSerializer.Serialize(jsonBundle)));
					this.Update(updateScript.ToString());
				}
			}
		}


		/// <summary>
		/// Sends a height refresh only while a filter is popped and its id still resolves in the
		/// current scheme. isStreaming is written as a JavaScript boolean literal.
		/// </summary>
		void UpdateFilterHeight(bool isStreaming)
		{
			if (!TryGetPage(Model, out var page))
				return;

			VisibleFilter filter;
			Guid? id;
			lock (lockObject)
			{
				filter = poppedFilter;
				id = poppedFilterId;
			}

			if (filter != null)
			{
				var script = new StringBuilder();
				var filteringScheme = page.FilterPanel.FilteringSchemeReference;
				Filter updatedFilter = null;

				if (id != null)
				{
					updatedFilter = FindFilter(filteringScheme, id.Value);
				}

				if (updatedFilter == null)
				{
					return;
				}

				script.AppendFormat("Elteno.Filters.FilterPopout.updatePoppedFilterHeight({0});", isStreaming ? "true" : "false");
				this.Update(script.ToString());
			}
		}
	}

	/// <summary>
	/// Hosts the popout view as a script node and passes the author-mode flag on to its context
	/// menu.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class FilterPopoutWebViewControl : WebViewControl<Document, FilterPopoutWebView>
	{
		public FilterPopoutWebViewControl(Document model, bool isInAuthorMode)
			: base(model)
		{
			View.IsInAuthorMode = isInAuthorMode;
		}

        /// <summary>
        /// The filter overview uses this id to address the popout.
        /// </summary>
        internal Guid WebViewId => View.Id;
        protected override bool IsScriptNode { get { return true; } }
	}
}
