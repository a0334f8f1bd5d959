/*
 * Answers yes/no questions about the state of an analysis application, mostly whether a command
 * should be enabled. The constructor resolves the connectivity, library, bookmark and preference
 * services once. Document state is read fresh through the Document property on every call, so each
 * answer reflects the document open at that moment, which may be none. Many checks first consult
 * an optional data-canvas predicate, supplied later through SetDataCanvasVisibilityPredicate, and
 * return false while it reports the canvas visible.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.UserDirectory;
using UserActions = Elteno.Dxp.Application.UserActions;

namespace Elteno.Dxp.Web {
	internal sealed class ApplicationPredicates {
		private readonly AnalysisApplication analysisApplication;
		private readonly BookmarkManager bookmarkManager;
		private readonly ConnectivityService connectivityService;
		private readonly TcsLibraryManager tcsLibraryService;
		/// <summary>
		/// Evaluated at most once per instance, on the first read of Value; the cached answer is
		/// kept even if connectivity or the signed-in principal changes later.
		/// </summary>
		private readonly Lazy<bool> isPasswordModificationSupported;
		/// <summary>
		/// Not readonly because it is assigned after construction; while it is null the data canvas
		/// counts as not visible.
		/// </summary>
		private Func<bool> isDataCanvasVisible;
		private readonly ApplicationPreferences applicationPreferences;

		public ApplicationPredicates(AnalysisApplication analysisApplication) {
			Robustness.ValidateArgumentNotNull(nameof(analysisApplication), analysisApplication);
			this.analysisApplication = analysisApplication;
			this.connectivityService = analysisApplication.RequireService<ConnectivityService>();
			this.tcsLibraryService = analysisApplication.RequireService<TcsLibraryManager>();
			this.bookmarkManager = analysisApplication.RequireService<BookmarkManager>();
			PreferenceManager preferenceManager = this.analysisApplication.RequireService<PreferenceManager>();
			this.applicationPreferences = preferenceManager.GetPreference<ApplicationPreferences>();
			// The directory service is queried only when online with a current principal. A
			// UserDirectoryServiceException is swallowed and yields false, and that false then
			// stays cached for this instance.
			this.isPasswordModificationSupported = new Lazy<bool>(() => {
				EltenoPrincipal principal = EltenoPrincipal.Current;
				if (this.connectivityService.IsOnline && principal != null) {
					try {
						return principal.GetWebService<UserDirectoryService>().IsPasswordModificationSupported();
					} catch (UserDirectoryServiceException) {
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Deliberately not cached: each predicate sees whatever document the application holds
		/// now, and many callers guard against null.
		/// </summary>
		private Document Document {
			get { return this.analysisApplication.Document; }
		}

		/// <summary>
		/// A mod visualization with no mod reference is rejected outright. Any other visual needs a
		/// Visualization with a data table, plus either tabular export support or at least one
		/// marked row. A visual that does not convert to Visualization gives false.
		/// </summary>
		public static bool IsVisualExportable(Visual visual) {
			Visualization visualization = visual.As<Visualization>();
			// Mods without a mod reference are not exportable
			if (visualization is ModVisualization mod && mod.ModReference == null) {
				return false;
			}
			return visualization != null && visualization.Data.DataTableReference != null && (visualization is IExportableTabularVisualization || visualization.Data.HasMarkedRows);
		}

		public bool ViewVersionHistoryIsEnabled() {
			// A missing connectivity service, server or manifest means versioning counts as
			// disabled.
			if (this.connectivityService?.Server?.InnerManifest == null) {
				return false;
			}

			return this.connectivityService.Server.InnerManifest.LibraryVersioningEnabled;
		}

		public bool IsLibraryFavoritesEnabled() {
			return this.connectivityService?.Server?.InnerManifest?.LibraryFavoritesEnabled ?? false;
		}

		public bool LibraryFavoritesCountIsEnabled() {
			return this.connectivityService?.Server?.InnerManifest?.LibraryFavoritesCountEnabled ?? false;
		}

		public bool DxpIsSavedInLibrary() {
			// A null anywhere in the chain compares unequal to Library, so an unsaved document
			// gives false.
			return this.analysisApplication?.DocumentManager?.DocumentSaveLocation?.OriginType == global::Elteno.Dxp.Internal.DocumentLocationType.Library;
		}

		public bool UserHasWritePermission() {
			return LibraryUtils.HasWriteAccess(this.analysisApplication);
		}

		public bool ActiveDataTableExists() {
			return this.Document?.ActiveDataTableReference != null;
		}

		public bool ActiveDataTableIsExternal() {
			var activeDataTable = this.Document?.ActiveDataTableReference;
			return activeDataTable != null && activeDataTable.IsExternal;
		}

		public bool ActiveFilteringSelectionExists() {
			return this.Document?.ActiveFilteringSelectionReference != null;
		}

		public bool ActiveMarkingExists() {
			return this.Document?.ActiveMarkingSelectionReference != null;
		}

		public bool ActivePageExists() {
			return this.Document?.ActivePageReference != null;
		}

		/// <summary>
		/// A visual may exist without being a Visualization; only visuals that convert to one count
		/// as a valid plot.
		/// </summary>
		public bool ActiveValidPlotExists() {
			if (!this.ActiveVisualExists()) {
				return false;
			}
			return this.Document?.ActiveVisualReference?.As<Visualization>() != null;
		}

		public bool ActiveVisualExists() {
			return this.Document?.ActiveVisualReference != null;
		}

		public bool DocumentDataExists() {
			return this.Document?.Data != null;
		}

		public bool DocumentExists() {
			return this.Document != null;
		}

		public bool IsCommentsEnabled() {
			// The document must have at least one page before the bookmark manager is asked about
			// comments.
			return this.Document != null && this.Document.Pages.Any() && this.bookmarkManager.IsCommentsAvailableForCurrentUserAndAnalysis();
		}

		public bool IsInsightsForMarkingEnabled(Visualization visualization) {
			// Insights are ruled out first by preference: the service mode is Off or marked-data
			// insights are disabled. Streaming and external tables are excluded after that, and
			// the final answer depends on whether the marking may select rows in the
			// visualization's table.
			if (visualization == null || this.applicationPreferences.InsightServiceExecutionMode == InsightServiceExecutionMode.Off || this.applicationPreferences.InsightsForMarkedDataEnabled == false) {
				return false;
			}
			var dataTable = visualization.Data.DataTableReference;
			if (dataTable == null) {
				return false;
			}

			if (dataTable.IsContinuousStreaming || dataTable.IsExternal) {
				return false;
			}

			var markingRef = visualization.Data.MarkingReference;
			if (markingRef == null) {
				return false;
			}

			return markingRef.MayHaveValidSelection(dataTable);
		}

		public bool IsCopyEnabled() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			var document = this.Document;
			if (document == null) {
				return false;
			}
			if (!this.ActiveValidPlotExists()) {
				return false;
			}
			Visualization visualization = document.ActiveVisualReference?.As<Visualization>();
			// Summary tables can be copied without any marked rows; every other visualization
			// needs marked rows.
			if (visualization is SummaryTable) {
				return true;
			}
			return visualization != null && visualization.Data.HasMarkedRows;
		}

		public bool IsCopySpecialActiveVisualizationEnabled() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			Document activeDocument = this.Document;
			// Reads PageManager.ActiveVisual instead of ActiveVisualReference and accepts any
			// visual, not just a Visualization.
			if (activeDocument != null && activeDocument.PageManager.ActiveVisual != null) {
				return true;
			}
			return false;
		}

		public bool IsCopySpecialAllRowsEnabled() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			return this.DocumentExists() && this.ActiveDataTableExists() && !this.ActiveDataTableIsExternal();
		}

		public bool IsCopySpecialDataForAllItems() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			if (!this.ActiveValidPlotExists()) {
				return false;
			}

			Visualization visualization = this.Document?.ActiveVisualReference?.As<Visualization>();
			// A table plot qualifies only with at least one column, while summary and cross tables
			// always qualify.
			if (visualization is TablePlot tablePlot && tablePlot.TableColumns.Count > 0) {
				return true;
			}

			if (visualization is SummaryTable || visualization is CrossTablePlot) {
				return true;
			}

			return false;
		}

		public bool IsCopySpecialDataForMarkedItemsEnabled() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			if (!this.ActiveValidPlotExists()) {
				return false;
			}

			// Resolves the visual through the active page. Summary tables are excluded here, the
			// opposite of IsCopyEnabled.
			Visualization visualization = this.Document?.ActivePageReference?.ActiveVisualReference?.As<Visualization>();
			if (visualization == null) {
				return false;
			}
			if (visualization is SummaryTable) {
				return false;
			}

			if (visualization.Data.MarkingReference == null) {
				return false;
			}
			if (visualization.Data.DataTableReference == null) {
				return false;
			}

			return visualization.Data.HasMarkedRows;
		}

		public bool IsCopySpecialFilteredRowsEnabled() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			if (this.Document is Document document) {
				var filteringSelection = document.ActiveFilteringSelectionReference;
				if (filteringSelection == null) {
					return false;
				}
				var dataTableReference = document.ActiveDataTableReference;
				if (dataTableReference == null) {
					return false;
				}

				Selection temp;
				// Copy is allowed when the filter cannot be resolved as valid for the table, or
				// when it excludes some rows. A filter that keeps every row makes IsFull true and
				// the result false. If the filter is invalid, short-circuiting means temp is never
				// read.
				bool validFilter = filteringSelection.TryGetSelectionValidInLive(dataTableReference, out temp);
				return !validFilter || !temp.IsFull();
			}
			return false;
		}

		public bool IsCopySpecialMarkedRowsEnabled() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			if (this.Document is Document document && this.ActiveDataTableExists() && !this.ActiveDataTableIsExternal()) {
				// Falls back to the document's default marking when no marking is active.
				var markingRef = document.ActiveMarkingSelectionReference ?? document.Data.Markings.DefaultMarkingReference;
				return markingRef != null && markingRef.MayHaveValidSelection(document.ActiveDataTableReference);
			}
			return false;
		}

		public bool IsDataCanvasVisible() {
			return this.isDataCanvasVisible != null && this.isDataCanvasVisible();
		}

		public bool IsDuplicateVisualizationEnabled() {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			var visualReference = this.Document?.ActiveVisualReference;
			// A visual whose content is a VisualStandIn cannot be duplicated.
			if (visualReference != null && !(visualReference.InternalContent is VisualStandIn)) {
				return true;
			}
			return false;
		}

		public bool IsEditApplyFilterOrganizationEnabled() {
			var document = this.Document;
			if (document == null) {
				return false;
			}
			// Applying a filter organization across pages needs at least two pages, so one page
			// gives false.
			return document.PageManager.Pages.Count > 1;
		}

		public bool IsEditDataTablePropertiesEnabled() {
			// With no document the lifted comparison is null > 0, which evaluates to false.
			return this.Document?.Data.Tables.Count > 0;
		}

		public bool IsEditFilterPanelOrganizeEnabled() {
			var document = this.Document;
			return UserActions.GetFilteringScheme(document) != null;
		}

		/// <summary>
		/// The optional predicate narrows the check by visual type; passing null accepts every
		/// type.
		/// </summary>
		public bool IsEditVisualizationPropertiesEnabled(Predicate<TypeIdentifier> enabled = null) {
			if (this.IsDataCanvasVisible()) {
				return false;
			}
			Visual visual = this.Document?.ActiveVisualReference;
			if (visual == null) {
				return false;
			}
			return enabled == null || enabled(visual.TypeId);
		}

		public bool IsExportEnabled() {
			if (this.Document == null || this.Document.Data.Tables.Count == 0) {
				return false;
			}

			// Any table that is not external can be exported.
			if (this.Document.Data.Tables.Any(t => !t.IsExternal)) {
				return true;
			}

			Page page = this.Document.PageManager.ActivePage;
			if (page == null) {
				return false;
			}

			// When details-on-demand is hidden, at least one visual on the page must pass
			// IsVisualExportable.
			if (!page.DetailsOnDemandPanel.Visible) {
				return page.Visuals.Any(IsVisualExportable);
			}
			// For data exported with details on demand - we always export the document
			return true;
		}

		public bool IsExportToLibraryEnabled() {
			return IsExportEnabled() && IsOnline();
		}

		public bool IsFilterToMarkedRowsEnabled() {
			if (this.Document?.ActiveFilteringSelectionReference == null) {
				return false;
			}
			var activeDataTable = this.Document.ActiveDataTableReference;
			if (activeDataTable == null) {
				return false;
			}
			// Filtering to marked rows needs a local table that auto-creates filters.
			if (activeDataTable.IsExternal || !activeDataTable.AutoCreateFilters) {
				return false;
			}
			var activeMarking = this.Document.ActiveMarkingSelectionReference;
			if (activeMarking == null) {
				return false;
			}
			// The canvas check comes last, after the marking test; the delete and unmark checks
			// below use the same order.
			return activeMarking.MayHaveValidSelection(activeDataTable) && !this.IsDataCanvasVisible();
		}

		public bool IsInsertCalculatedColumnEnabled() {
			var document = this.Document;
			if (document != null) {
				// True as soon as any table reports support for calculated columns; the property
				// name is used as spelled.
				return document.Data.Tables.Any(table => table.Capabilites.SupportsCalculatedColumns);
			}
			return false;
		}

		public bool IsInsertHierarchyColumnEnabled() {
			var document = this.Document;
			return document != null;
		}

		public bool IsMarkedRowsDeleteEnabled() {
			var activeDataTable = this.Document?.ActiveDataTableReference;
			if (activeDataTable == null || activeDataTable.IsExternal) {
				return false;
			}
			var activeMarking = this.Document.ActiveMarkingSelectionReference;
			if (activeMarking == null) {
				return false;
			}
			return activeMarking.MayHaveValidSelection(activeDataTable) && !this.IsDataCanvasVisible();
		}

		public bool IsMarkedRowsInvertEnabled() {
			return this.DocumentExists() && this.ActiveDataTableExists() && this.ActiveMarkingExists() && !this.IsDataCanvasVisible();
		}

		public bool IsMarkedRowsUnmarkEnabled() {
			var activeDataTable = this.Document?.ActiveDataTableReference;
			if (activeDataTable == null) {
				return false;
			}
			var activeMarking = this.Document.ActiveMarkingSelectionReference;
			if (activeMarking == null) {
				return false;
			}
			return activeMarking.MayHaveValidSelection(activeDataTable) && !this.IsDataCanvasVisible();
		}

		public bool IsMarkFilteredRowsEnabled() {
			return this.DocumentExists() && this.DocumentDataExists() && this.ActiveDataTableExists() && this.ActiveMarkingExists() && this.ActiveFilteringSelectionExists() && !this.IsDataCanvasVisible();
		}

		public bool IsOnline() {
			return this.connectivityService.IsOnline;
		}

		public bool IsPasswordModificationSupported() {
			// Checking IsOnline first keeps the lazy value unread while offline, so a first
			// offline call does not fix the cached answer at false.
			return this.IsOnline() && this.isPasswordModificationSupported.Value;
		}

		public bool IsReloadLinkedDataEnabled() {
			if (this.Document == null) {
				return false;
			}

			return this.Document.Data.Tables.Any(dt => dt.CanReloadLinkedData());
		}

		public bool IsReloadAllDataEnabled() {
			if (this.Document == null) {
				return false;
			}

			return this.Document.Data.Tables.Any(dt => dt.CanReloadAllData());
		}

		/// <summary>
		/// With no id, the method only reports whether any account items exist. With an id, it
		/// compares ordinally against account item ids, then preference category ids, then item ids
		/// nested in each category. Example: an id matching only a nested preference item returns
		/// true on the third comparison.
		/// </summary>
		public bool CloudMenuItemsExist(string id = null) {
			var accountItems = this.tcsLibraryService.GetAccountItems();
			if (id == null) {
				return accountItems.Count > 0;
			}
			if (accountItems.FirstOrDefault(item => id.EqualsOrdinal(item.Id)) is { } accountItem) {
				return true;
			}
			var preferenceItems = this.tcsLibraryService.GetItems();
			if (preferenceItems.FirstOrDefault(category => id.EqualsOrdinal(category.Id) || category.Items.FirstOrDefault(item => id.EqualsOrdinal(item.Id)) != null) is { } preferenceItem) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces any earlier predicate; passing null restores the not-visible default.
		/// </summary>
		public void SetDataCanvasVisibilityPredicate(Func<bool> predicate) {
			this.isDataCanvasVisible = predicate;
		}
	}

	internal static class ApplicationPredicatesExtensions {
		public static ApplicationPredicates Predicates(this AnalysisApplication app) {
			// Builds a fresh instance on every call, so services are re-resolved and the
			// password-support cache starts empty each time.
			return new ApplicationPredicates(app);
		}
	}
}
