/*
 * Drives a client-side info bar for a document that shows status labels and page navigation tabs.
 * The constructor subscribes handlers to document and page-manager triggers, and each handler
 * sends a client script call that refreshes the labels, the layout, the theme or the active-page
 * display. The initialization script sends the bar settings first, then a label refresh, then the
 * active-page state. Client requests come back through InvokeModifyImpl, which changes the live
 * page manager, and through InvokeReadImpl, which answers from a document snapshot. The status
 * script carries only the view id, and the label text itself is served by the GetLabels read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Customization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms.Framework
{
    [DoNotUseOutsideAssembly]
    sealed class InfoBarWebView : WebView<Document>
    {
        /// <summary>
        /// Passed to CreateMutablePropertyTrigger below, so that the trigger for whichever table
        /// ActiveDataTableReference holds is built by OnChangeTableReferenceTriggerPrivate.
        /// </summary>
        static readonly ReferenceTriggerDeclarer<DataTable> OnChangeTableReferenceTrigger = OnChangeTableReferenceTriggerPrivate;

        /// <summary>
        /// Taken from the live document at construction, and every modify handler acts on it rather
        /// than on a snapshot.
        /// </summary>
        readonly PageManager pageManager;

        protected override bool EnqueueUpdatesBeforeInitialization { get; } = true;

        public InfoBarWebView(Document document)
            : base(document)
        {
            pageManager = document.PageManager;

            // Covers every input CreateLabels reads: the filtering and marking selections, plus
            // the active table's name, row count and columns.
            Trigger infoBarElementsTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreateMutablePropertyTrigger<DataFilteringSelection>(document, Document.PropertyNames.ActiveFilteringSelectionReference, DataSelection.PropertyNames.Selection),
                Trigger.CreateMutablePropertyTrigger<DataMarkingSelection>(document, Document.PropertyNames.ActiveMarkingSelectionReference, DataSelection.PropertyNames.Selection),
                Trigger.CreateMutablePropertyTrigger(document, Document.PropertyNames.ActiveDataTableReference, OnChangeTableReferenceTrigger));
            // Fires on page title or visibility changes, on changes to the page list, and on a
            // navigation mode change, all of which alter the tabs the client draws.
            Trigger infoBarLayoutTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(pageManager, typeof(Page), Page.PropertyNames.Title),
                Trigger.CreateSubTreeTrigger(pageManager, typeof(Page), Page.PropertyNames.Visible),
                Trigger.CreatePropertyTrigger(pageManager.Pages, DocumentNodeListBase<Page>.PropertyNames.Items, PageCollection.PropertyNames.NavigationMode));
            Trigger themeTrigger = Trigger.CreatePropertyTrigger(
                this.Model,
                Document.PropertyNames.Styles);

            // Title changes are watched here as well as in the layout trigger, so renaming the
            // active page refreshes both the tabs and the active-page name.
            this.EventManager.AddEventHandler(OnActivePageChanged, Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(pageManager, typeof(Page), Page.PropertyNames.Title),
                Trigger.CreatePropertyTrigger(
                    pageManager.Document,
                    Document.PropertyNames.ActivePageReference),
                Trigger.CreatePropertyTrigger(
                    pageManager.Pages,
                    DocumentNodeListBase<Page>.PropertyNames.Items)));

            this.EventManager.AddEventHandler(() =>
            {
                this.Update(GetUpdateStatusLabelsScript());
            }, infoBarElementsTrigger);

            this.EventManager.AddEventHandler(() =>
            {
                this.Update("Elteno.Application.InfoBar.updateLayout('{0}');", this.Id);
            }, infoBarLayoutTrigger);

            this.EventManager.AddEventHandler(() =>
            {
                this.Update("Elteno.Application.InfoBar.updateTheme('{0}');", this.Id);
            }, themeTrigger);
        }

        /// <summary>
        /// Watches the name (the table label), the row count (the total in the row label) and the
        /// column list (the column label); filtered and marked counts come from the selection
        /// triggers instead.
        /// </summary>
        static Trigger OnChangeTableReferenceTriggerPrivate(DataTable dataTable)
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.Name, DataTable.PropertyNames.RowCount),
                Trigger.CreatePropertyTrigger(dataTable.Columns, DataColumnCollection.PropertyNames.Items));
        }

        /// <summary>
        /// Tells which bar position this instance renders. GetInfoBarSettings shows the status bar
        /// or navigation only when the page manager's placement equals this value; for example,
        /// StatusBarOnTop false with RenderAtTop false makes Equals true, so the status bar shows
        /// here if customization allows it.
        /// </summary>
        internal bool RenderAtTop { get; set; }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            var infoBarSettings = GetInfoBarSettings(snapshotNode);
            // Built from the snapshot; with no active page, the title is null and visibility falls
            // back to false.
            var activePageInfo = new ActivePageInfo(
                snapshotNode.PageManager.ActivePage?.Title,
                snapshotNode.PageManager.ActivePage?.Visible ?? false,
                snapshotNode.PageManager.Pages.IndexOf(snapshotNode.PageManager.ActivePage),
                snapshotNode.PageManager.Pages.CanBack(),
                snapshotNode.PageManager.Pages.CanForward());

            // The initialize call comes first so the later label and active-page calls have an
            // initialized bar with this id.
            scriptBuilder.AppendFormat("Elteno.Application.InfoBar.initialize('{0}', {1});", Id, infoBarSettings.ToJson());
            scriptBuilder.Append(GetUpdateStatusLabelsScript());
            scriptBuilder.AppendFormat("Elteno.Application.InfoBar.updateActivePage({0}, '{1}');", activePageInfo.ToJson(), Id);
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            // The base class handles the call before the switch; method names the switch does not
            // list go to the attachment drag-drop handler in the default branch.
            base.InvokeModifyImpl(method, args);

            switch (method)
            {
                case "TabChange":
                    ChangePage(args);
                    break;
                case "HistoryBack":
                    pageManager.Pages.Back();
                    break;
                case "HistoryForward":
                    pageManager.Pages.Forward();
                    break;
                case "TabRename":
                    // The rename is ignored when the new name is blank or whitespace or the index
                    // is out of range. The old title is logged before TitleExpression is
                    // overwritten.
                    var tabRenameArgs = TabRenameArgs.FromJson(args);
                    var index = tabRenameArgs.Index;
                    var renamedTab = tabRenameArgs.NewName;
                    if (!string.IsNullOrWhiteSpace(renamedTab) && IsValidPageIndex(index))
                    {
                        AnalysisApplication.LogAction(AnalysisAction.RenamePage, true, pageManager.Pages[index].Title, renamedTab, "PageTabs");
                        pageManager.Pages[index].TitleExpression = renamedTab;
                    }
                    // Runs whether or not the rename was applied, so the view is invalidated even
                    // for a rejected name.
                    Invalidate();
                    break;
                case "TabMove":
                    var tabMoveArgs = TabMoveArgs.FromJson(args);
                    var fromIndex = tabMoveArgs.Index;
                    var toIndex = tabMoveArgs.To;
                    // Both indices must be valid for the current page count; otherwise the move is
                    // silently dropped.
                    if (IsValidPageIndex(fromIndex) && IsValidPageIndex(toIndex))
                    {
                        pageManager.Pages.Move(fromIndex, toIndex);
                    }
                    break;
                case "ToggleVisibility":
                    ToggleVisibility(args);
                    break;
                case "TabClose":
                    RemovePage(args);
                    break;
                case "NewPage":
                    AnalysisApplication.LogAction(AnalysisAction.CreatePage, true, null, null, "PageTabs");
                    pageManager.Pages.AddNewAutoConfigured();
                    break;
                case "SpawnView":
                    // Uses the document obtained from the IWebAnalysis service rather than
                    // pageManager. An out-of-range PageIndex leaves page null, and that null is
                    // still passed to SpawnWebAnalysisView.
                    var spawnViewArgs = SpawnViewArgs.FromJson(args);
                    var pageIndex = spawnViewArgs.PageIndex;
                    var windowIndex = spawnViewArgs.WindowIndex;
                    var windowAnalysis = this.GetService<IWebAnalysis>();
                    var doc = windowAnalysis.GetService<Document>();
                    Page page = null;
                    if (pageIndex >= 0 && pageIndex < doc.Pages.Count)
                    {
                        page = doc.Pages[pageIndex];
                    }
                    var newUrl = windowAnalysis.SpawnWebAnalysisView(page);
                    // Sends the new URL back together with the client's window index, so the
                    // client can tell which spawned window the location belongs to.
                    Update("Elteno.Application.InfoBar.spawnedWindowLocationReplace({0}, '{1}', '{2}');", windowIndex, newUrl, Id);
                    break;
                case "ChangeNavigationMode":
                    PageNavigationMode pageNavigationMode;
                    // args must name a PageNavigationMode member, or hold a numeric string that
                    // Enum.TryParse accepts; any other text leaves the mode unchanged and logs
                    // nothing.
                    if (Enum.TryParse(args, out pageNavigationMode))
                    {
                        pageManager.NavigationMode = pageNavigationMode;
                        // Reads the mode back after assignment and logs it under a client-facing
                        // label; for example, Links is logged as "stepByStep".
                        switch (pageManager.NavigationMode)
                        {
                            case PageNavigationMode.Tabs:
                                AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "titledTabs", null, "contextMenu");
                                break;
                            case PageNavigationMode.Links:
                                AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "stepByStep", null, "contextMenu");
                                break;
                            case PageNavigationMode.History:
                                AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "historyArrows", null, "contextMenu");
                                break;
                            case PageNavigationMode.Off:
                                AnalysisApplication.LogAction(AnalysisAction.PageNavigationMode, true, "off", null, "contextMenu");
                                break;
                        }                        
                    }
                    break;
                case "TogglePlacementStatus":
                    // args is the placement the client believes is current. Boolean.Parse throws a
                    // FormatException for text other than true or false.
                    var barOnTop = Boolean.Parse(args);
                    // A warning is logged when the client value equals the model value, but the
                    // toggle below runs in either case.
                    if (barOnTop == pageManager.StatusBarOnTop)
                    {
                        AnalysisApplication.Log.Warn(@"Preference state and UI state of tab placement do not match.");
                    }
                    pageManager.StatusBarOnTop = !pageManager.StatusBarOnTop;
                    AnalysisApplication.LogAction(AnalysisAction.StatusBar, true,
                        (pageManager.StatusBarOnTop ? "top" : "bottom"), null, "contextMenu");
                    break;
                case "TogglePlacementNav":
                    // Same pattern as the status-bar toggle: parse the client's value, warn when
                    // it equals the model value, then flip the model value unconditionally.
                    var createTabsOnTop = Boolean.Parse(args);
                    if (createTabsOnTop == pageManager.NavBarOnTop)
                    {
                        AnalysisApplication.Log.Warn(@"Preference state and UI state of tab placement do not match.");
                    }
                    pageManager.NavBarOnTop = !pageManager.NavBarOnTop;
                    AnalysisApplication.LogAction(AnalysisAction.PageNavigation, true, (pageManager.NavBarOnTop ? "top" : "bottom"), null, "contextMenu");
                    break;
                default:
                    var document = this.Model;
                    // The callback receives the dropped bytes and pastes them as a page bookmark
                    // into the live page list.
                    Visuals.AttachmentDragDrop.HandleAttachmentDragDropModify(
                             document, method, args, (bytes, objArgs) =>
                             {
                                 pageManager.Pages.PastePageBookmarkBytes(bytes);
                             });
                    break;
            }
        }

        /// <summary>
        /// Reads are answered from snapshotNode, not from the live pageManager, so the result
        /// matches the snapshot the caller was given.
        /// </summary>
        protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
        {
            switch (method)
            {
                case "GetLabels":
                    // The lazy label sequence is materialized here, so every label is computed at
                    // read time.
                    return CreateLabels(snapshotNode).ToArray().AsReadResult();
                case "GetTabSettings":
                    return new TabSettings(Id, GetInfoBarSettings(snapshotNode)).AsReadResult();
                default:
                    return base.InvokeReadImpl(method, args, snapshotNode, readContext);
            }
        }

        /// <summary>
        /// Every required update, streaming or not, is answered with the same label refresh.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
            this.Update(GetUpdateStatusLabelsScript());
        }

        /// <summary>
        /// Produces one label when there is no active table and one label for an external or
        /// streaming table. An in-memory table gets three labels: filtered rows, marked rows and
        /// columns. A table-name label is appended in either table case when the document holds
        /// more than one table.
        /// </summary>
        static IEnumerable<Label> CreateLabels(Document document)
        {
            var dataTable = document.ActiveDataTableReference;
            if (dataTable == null)
            {
                yield return CreateLabel(WebControlResources.StatusBarNoActiveVisualization, null);
            }
            else
            {
                if (dataTable.IsExternal)
                {
                    var text = dataTable.IsContinuousStreaming ? WebControlResources.StatusBarStreamingDataTable : WebControlResources.StatusBarExternalDataTable;
                    yield return CreateLabel(text, null);
                }
                else
                {
                    // Stays 0 when no filtering selection is active, so the label reads as 0
                    // filtered rows.
                    int filteredRowCount = 0;
                    var filteringSelection = document.ActiveFilteringSelectionReference;
                    if (filteringSelection != null)
                    {
                        filteredRowCount = filteringSelection.GetSelection2(dataTable).CalculateNumberOfIncludedRows(dataTable);
                    }
                    var rowCount = dataTable.RowCount;
                    // The singular format is chosen only when the total is exactly 1. For example,
                    // 1234 of 5000 rows formats as "1,234" and "5,000" with N0 in an English
                    // culture and uses the plural format.
                    var rowCountFormat = rowCount == 1 ? WebControlResources.StatusBarFilteredRowsOfSingleRow : WebControlResources.StatusBarFilteredRowsOfMultipleRows;
                    var rowCountText = Localization.Format(
                        rowCountFormat,
                        filteredRowCount.ToString("N0", Localization.CurrentCulture),
                        rowCount.ToString("N0", Localization.CurrentCulture));
                    yield return CreateLabel(rowCountText, WebControlResources.StatusTextTooltipNumberOfRows);

                    // Stays 0 when no marking selection is active.
                    int markedRowCount = 0;
                    var markingSelection = document.ActiveMarkingSelectionReference;
                    if (markingSelection != null)
                    {
                        markedRowCount = markingSelection.GetSelection2(dataTable).CalculateNumberOfIncludedRows(dataTable);
                    }
                    var markedRowCountText = Localization.Format(
                        WebControlResources.StatusBarMarked,
                        markedRowCount.ToString("N0", Localization.CurrentCulture));
                    yield return CreateLabel(markedRowCountText, WebControlResources.StatusTextTooltipMarkedNumberOfRow);

                    var columnCount = dataTable.Columns.Count;
                    var columnCountText = Localization.Format(
                        WebControlResources.StatusBarColumns,
                        columnCount.ToString("N0", Localization.CurrentCulture));
                    yield return CreateLabel(columnCountText, WebControlResources.StatusTextTooltipNumberOfColumns);
                }

                // The name label is skipped with a single table because it would add nothing.
                if (document.Data.Tables.Count > 1)
                {
                    var tableName = dataTable.Name;
                    yield return CreateLabel(tableName, Localization.Format(WebControlResources.StatusTextTooltipDataTable, tableName));
                }
            }
        }

        /// <summary>
        /// A null or empty tooltip is left unset instead of being assigned.
        /// </summary>
        internal static Label CreateLabel(string text, string tooltip)
        {
            var label = new Label(text, null);
            if (!string.IsNullOrEmpty(tooltip))
            {
                label.Tooltip = tooltip;
            }
            return label;
        }

        string GetUpdateStatusLabelsScript()
        {
            return string.Format("Elteno.Application.InfoBar.updateStatusLabels('{0}');", this.Id);
        }

        /// <summary>
        /// args is JSON with a required integer "index" and an optional "origin". A missing index
        /// throws. An out-of-range index, or the page that is already active, returns without
        /// changing or logging anything.
        /// </summary>
        void ChangePage(string args)
        {
            var first = JsonBundle.Deserialize(args);

            int index;
            if (!first.TryGet("index", out index))
            {
                throw ExceptionHelper.Argument("Not a valid page index.");
            }
            if (!IsValidPageIndex(index))
            {
                return;
            }
            var newPage = pageManager.Pages[index];
            if (Equals(pageManager.ActivePage, newPage))
            {
                return;
            }
            pageManager.ActivePage = newPage;

            string origin;
            // The TryGet result is ignored, so a missing origin is passed on to the log unchanged.
            first.TryGet("origin", out origin);
            AnalysisApplication.LogAction(AnalysisAction.SetPage, true, newPage.Title, null, origin);
        }

        /// <summary>
        /// Page data comes from the snapshot, but customization and the multiple-views setting come
        /// from live services. Multiple views are reported only when both the document and the view
        /// manager enable them.
        /// </summary>
        InfoBarSettings GetInfoBarSettings(Document snapshotNode)
        {
            var analysis = this.GetService<AnalysisApplication>();
            var customization = this.GetService<IWebAnalysis>().Customization;
            return new InfoBarSettings(
                snapshotNode.PageManager.NavigationMode,
                snapshotNode.Pages.IndexOf(snapshotNode.ActivePageReference),
                snapshotNode.Pages.Select(ToInfoBarPage).ToArray(),
                snapshotNode.MultipleViewsEnabled && analysis.DocumentViewManager.MultipleViewsEnabled,
                FeatureToggles.DynamicPageLayout,
                snapshotNode.PageManager.StatusBarOnTop.Equals(RenderAtTop) && customization.showStatusBar,
                snapshotNode.PageManager.NavBarOnTop.Equals(RenderAtTop) && customization.showPageNavigation,
                RenderAtTop);
        }

        static InfoBarPage ToInfoBarPage(Page page)
        {
            return new InfoBarPage(page.Title, page.Visible, page.DocumentNodeId, page.TitleExpression);
        }

        /// <summary>
        /// Shares its bounds with the inline checks in RemovePage and ToggleVisibility.
        /// </summary>
        bool IsValidPageIndex(int index)
        {
            return index >= 0 && index < pageManager.Pages.Count;
        }

        /// <summary>
        /// Reads the live page manager rather than a snapshot. Unlike the initialization script,
        /// "visible" is null here when there is no active page.
        /// </summary>
        void OnActivePageChanged()
        {
            var activePageInfo = new JsonBundle
            {
                ["activePageName"] = pageManager.ActivePage?.Title,
                ["visible"] = pageManager.ActivePage?.Visible,
                ["currentIndex"] = pageManager.Pages.IndexOf(pageManager.ActivePage),
                ["canBack"] = pageManager.Pages.CanBack(),
                ["canForward"] = pageManager.Pages.CanForward()
            };
            this.Update("Elteno.Application.InfoBar.updateActivePage({0}, '{1}');", activePageInfo.ToJson(), Id);
        }

        /// <summary>
        /// Unlike ChangePage, arguments is a plain integer string. Non-numeric or out-of-range
        /// input is ignored, and the title is logged before the page is removed.
        /// </summary>
        void RemovePage(string arguments)
        {
            int index;
            if (int.TryParse(arguments, out index))
            {
                if (index >= 0 && index < pageManager.Pages.Count)
                {
                    AnalysisApplication.LogAction(AnalysisAction.DeletePage, true, pageManager.Pages[index]?.Title, null, "PageTabs");
                    pageManager.Pages.RemoveAt(index);
                }
            }
        }

        void ToggleVisibility(string arguments)
        {
            int index;
            if (int.TryParse(arguments, out index))
            {
                if (index >= 0 && index < pageManager.Pages.Count)
                {
                    var page = pageManager.Pages[index];
                    // Logs HidePage when the page is currently visible, and ShowPage otherwise,
                    // before flipping the flag.
                    AnalysisApplication.LogAction(page.Visible ? AnalysisAction.HidePage : AnalysisAction.ShowPage, true, page.Title, null, "PageTabs");
                    page.Visible = !page.Visible;
                }
            }
        }
    }
}
