/*
 * Builds the table that maps each shared web menu item identifier to a handler, so the web client
 * can ask whether an item is enabled, checked or visible and can run its action. Build creates a
 * private instance holding the analysis, customization, application, predicates and data actions,
 * and RegisterMenuItemHandlers then fills a new dictionary with handlers whose delegates call back
 * into this instance. Those delegates read the document through the Document property each time
 * they run, so they act on whatever document is loaded then, not the one present at Build. Some
 * entries are added only when customization flags, predicates checked once during registration, or
 * the internal build flag allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Menus;
using Elteno.Dxp.Application.Mods;
namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Instances come only from Build through the private constructor; afterwards the instance
	/// lives on only through the delegates stored in the returned dictionary.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class SharedMenuItems
	{
		private readonly Elteno.Dxp.Application.Customization.Customization customization;
		private readonly IDataUserActions dataUserActions;
		/// <summary>
		/// Supplies the current document and the services used here, such as bookmarks,
		/// notifications and mod developer settings.
		/// </summary>
		private readonly AnalysisApplication mainApplication;
		private readonly ApplicationPredicates predicates;
		private readonly IWebAnalysis webAnalysis;
		private SharedMenuItems(IWebAnalysis webAnalysis, ApplicationPredicates predicates, IDataUserActions dataUserActions)
		{
			// The analysis is validated before the next two lines read its Customization and
			// AnalysisApplication, so a null argument fails here rather than with a null
			// dereference.
			this.webAnalysis = Robustness.ValidateNotNull<IWebAnalysis>(webAnalysis);
			customization = Robustness.ValidateNotNull<Elteno.Dxp.Application.Customization.Customization>(webAnalysis.Customization);
			mainApplication = Robustness.ValidateNotNull<AnalysisApplication>(webAnalysis.AnalysisApplication);
			this.predicates = Robustness.ValidateNotNull<ApplicationPredicates>(predicates);
			this.dataUserActions = Robustness.ValidateNotNull<IDataUserActions>(dataUserActions);
		}
		/// <summary>
		/// Read afresh on every access and may be null when no document is loaded, which is why
		/// most enable predicates below check it before use.
		/// </summary>
		private Document Document
		{
			get
			{
				return mainApplication.Document;
			}
		}
		/// <summary>
		/// Dictionary.Add is used throughout registration, so registering the same identifier twice
		/// throws ArgumentException and Build fails.
		/// </summary>
		public static Dictionary<MenuItemIdentifier, MenuItemHandler> Build(IWebAnalysis webAnalysis, ApplicationPredicates applicationPredicates, IDataUserActions dataUserActions)
		{
			var obj = new SharedMenuItems(webAnalysis, applicationPredicates, dataUserActions);
			var dictionary = new Dictionary<MenuItemIdentifier, MenuItemHandler>();
			obj.RegisterMenuItemHandlers(dictionary);
			return dictionary;
		}
		/// <summary>
		/// Relies on its enable predicate, IsDeletePageEnabled, having confirmed that an active
		/// page exists.
		/// </summary>
		private void DeletePage()
		{
			Page activePage = Document.PageManager.ActivePage;
			Document.Pages.Remove(activePage);
		}
		/// <summary>
		/// When no document is loaded the null-conditional skips the transaction, yet developer
		/// mode below is still switched on; the new mod visual gets its legend hidden inside the
		/// same transaction that inserts it.
		/// </summary>
		private void DoCreateMod()
		{
			((DocumentNode)mainApplication.Document)?.Transactions.ExecuteTransaction((Executor)delegate
			{
				((Visualization)UserActions.InsertNewVisual(mainApplication.Document, VisualTypeIdentifiers.Mod, "Create Visualization Mod").As<ModVisualization>()).Legend.Visible = false;
			});
			mainApplication.RequireService<ModDeveloperSettings>().DeveloperMode = true;
		}
		/// <summary>
		/// True only when a document exists and the data canvas is hidden; shared as the enable
		/// predicate of several reset, theme and flyout items.
		/// </summary>
		private bool DocumentLoadedNoDataCanvas()
		{
			if (predicates.IsDataCanvasVisible())
			{
				return false;
			}
			return predicates.DocumentExists();
		}
		/// <summary>
		/// The copy is treated as the last page of the collection and then moved to just after the
		/// original, all in one transaction. Example: pages A, B, C with B active (index 1); the
		/// copy lands at index 3 and is moved to index 2, giving A, B, copy, C.
		/// </summary>
		private void DuplicatePage()
		{
			Page activePage = Document.PageManager.ActivePage;
			if (!(activePage != null))
			{
				return;
			}
			((DocumentNode)activePage).Transactions.ExecuteTransaction((Executor)delegate
			{
				PageCollection pageCollection = ((DocumentNode)activePage).GetAncestor<PageCollection>();
				pageCollection.AddDuplicate(activePage);
				int pageIndex = ((DocumentNodeListBase<Page>)pageCollection).IndexOf(activePage);
				pageCollection.Move(((DocumentNodeListBase<Page>)pageCollection).Count - 1, pageIndex + 1);
			});
		}
		private void EditResetAllFilters()
		{
			UserActions.ResetAllFilters(Document);
		}
		private void EditResetAllMarkings()
		{
			UserActions.ResetAllMarkings(Document);
		}
		/// <summary>
		/// Each null-conditional makes this a no-op when there is no document, active page or
		/// filter panel; the null table group is passed straight to the filter panel.
		/// </summary>
		private void EditResetVisibleFilters()
		{
			Document?.ActivePageReference?.FilterPanel?.ResetAllVisibleFiltersWithNotifyNonResettable((TableGroup)null);
		}
		private void FilterToMarkedRows()
		{
			FilterToRows(true);
		}
		/// <summary>
		/// Rechecks the enable predicate so a direct invocation while disabled does nothing; true
		/// keeps the marked rows (Filter To), false keeps the unmarked ones (Filter Out).
		/// </summary>
		private void FilterToRows(bool filterToMarked)
		{
			if (!IsFilterToMarkedRowsEnabled())
			{
				return;
			}
			UserActions.FilterToRows(Document, filterToMarked);
		}
		private void FilterToUnmarkedRows()
		{
			FilterToRows(false);
		}
		/// <summary>
		/// The lifted comparison yields false whenever the document or active page is null, and
		/// page is then null too. Example: with threshold 2, a page holding one visual gives 1
		/// &gt;= 2, false; no page gives null &gt;= 2, also false.
		/// </summary>
		private bool HasActiveWorksheetAndAnyVisualizations(int hasAtLeastVisualizationCount, out Page page)
		{
			page = Document?.PageManager.ActivePage;
			return page?.Visuals.Count >= hasAtLeastVisualizationCount;
		}
		/// <summary>
		/// Checks run cheapest first: document, data canvas, at least one page (Any with an
		/// always-true lambda is a non-empty test), then the optional bookmark service, which
		/// GetService may return as null.
		/// </summary>
		private bool IsCommentsModeEnabled()
		{
			if (!predicates.DocumentExists())
			{
				return false;
			}
			if (predicates.IsDataCanvasVisible())
			{
				return false;
			}
			if (!Document.Pages.Any((Page p) => true))
			{
				return false;
			}
			BookmarkManager bookmarkManager = mainApplication.GetService<BookmarkManager>();
			if (bookmarkManager == null)
			{
				return false;
			}
			return bookmarkManager.IsCommentsAvailableForCurrentUserAndAnalysis();
		}
		private bool IsDeletePageEnabled()
		{
			if (predicates.IsDataCanvasVisible())
			{
				return false;
			}
			return predicates.ActivePageExists();
		}
		private bool IsDuplicatePageEnabled()
		{
			if (predicates.IsDataCanvasVisible())
			{
				return false;
			}
			return predicates.ActivePageExists();
		}
		private bool IsFilterToMarkedRowsEnabled()
		{
			return predicates.IsFilterToMarkedRowsEnabled();
		}
		/// <summary>
		/// Enabled only when there is an active visual, the active page is not showing a maximized
		/// visual, at least one splitter can take a fixed position, and the data canvas is hidden.
		/// </summary>
		private bool IsFixedSplitterPositionEditModeEnabled()
		{
			if (mainApplication.Document == null || mainApplication.Document.ActiveVisualReference == null)
			{
				return false;
			}
			Page activePageReference = mainApplication.Document.ActivePageReference;
			if (activePageReference == null || (bool)activePageReference.ShowActiveVisualMaximized)
			{
				return false;
			}
			if (!activePageReference.Splitters.Any((SplitterModel s) => s.CanHaveFixedPosition))
			{
				return false;
			}
			return !predicates.IsDataCanvasVisible();
		}
		/// <summary>
		/// Annotations need at least one visual on the active page.
		/// </summary>
		private bool IsInsertAnnotationEnabled()
		{
			if (predicates.IsDataCanvasVisible())
			{
				return false;
			}
			if (Document == null || Document.PageManager.Pages.ActivePage == null)
			{
				return false;
			}
			return Document.PageManager.Pages.ActivePage.Visuals.Count > 0;
		}
		/// <summary>
		/// Needs at least two visuals; with one there is nothing to maximize over.
		/// </summary>
		private bool IsMaximizeActiveVisualizationEnabled()
		{
			if (HasActiveWorksheetAndAnyVisualizations(2, out var _))
			{
				return !predicates.IsDataCanvasVisible();
			}
			return false;
		}
		/// <summary>
		/// New pages are offered only when pages are navigated as tabs.
		/// </summary>
		private bool IsNewPageEnabled()
		{
			if (predicates.IsDataCanvasVisible())
			{
				return false;
			}
			Document document = Document;
			if (document != null)
			{
				return document.PageManager.NavigationMode == PageNavigationMode.Tabs;
			}
			return false;
		}
		private bool IsSetCustomThemeEnabled()
		{
			if (predicates.IsDataCanvasVisible())
			{
				return false;
			}
			Document document = Document;
			if (document != null)
			{
				return document.HasCustomStyles;
			}
			return false;
		}
		/// <summary>
		/// Requires two or more visuals and that the page reports the even layout as possible; the
		/// side-by-side and stacked variants below differ only in the tile mode.
		/// </summary>
		private bool IsTilePlotsEvenlyEnabled()
		{
			if (HasActiveWorksheetAndAnyVisualizations(2, out var page))
			{
				if (page.LayoutPossible(TileMode.Evenly))
				{
					return !predicates.IsDataCanvasVisible();
				}
				return false;
			}
			return false;
		}
		private bool IsTilePlotsSideBySideEnabled()
		{
			if (HasActiveWorksheetAndAnyVisualizations(2, out var page))
			{
				if (page.LayoutPossible(TileMode.Horizontally))
				{
					return !predicates.IsDataCanvasVisible();
				}
				return false;
			}
			return false;
		}
		private bool IsTilePlotsStackedEnabled()
		{
			if (HasActiveWorksheetAndAnyVisualizations(2, out var page))
			{
				if (page.LayoutPossible(TileMode.Vertically))
				{
					return !predicates.IsDataCanvasVisible();
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// Maps the tile mode to a log label: Vertically gives "Stacked", Horizontally gives
		/// "Side-by-side", Evenly gives the enum name; any other value logs an empty string. The
		/// title is null when no page is active.
		/// </summary>
		private void LogArrangeVisualization(TileMode tileMode, string origin)
		{
			string item = string.Empty;
			switch (tileMode)
			{
			case TileMode.Vertically:
				item = "Stacked";
				break;
			case TileMode.Horizontally:
				item = "Side-by-side";
				break;
			case TileMode.Evenly:
				item = tileMode.ToString();
				break;
			}
			AnalysisApplication.LogAction(AnalysisAction.ArrangeVisualizations, success: true, Document.ActivePageReference?.Title, item, origin);
		}
		/// <summary>
		/// The action repeats its enable predicate, as do the unmark and mark-filtered actions
		/// below, so a call while disabled is ignored.
		/// </summary>
		private void MarkedRowsInvert()
		{
			if (!predicates.IsMarkedRowsInvertEnabled())
			{
				return;
			}
			UserActions.MarkedRowsInvert(Document);
		}
		private void MarkedRowsUnmark()
		{
			if (!predicates.IsMarkedRowsUnmarkEnabled())
			{
				return;
			}
			UserActions.MarkedRowsUnmark(Document);
		}
		private void MarkFilteredRows()
		{
			if (!predicates.IsMarkFilteredRowsEnabled())
			{
				return;
			}
			UserActions.MarkFilteredRows(Document);
		}
		/// <summary>
		/// Flips the maximized flag on the active page; the explicit bool cast reads the property's
		/// current value before negating it.
		/// </summary>
		private void MaximizeActiveVisualization()
		{
			Page activePage = Document.PageManager.ActivePage;
			if (activePage != null)
			{
				activePage.ShowActiveVisualMaximized = !(bool)activePage.ShowActiveVisualMaximized;
			}
		}
		private void NewPage()
		{
			UserActions.AddNewPage(Document, true);
		}
		/// <summary>
		/// Each entry pairs an identifier with a handler built by one of three factories;
		/// WithUserActionLogging attaches a callback that receives the invoking origin for action
		/// logging.
		/// </summary>
		private void RegisterMenuItemHandlers(Dictionary<MenuItemIdentifier, MenuItemHandler> registry)
		{
			registry.Add(MenuItemIdentifiers.ViewArrangeVisualizationsEvenly, MenuItemHandler.CreateAuthorHandler((Action)TilePlotsEvenly, IsTilePlotsEvenlyEnabled).WithUserActionLogging(delegate(string origin)
			{
				LogArrangeVisualization(TileMode.Evenly, origin);
			}));
			registry.Add(MenuItemIdentifiers.ViewArrangeVisualizationsSideBySide, MenuItemHandler.CreateAuthorHandler((Action)TilePlotsSideBySide, IsTilePlotsSideBySideEnabled).WithUserActionLogging(delegate(string origin)
			{
				LogArrangeVisualization(TileMode.Horizontally, origin);
			}));
			registry.Add(MenuItemIdentifiers.ViewArrangeVisualizationsStacked, MenuItemHandler.CreateAuthorHandler((Action)TilePlotsStacked, IsTilePlotsStackedEnabled).WithUserActionLogging(delegate(string origin)
			{
				LogArrangeVisualization(TileMode.Vertically, origin);
			}));
			registry.Add(MenuItemIdentifiers.ViewArrangeVisualizationsMaximizeActive, MenuItemHandler.CreateAuthorHandler((Action)MaximizeActiveVisualization, IsMaximizeActiveVisualizationEnabled));
			registry.Add(MenuItemIdentifiers.InsertNewPage, MenuItemHandler.CreateAuthorHandler((Action)NewPage, IsNewPageEnabled).WithUserActionLogging(delegate(string origin)
			{
				AnalysisApplication.LogAction(AnalysisAction.CreatePage, success: true, null, null, origin);
			}));
			registry.Add(MenuItemIdentifiers.EditDeletePage, MenuItemHandler.CreateAuthorHandler((Action)DeletePage, IsDeletePageEnabled).WithUserActionLogging(delegate(string origin)
			{
				// The page title is read from the active page at the moment the logging callback
				// runs.
				AnalysisApplication.LogAction(AnalysisAction.DeletePage, success: true, Document.PageManager.ActivePage?.Title, null, origin);
			}));
			registry.Add(MenuItemIdentifiers.InsertDuplicatePage, MenuItemHandler.CreateAuthorHandler((Action)DuplicatePage, IsDuplicatePageEnabled).WithUserActionLogging(delegate(string origin)
			{
				AnalysisApplication.LogAction(AnalysisAction.DuplicatePage, success: true, Document.PageManager.ActivePage?.Title, null, origin);
			}));
			registry.Add(MenuItemIdentifiers.EditResetVisibleFilters, MenuItemHandler.CreateConsumerHandler((Action)EditResetVisibleFilters, DocumentLoadedNoDataCanvas).WithUserActionLogging(delegate(string origin)
			{
				AnalysisApplication.LogAction(AnalysisAction.ResetAllVisibleFilters, success: true, null, null, origin);
			}));
			registry.Add(MenuItemIdentifiers.EditResetAllFilters, MenuItemHandler.CreateAuthorHandler((Action)EditResetAllFilters, DocumentLoadedNoDataCanvas).WithUserActionLogging(delegate(string origin)
			{
				AnalysisApplication.LogAction(AnalysisAction.ResetAllFilters, success: true, null, null, origin);
			}));
			registry.Add(MenuItemIdentifiers.EditResetAllMarkings, MenuItemHandler.CreateConsumerHandler((Action)EditResetAllMarkings, DocumentLoadedNoDataCanvas));
			registry.Add(MenuItemIdentifiers.EditMarkFilteredRows, MenuItemHandler.CreateConsumerHandler((Action)MarkFilteredRows, predicates.IsMarkFilteredRowsEnabled));
			// These lambdas behave the same as passing the predicate methods as method groups.
			registry.Add(MenuItemIdentifiers.EditMarkedRowsUnmark, MenuItemHandler.CreateConsumerHandler((Action)MarkedRowsUnmark, () => predicates.IsMarkedRowsUnmarkEnabled()));
			registry.Add(MenuItemIdentifiers.EditMarkedRowsInvert, MenuItemHandler.CreateConsumerHandler((Action)MarkedRowsInvert, () => predicates.IsMarkedRowsInvertEnabled()));
			registry.Add(MenuItemIdentifiers.EditMarkedRowsFilterTo, MenuItemHandler.CreateAuthorHandler((Action)FilterToMarkedRows, IsFilterToMarkedRowsEnabled));
			registry.Add(MenuItemIdentifiers.EditMarkedRowsFilterOut, MenuItemHandler.CreateAuthorHandler((Action)FilterToUnmarkedRows, IsFilterToMarkedRowsEnabled));
			// For each theme entry the third argument is null and the fourth delegate reports
			// whether that theme is currently active, giving the item its checked state.
			registry.Add(MenuItemIdentifiers.ViewThemeLightLegacy, MenuItemHandler.CreateAuthorHandler((Action)delegate
			{
				SetTheme(KnownTheme.Light);
			}, DocumentLoadedNoDataCanvas, null, delegate
			{
				return IsThemeActive(KnownTheme.Light);
			}));
			registry.Add(MenuItemIdentifiers.ViewThemeLight, MenuItemHandler.CreateAuthorHandler((Action)delegate
			{
				SetTheme(KnownTheme.LightSfx);
			}, DocumentLoadedNoDataCanvas, null, delegate
			{
				return IsThemeActive(KnownTheme.LightSfx);
			}));
			registry.Add(MenuItemIdentifiers.ViewThemeDarkLegacy, MenuItemHandler.CreateAuthorHandler((Action)delegate
			{
				SetTheme(KnownTheme.Dark);
			}, DocumentLoadedNoDataCanvas, null, delegate
			{
				return IsThemeActive(KnownTheme.Dark);
			}));
			registry.Add(MenuItemIdentifiers.ViewThemeDark, MenuItemHandler.CreateAuthorHandler((Action)delegate
			{
				SetTheme(KnownTheme.DarkSfx);
			}, DocumentLoadedNoDataCanvas, null, delegate
			{
				return IsThemeActive(KnownTheme.DarkSfx);
			}));
			// Checked when the document uses custom styles; with no document it reports unchecked.
			registry.Add(MenuItemIdentifiers.ViewThemeCustom, MenuItemHandler.CreateAuthorHandler((Action)SetCustomTheme, IsSetCustomThemeEnabled, null, () => Document?.UseCustomStyles ?? false));
			// The flag is read once here, so changing it later does not add or remove the
			// comment-mode entry.
			if (customization.showCollaboration)
			{
				registry.Add(MenuItemIdentifiers.ToggleCommentMode, MenuItemHandler.CreateConsumerHandler((Action)ToggleCommentMode, IsCommentsModeEnabled, null, GetCommentMode));
			}
			if (customization.showHelp)
			{
				registry.Add(MenuItemIdentifiers.HelpIntroduction, MenuItemHandler.CreateClientHandled(() => true));
			}
			// hideIfDisabled: true asks for the item to be hidden rather than greyed out when its
			// predicate is false.
			registry.Add(MenuItemIdentifiers.ToggleFixedSplitterEditMode, MenuItemHandler.CreateClientHandled(IsFixedSplitterPositionEditModeEnabled, null, hideIfDisabled: true));
			registry.Add(MenuItemIdentifiers.FileLibraryBrowser, MenuItemHandler.CreateClientHandled(predicates.IsOnline));
			registry.Add(MenuItemIdentifiers.InsertAnnotation, MenuItemHandler.CreateClientHandled(IsInsertAnnotationEnabled, null, hideIfDisabled: true));
			registry.Add(MenuItemIdentifiers.ShowDataFlyout, MenuItemHandler.CreateClientHandled(DocumentLoadedNoDataCanvas, null, hideIfDisabled: true));
			registry.Add(MenuItemIdentifiers.ViewThemeEdit, MenuItemHandler.CreateClientHandled(DocumentLoadedNoDataCanvas, null, hideIfDisabled: true));
			registry.Add(MenuItemIdentifiers.ShowDataCanvas, MenuItemHandler.CreateClientHandled(predicates.DocumentExists, null, hideIfDisabled: true));
			registry.Add(MenuItemIdentifiers.FileOpen, MenuItemHandler.CreateClientHandled());
			// Enabled when no document is loaded, or when the analysis is in author mode.
			registry.Add(MenuItemIdentifiers.ShowContentFlyout, MenuItemHandler.CreateClientHandled(() => !predicates.DocumentExists() || webAnalysis.IsInAuthorMode));
			registry.Add(MenuItemIdentifiers.InsertCalculatedColumn, MenuItemHandler.CreateAuthorHandler((Action)dataUserActions.AddCalculatedColumn, predicates.IsInsertCalculatedColumnEnabled));
			// The second argument is a licence check; the item additionally requires the advanced
			// data properties feature.
			registry.Add(MenuItemIdentifiers.InsertHierarchy, MenuItemHandler.CreateClientHandled(predicates.IsInsertHierarchyColumnEnabled, (LicenseManager manager) => manager.IsEnabled(LicensedFeatures.AdvancedDataProperties), hideIfDisabled: true));
			// Only tables that do not embed all their source data are reloaded; the query is lazy
			// and is enumerated by ReloadLinkedData. Enabled in author mode or for analyses that
			// are not shareable, and only when the predicate allows reloading.
			registry.Add(MenuItemIdentifiers.ReloadLinkedData, MenuItemHandler.CreateConsumerHandler((Action)delegate
			{
				dataUserActions.ReloadLinkedData(from dt in Document.Data.Tables
					where !dt.EmbedAllSourceData()
					select dt);
			}, () => (webAnalysis.IsInAuthorMode || !webAnalysis.IsShareable) && predicates.IsReloadLinkedDataEnabled()));
			registry.Add(MenuItemIdentifiers.ReloadAllData, MenuItemHandler.CreateAuthorHandler((Action)delegate
			{
				dataUserActions.ReloadAllData(Document.Data.Tables);
			}, predicates.IsReloadAllDataEnabled));
			registry.Add(MenuItemIdentifiers.ProfileAccount, MenuItemHandler.CreateClientHandled(predicates.IsOnline));
			// Evaluated once at registration, so the team and subscription items exist only if
			// cloud menu items were present at Build.
			if (predicates.CloudMenuItemsExist())
			{
				registry.Add(MenuItemIdentifiers.ProfileTeamMembers, MenuItemHandler.CreateClientHandled());
				registry.Add(MenuItemIdentifiers.ProfileSubscriptions, MenuItemHandler.CreateClientHandled());
			}
			registry.Add(MenuItemIdentifiers.ProfileServerAdmin, MenuItemHandler.CreateClientHandled(predicates.IsOnline));
			registry.Add(MenuItemIdentifiers.ToolsModCreate, MenuItemHandler.CreateAuthorHandler((Action)DoCreateMod, predicates.DocumentExists));
			// Resolved once and captured, so the toggle action and the display-name delegate below
			// share the same settings object.
			ModDeveloperSettings modDeveloperSettings = mainApplication.RequireService<ModDeveloperSettings>();
			MenuItemHandler menuItemHandler = MenuItemHandler.CreateAuthorHandler((Action)delegate
			{
				modDeveloperSettings.DeveloperMode = !modDeveloperSettings.DeveloperMode;
			});
			// Shows the label for disabling while developer mode is on and the label for enabling
			// while it is off.
			menuItemHandler.OverrideDisplayName = () => modDeveloperSettings.DeveloperMode ? WebControlResources.MainFormDisableModsDeveloperMode : WebControlResources.MainFormEnableModsDeveloperMode;
			registry.Add(MenuItemIdentifiers.ToolsModDeveloperMode, menuItemHandler);
			registry.Add(MenuItemIdentifiers.ViewCustomizeToolbar, MenuItemHandler.CreateClientHandled(() => !webAnalysis.IsInMaximizeCanvasMode, (LicenseManager manager) => manager.IsEnabled(LicensedFeatures.CustomizeQuickAccessToolbar)));
			registry.Add(MenuItemIdentifiers.ToolsDeveloperShowConsents, MenuItemHandler.CreateClientHandled(predicates.DocumentExists, null, hideIfDisabled: true));
			// ToggleBackend returns the backend now in use, which the notification names; if no
			// notification service is registered the message is skipped.
			registry.Add(MenuItemIdentifiers.SwitchGraphicsBackend, MenuItemHandler.CreateConsumerHandler((Action)delegate
			{
				GraphicsBackend graphicsBackend = GraphicsFactory.ToggleBackend();
				mainApplication.GetService<NotificationService>()?.AddInformationNotification("Switched graphics backend", string.Format("Switched graphics backend to {0}.", graphicsBackend));
			}));
			if (customization.showToolBar)
			{
				registry.Add(MenuItemIdentifiers.MaximizeCanvas, MenuItemHandler.CreateClientHandled());
			}
			registry.Add(MenuItemIdentifiers.ToolsFind, MenuItemHandler.CreateClientHandled(predicates.DocumentExists, (LicenseManager manager) => manager.IsEnabled(LicensedFeatures.Find)));
			// Feature-toggle menu entries exist only in internal builds.
			if (FeatureToggles.IsInternalBuild)
			{
				RegisterFeatureToggleHandlers(mainApplication.GetService<NotificationService>(), registry);
			}
			registry.Add(MenuItemIdentifiers.FileScriptTrust, MenuItemHandler.CreateClientHandled());
			// Version history is registered only when enabled at Build, and then is enabled only
			// for analyses saved in the library whose user can write to them.
			if (predicates.ViewVersionHistoryIsEnabled())
			{
				registry.Add(MenuItemIdentifiers.ViewVersionHistory, MenuItemHandler.CreateClientHandled(() => predicates.DxpIsSavedInLibrary() && predicates.UserHasWritePermission()));
			}
			registry.Add(MenuItemIdentifiers.FileExportData, MenuItemHandler.CreateClientHandled(predicates.IsExportEnabled, (LicenseManager manager) => manager.IsEnabled(LicensedFeatures.ExportData)));
			// The fourth delegate gates the item on a feature toggle, read each time it is
			// evaluated.
			registry.Add(MenuItemIdentifiers.VisualizationPropertiesPanel, MenuItemHandler.CreateClientHandled(predicates.DocumentExists, null, hideIfDisabled: true, () => FeatureToggles.VisualizationPropertiesPanel));
			registry.Add(MenuItemIdentifiers.ToggleMarkingsPanel, MenuItemHandler.CreateClientHandled(() => Document != null, null, hideIfDisabled: true, () => FeatureToggles.MarkingsPanel));
			registry.Add(MenuItemIdentifiers.ToggleFilteringSchemesPanel, MenuItemHandler.CreateClientHandled(() => Document != null, null, hideIfDisabled: true, () => FeatureToggles.FilteringSchemesPanel));
			registry.Add(MenuItemIdentifiers.FileExportDataToLibrary, MenuItemHandler.CreateClientHandled(predicates.IsExportToLibraryEnabled, (LicenseManager manager) => manager.IsEnabled(LicensedFeatures.SaveToLibrary)));
		}
		/// <summary>
		/// Walks the feature-toggle menu tree depth first: nodes with children are submenus and are
		/// only recursed into, while each leaf gets a handler that flips its value and reports the
		/// new state as checked. Because registry.Add is used, two leaves with the same Id would
		/// throw.
		/// </summary>
		private static void RegisterFeatureToggleHandlers(NotificationService notificationService, Dictionary<MenuItemIdentifier, MenuItemHandler> registry)
		{
			void RegisterSubMenu(IEnumerable<FeatureToggles.MenuNode> nodes)
			{
				foreach (FeatureToggles.MenuNode node in nodes)
				{
					if (node.Children != null)
					{
						RegisterSubMenu(node.Children);
					}
					else
					{
						// Each handler captures its own node, since the foreach variable is fresh
						// per iteration.
						MenuItemIdentifier key = new MenuItemIdentifier(node.Id, true);
						registry.Add(key, MenuItemHandler.CreateConsumerHandler(delegate
						{
							node.Value = !node.Value;
							// Reads the value after flipping, so turning a toggle on reports "ON".
							notificationService.AddInformationNotification(node.Name + " is now turned " + ((!node.Value) ? "OFF" : "ON"));
						}, null, null, () => node.Value));
					}
				}
			}
			RegisterSubMenu(FeatureToggles.GetMenuNodes());
		}
		/// <summary>
		/// Switches the document to its custom styles; the enable predicate requires that the
		/// document has them.
		/// </summary>
		private void SetCustomTheme()
		{
			Document.UseCustomStyles = true;
		}
		private void SetTheme(KnownTheme theme)
		{
			Document.SetTheme(theme);
		}
		private bool IsThemeActive(KnownTheme theme)
		{
			return Document?.IsThemeActive(theme) ?? false;
		}
		/// <summary>
		/// No-op when there is no active page; the two methods below do the same for the other tile
		/// modes.
		/// </summary>
		private void TilePlotsEvenly()
		{
			Document.ActivePageReference?.ApplyLayout(TileMode.Evenly);
		}
		private void TilePlotsSideBySide()
		{
			Document.ActivePageReference?.ApplyLayout(TileMode.Horizontally);
		}
		private void TilePlotsStacked()
		{
			Document.ActivePageReference?.ApplyLayout(TileMode.Vertically);
		}
		/// <summary>
		/// The bookmark service is optional; without it the toggle does nothing.
		/// </summary>
		private void ToggleCommentMode()
		{
			BookmarkManager bookmarkManager = mainApplication.GetService<BookmarkManager>();
			if (bookmarkManager != null)
			{
				bookmarkManager.ToggleCommentsVisible();
			}
		}
		/// <summary>
		/// Reports comments as hidden when the bookmark service is absent, matching
		/// IsCommentsModeEnabled returning false in that case.
		/// </summary>
		private bool GetCommentMode()
		{
			BookmarkManager bookmarkManager = mainApplication.GetService<BookmarkManager>();
			if (bookmarkManager != null)
			{
				return bookmarkManager.CommentsVisible;
			}
			return false;
		}
	}
}
