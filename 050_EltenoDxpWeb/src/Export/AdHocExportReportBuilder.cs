/*
 * Turns a snapshot document, a single visual or a single page into export sheets, each holding
 * positioned elements for the main content and, optionally, a title, a date and a page number.
 * Every entry point first builds a locked content box whose root carries the stylesheet and raster
 * DPI. It then runs ExportElementsLayout to split the sheet into header, title, content and footer
 * rectangles, and creates a centered element box inside the content rectangle. The document path
 * uses CreateAdHocSheets to pick pages, panels or visuals from ExportSettings.Exported, and
 * CreateSheetForPage to attach the optional text elements. The layout and the text elements build
 * their text boxes with the same helpers, so the measured and drawn heights agree.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    ///     The exported report on export sheet format, selected by the options in <see cref="ExportSettings" />.
    /// </summary>
    internal static class AdHocExportReportBuilder
    {
        /// <summary>
        /// Builds the whole report for a document. The settings pick what is exported, and the
        /// sheets come from CreateAdHocSheets, so the result can hold no sheets when nothing
        /// matches.
        /// </summary>
        public static ExportReport Build(Document snapshotDocument, ExportSettings settings)
        {
            // Turns the boolean ShowAnnotations into the three-state value the rest of the export
            // reads: Inherit when annotations are shown, Hidden otherwise.
            settings = settings.WithShowAnnotationsThreeState(settings.ShowAnnotations ? Visibility.Inherit : Visibility.Hidden);
            var cssJson = snapshotDocument.StyleSheetHtmlCssJSon;
            // One content box is shared by every sheet in the report; all element and text boxes
            // are later created as its children.
            var sheetContentBox = CreateExportSheetContentBox(
                snapshotDocument.StyleManager.StyleSheet, 
                settings.RasterDpi);
            // Sheet size comes from the chosen paper and orientation, and the margin in pixels is
            // applied to all four sides of one Margins value.
            var sheetSettings = new ExportSheetSettings(
                settings.Paper, 
                settings.UseLandscapeOrientation, 
                new Margins(settings.MarginInPixels));
            var sheets = CreateAdHocSheets(settings, sheetContentBox, cssJson, sheetSettings, snapshotDocument);
            return new ExportReport(sheets);
        }


        /// <summary>
        /// Renders one visual onto a single sheet sized to resultSettings.Size, with no margin, no
        /// sheet title and fit-to-sheet proportions. Title, legend, axis selectors and annotations
        /// follow the caller's visual settings.
        /// </summary>
        public static ExportSheet Build(Visual snapshotVisual, RenderResultSettings resultSettings, VisualRenderSettings visualSettings)
        {
            var visualizationSettings = VisualizationExportSettings.CreateDefault()
                .WithShowTitle(visualSettings.ShowTitle)
                .WithShowLegend(visualSettings.ShowLegend)
                .WithShowAxisSelectors(visualSettings.ShowAxisLabels);
            var settings = new ExportSettings()
                .WithWhatToExport(ExportSettings.WhatToExport.ActiveVisualization)
                .WithVisualizationAreaSizeUI(resultSettings.Size)
                .WithProportions(Proportions.FitToSheet)
                .WithMargin(SheetMargin.None)
                .WithShowTitle(false)
                .WithShowAnnotationsThreeState(visualSettings.ShowAnnotations)
                .WithVisualizationSettings(visualizationSettings);
            // The stylesheet and CSS come from the owning document unless the result settings
            // supply overrides; each override is taken on its own through ??, so one can be
            // overridden without the other.
            var document = snapshotVisual.Context.GetAncestor<Document>();
            var stylesheet = resultSettings.OverrideStyleSheet ?? document.StyleManager.StyleSheet;
            var cssJson = resultSettings.OverrideStyleSheetHtmlCssJson ?? document.StyleSheetHtmlCssJSon;
            // Preview rendering is passed into the content box's view settings; the export path
            // otherwise uses RenderPurpose.Export.
            var renderMode = visualSettings.RenderPreview ? RenderPurpose.Preview : RenderPurpose.Export;

            //Create a content box to hold the report content and settings
            var estimatedContentArea = CreateExportSheetContentBox(stylesheet, settings.RasterDpi, renderMode);
            var sheetSettings = new ExportSheetSettings(resultSettings.Size);
            //Create a default layout that would be used if we were creating a normal report containing just this visual
            var reportLayout = new ExportElementsLayout(settings, sheetSettings, estimatedContentArea, false);
            var elementBox = CreateElementBox(estimatedContentArea, settings, reportLayout.ContentBounds);

            // The element box was placed and scaled by CreateElementBox, and the sheet holds this
            // element alone.
            var exportSheetElement = new ExportSheetSingleVisualElement(Snapshot<Visual>.CreateFromSnapshotNode(snapshotVisual), elementBox, settings, -1);
            return new ExportSheet(cssJson, sheetSettings, exportSheetElement);
        }

        /// <summary>
        /// Same setup as the single-visual Build, but unfolding is turned on so the visual's export
        /// context can split it across several sheets. Rows are taken before columns and each part
        /// is scaled to fit the page. One ExportSheet is returned per unfolded element.
        /// </summary>
        public static ExportSheet[] BuildWithUnfold(Visual snapshotVisual, RenderResultSettings resultSettings, VisualRenderSettings visualSettings)
        {
            var visualizationSettings = VisualizationExportSettings.CreateDefault()
                .WithShowTitle(visualSettings.ShowTitle)
                .WithShowLegend(visualSettings.ShowLegend)
                .WithShowAxisSelectors(visualSettings.ShowAxisLabels)
                .WithUnfold(true)
                .WithUnfoldSettings(new UnfoldSettings(OrderOfRowsAndColumns.RowsFirstThenColumns, ScaleToFitOption.FitPage, false, false, false));
            var settings = new ExportSettings()
                .WithWhatToExport(ExportSettings.WhatToExport.ActiveVisualization)
                .WithVisualizationAreaSizeUI(resultSettings.Size)
                .WithProportions(Proportions.FitToSheet)
                .WithMargin(SheetMargin.None)
                .WithShowTitle(false)
                .WithShowAnnotationsThreeState(visualSettings.ShowAnnotations)
                .WithVisualizationSettings(visualizationSettings);
            // Stylesheet and CSS are taken from the document here, without the override fields of
            // RenderResultSettings.
            var document = snapshotVisual.Context.GetAncestor<Document>();
            var cssJson = document.StyleSheetHtmlCssJSon;
            var renderMode = visualSettings.RenderPreview ? RenderPurpose.Preview : RenderPurpose.Export;

            //Create a content box to hold the report content and settings
            var estimatedContentArea = CreateExportSheetContentBox(document.StyleManager.StyleSheet, settings.RasterDpi, renderMode);
            var sheetSettings = new ExportSheetSettings(resultSettings.Size);
            //Create a default layout that would be used if we were creating a normal report containing just this visual
            var reportLayout = new ExportElementsLayout(settings, sheetSettings, estimatedContentArea, false);
            var elementBox = CreateElementBox(estimatedContentArea, settings, reportLayout.ContentBounds);

            // UnfoldVisual receives the one element box computed for the sheet, and every returned
            // element becomes its own sheet sharing the same CSS and sheet settings.
            return snapshotVisual.InternalContent.GetExportContext().UnfoldVisual(settings, elementBox, cssJson, sheetSettings).Select(e => new ExportSheet(cssJson, sheetSettings, e)).ToArray();
        }

        /// <summary>
        /// Renders one page's visualization area onto a single sheet sized to resultSettings.Size.
        /// Unlike the visual overloads, the sheet title follows pageSettings.ShowTitle.
        /// </summary>
        public static ExportSheet Build(Page snapshotPage, RenderResultSettings resultSettings, PageRenderSettings pageSettings)
        {
            var visualSettings = pageSettings.VisualRenderSettings;
            var visualizationSettings = VisualizationExportSettings.CreateDefault()
                .WithShowTitle(visualSettings.ShowTitle)
                .WithShowLegend(visualSettings.ShowLegend)
                .WithShowAxisSelectors(visualSettings.ShowAxisLabels);
            var settings = new ExportSettings()
                .WithWhatToExport(ExportSettings.WhatToExport.ActivePage)
                .WithVisualizationAreaSizeUI(resultSettings.Size)
                .WithProportions(Proportions.FitToSheet)
                .WithMargin(SheetMargin.None)
                .WithShowTitle(pageSettings.ShowTitle)
                .WithShowAnnotationsThreeState(visualSettings.ShowAnnotations)
                .WithVisualizationSettings(visualizationSettings);
            var document = snapshotPage.Context.GetAncestor<Document>();
            // Same ?? override rule as the single-visual Build: stylesheet and CSS JSON fall back
            // to the document independently.
            var stylesheet = resultSettings.OverrideStyleSheet ?? document.StyleManager.StyleSheet;
            var cssJson = resultSettings.OverrideStyleSheetHtmlCssJson ?? document.StyleSheetHtmlCssJSon;

            //Create a content box to hold the report content and settings
            var estimatedContentArea = CreateExportSheetContentBox(stylesheet, settings.RasterDpi, RenderPurpose.Export);
            var sheetSettings = new ExportSheetSettings(resultSettings.Size);
            // The title flag follows ShowTitle, so space is taken from the content for the title
            // only when shown. When shown, it is drawn in TitleBounds of this layout.
            var reportLayout = new ExportElementsLayout(settings, sheetSettings, estimatedContentArea, settings.ShowTitle);
            var elementBox = CreateElementBox(estimatedContentArea, settings, reportLayout.ContentBounds);

            // The visualization area element comes first in the element array; the title, if any,
            // is appended after it.
            var exportSheetElement = new ExportSheetVisualizationAreaElement(Snapshot<Page>.CreateFromSnapshotNode(snapshotPage), elementBox, settings);
            var exportSheetElements = new List<ExportSheetElement>
                                      {
                                          exportSheetElement
                                      };
            if (settings.ShowTitle)
            {
                exportSheetElements.Add(CreatePageTitleElement(snapshotPage, estimatedContentArea, reportLayout.TitleBounds));
            }

            return new ExportSheet(cssJson, sheetSettings, exportSheetElements.ToArray());
        }

        /// <summary>
        /// Builds the box chain Document path, Page, ExportSheet, ExportSheetContent and returns
        /// the innermost box. View settings are set only on the root path box, carrying the DPI,
        /// anti-aliased text and the render purpose, which defaults to Export. The content box is
        /// locked before it is returned, and callers then add child boxes beneath it.
        /// </summary>
        private static Box CreateExportSheetContentBox(StyleSheet stylesheet, int rasterDpi, RenderPurpose renderPurpose = RenderPurpose.Export)
        {
            var pathBox = Box.CreatePath(ContainmentModel.Document, stylesheet);
            pathBox.ViewSettings = new ViewSettings(
                rasterDpi,
                SfTextRenderingHint.AntiAlias,
                false,
                renderPurpose);
            var pageBox = new Box(ContainmentModel.Page, pathBox, null);
            var exportSheetBox = new Box(ContainmentModel.ExportSheet, pageBox, null);
            var exportSheetContentBox = new Box(ContainmentModel.ExportSheetContent, exportSheetBox, null);
            exportSheetContentBox.Lock();
            return exportSheetContentBox;
        }

        /// <summary>
        /// If the Proportions are set to keep the area fixed, and the VisualizationAreaSize is set to Fit to
        /// window, then we want the VisualizationAreaSize to at least be the Minimum Width/Height of the visualization
        /// (or page, more specifically).
        /// </summary>
        private static ExportSettings CreateMinimumSizeFitOnScreenSettings(ExportSettings settings, Page page)
        {
            // Worked example when both conditions hold: a UI size of 600x500 with minimum width
            // 800 and minimum height 300 becomes 800x500, because each dimension only grows to its
            // minimum and never shrinks.
            var size = settings.VisualizationAreaSizeUI;
            // Only when the page collection fits to window and proportions are AsOnScreen is the
            // size changed. In every other case the settings are returned as they came in.
            if (!page.Context.GetAncestor<PageCollection>().VisualizationAreaSize.FitToWindow)
            {
                return settings;
            }

            if (settings.Proportions != Proportions.AsOnScreen)
            {
                return settings;
            }

            if (page.HasMinimumWidth)
            {
                size.Width = System.Math.Max(settings.VisualizationAreaSizeUI.Width, page.MinimumWidth);
            }

            if (page.HasMinimumHeight)
            {
                size.Height = System.Math.Max(settings.VisualizationAreaSizeUI.Height, page.MinimumHeight);
            }

            // A new settings value is returned with the adjusted size; the incoming settings
            // argument is not the one returned.
            return settings.WithVisualizationAreaSizeUI(size);
        }

        /// <summary>
        /// Picks the content named by settings.Exported and returns one sheet per exported part.
        /// The header, title, content and footer layout is computed once and reused for every
        /// sheet. A missing active page, visual, panel or table plot, or an Exported value with no
        /// case below, yields an empty list rather than an error.
        /// </summary>
        private static IEnumerable<ExportSheet> CreateAdHocSheets(ExportSettings settings, Box sheetContentBox, string cssJson, ExportSheetSettings sheetSettings, Document document)
        {
            var exportSheets = new List<ExportSheet>();
            var pages = document.Pages;

            // With no pages nothing can be exported, and this early return also keeps
            // GetSelectedPages from being reached with an empty collection.
            if (pages.Count == 0)
            {
                return exportSheets;
            }

            //Show a title if ShowTitle and not detailed on demand
            var showTitle = settings.Exported != ExportSettings.WhatToExport.DetailsOnDemand && settings.ShowTitle;
            var exportElementsBounds = new ExportElementsLayout(settings, sheetSettings, sheetContentBox, showTitle);

            switch (settings.Exported)
            {
                case ExportSettings.WhatToExport.WholeAnalysis:
                case ExportSettings.WhatToExport.SelectedPages:
                    // GetSelectedPages is enumerated twice, once to count for the "n of total"
                    // page numbers and once to build the sheets; both runs read the same settings
                    // and pages.
                    var selectedPageCount = GetSelectedPages(settings, pages).Count();
                    var currentSelectedPage = 1;
                    foreach (var page in GetSelectedPages(settings, pages))
                    {
                        // Page numbers are formatted from a running counter and the total, so
                        // three selected pages are numbered 1/3, 2/3 and 3/3 in the resource's
                        // format.
                        var pageNumber = WebControlResources.ExportPageNumberText.Printf(currentSelectedPage++, selectedPageCount);
                        // Each page gets its own settings so its minimum width and height can
                        // enlarge its element box; the shared settings stay unchanged for later
                        // pages.
                        var pageSettings = CreateMinimumSizeFitOnScreenSettings(settings, page);
                        var exportSheetElement = new ExportSheetVisualizationAreaElement(
                            Snapshot<Page>.CreateFromSnapshotNode(page),
                            CreateElementBox(sheetContentBox, pageSettings, exportElementsBounds.ContentBounds),
                            pageSettings);
                        exportSheets.Add(CreateSheetForPage(page, sheetContentBox, sheetSettings, showTitle, pageSettings, cssJson, pageNumber, exportSheetElement, exportElementsBounds));
                    }

                    break;
                case ExportSettings.WhatToExport.ActivePage:
                    var activePage = document.ActivePageReference;
                    if (activePage != null)
                    {
                        settings = CreateMinimumSizeFitOnScreenSettings(settings, activePage);
                        // With UnfoldPages, each visual panel of the active page becomes its own
                        // sheet, and the panel count is the page-number total.
                        if (settings.UnfoldPages)
                        {
                            var visualPanels = activePage.VisualPanels.ToList();
                            // Sorting top-down then left-right fixes the sheet order independently
                            // of the order the panel collection returns.
                            visualPanels.Sort(VisualPanel.TopDownThenLeftRight);
                            var totalPages = visualPanels.Count;
                            var currentPanel = 1;

                            foreach (var visualPanel in visualPanels)
                            {
                                var pageNumber = WebControlResources.ExportPageNumberText.Printf(currentPanel++, totalPages);
                                var visual = visualPanel.Visual;

                                //if the export setting relies on the visualization area size (aka keepfixed,) set it to the size of the specific panel
                                var newsettings = settings;
                                // With AsOnScreen, the export size follows the panel and not the
                                // whole visualization area. The page is laid out at the area size
                                // to find the panel's absolute size, and that size is used for the
                                // element box.
                                if (settings.Proportions == Proportions.AsOnScreen)
                                {
                                    var tmpLayout = new VisualizationAreaLayout(settings.VisualizationAreaSizeUI, false, false, 0, 0);
                                    tmpLayout.PerformLayout(activePage, false);
                                    var panelBounds = visualPanel.GetAbsoluteBounds(tmpLayout);
                                    // Only the element box uses the panel-sized settings; the
                                    // element and the sheet below are still given the page-level
                                    // settings.
                                    newsettings = settings.WithVisualizationAreaSizeUI(panelBounds.Size);
                                }

                                var elementBox = CreateElementBox(sheetContentBox, newsettings, exportElementsBounds.ContentBounds);
                                var singleVisualElement = new ExportSheetSingleVisualElement(
                                    Snapshot<Visual>.CreateFromSnapshotNode(visual),
                                    elementBox, settings, -1);
                                exportSheets.Add(
                                    CreateSheetForPage(
                                        activePage, sheetContentBox, sheetSettings, showTitle, settings, cssJson, pageNumber, singleVisualElement, exportElementsBounds));
                            }
                        }
                        else
                        {
                            // Without unfolding, the active page fits on one sheet, numbered 1 of
                            // 1.
                            var pageNumber = WebControlResources.ExportPageNumberText.Printf(1, 1);
                            var exportSheetElement = new ExportSheetVisualizationAreaElement(
                                Snapshot<Page>.CreateFromSnapshotNode(activePage),
                                CreateElementBox(sheetContentBox, settings, exportElementsBounds.ContentBounds),
                                settings);
                            exportSheets.Add(
                                CreateSheetForPage(
                                    activePage, sheetContentBox, sheetSettings, showTitle, settings, cssJson, pageNumber, exportSheetElement, exportElementsBounds));
                        }
                    }

                    break;
                case ExportSettings.WhatToExport.ActiveVisualization:
                    var visualization = document.ActiveVisualReference;
                    if (visualization != null)
                    {
                        // The active visual's panel is looked up on its own page; if that page has
                        // no panel for it, nothing is exported.
                        var page = visualization.Context.GetAncestor<Page>();
                        var visualPanel = page.VisualPanels[visualization];
                        if (visualPanel != null)
                        {
                            // As on the page path, the minimum-size rule is applied first. The
                            // panel is then laid out at the page size, and its absolute size
                            // replaces the area size, so the visual is exported at its on-screen
                            // size.
                            if (settings.Proportions == Proportions.AsOnScreen)
                            {
                                settings = CreateMinimumSizeFitOnScreenSettings(settings, page);
                                var tempVisualizationAreaLayout = new VisualizationAreaLayout(settings.VisualizationAreaSizeUI, false, false, 0, 0);
                                tempVisualizationAreaLayout.PerformLayout(page, false);
                                var absoluteBounds = visualPanel.GetAbsoluteBounds(tempVisualizationAreaLayout);
                                settings = settings.WithVisualizationAreaSizeUI(absoluteBounds.Size);
                            }

                            var exportBounds = CreateElementBox(sheetContentBox, settings, exportElementsBounds.ContentBounds);

                            // Unfolding splits the visual into several elements that all share
                            // exportBounds; each gets its own sheet and an "n of count" number.
                            if (settings.ActiveVisualizationSettings.Unfold)
                            {
                                var sheetElements = visualization.InternalContent.GetExportContext().UnfoldVisual(settings, exportBounds, cssJson, sheetSettings);
                                var pageCount = sheetElements.Count;
                                var currentPage = 1;
                                foreach (var item in sheetElements)
                                {
                                    var pageNumber = WebControlResources.ExportPageNumberText.Printf(currentPage++, pageCount);
                                    exportSheets.Add(CreateSheetForPage(
                                        page,
                                        sheetContentBox,
                                        sheetSettings,
                                        showTitle,
                                        settings,
                                        cssJson,
                                        pageNumber,
                                        item,
                                        exportElementsBounds));
                                }
                            }
                            else
                            {
                                var exportSheetElement = new ExportSheetSingleVisualElement(
                                    Snapshot<Visual>.CreateFromSnapshotNode(visualization),
                                    exportBounds,
                                    settings,
                                    -1);
                                var pageNumber = WebControlResources.ExportPageNumberText.Printf(1, 1);
                                exportSheets.Add(CreateSheetForPage(
                                    page,
                                    sheetContentBox,
                                    sheetSettings,
                                    showTitle,
                                    settings,
                                    cssJson,
                                    pageNumber,
                                    exportSheetElement,
                                    exportElementsBounds));
                            }
                        }
                    }

                    break;
                case ExportSettings.WhatToExport.DetailsOnDemand:
                    // Details on demand exports the active table plot of the active page's details
                    // panel; any missing link in that chain produces no sheets.
                    var pageWithDoD = document.ActivePageReference;
                    if (pageWithDoD != null)
                    {
                        var detailsOnDemandPanel = pageWithDoD.DetailsOnDemandPanel;
                        if (detailsOnDemandPanel.ActiveTablePlot != null)
                        {
                            var visual = detailsOnDemandPanel.ActiveTablePlot.Visual;
                            if (visual != null)
                            {
                                var exportContext = visual.InternalContent.GetExportContext();
                                // The unfold flag is read from DetailsOnDemandSettings here, not
                                // from the active visualization settings used in the branch above.
                                if (settings.DetailsOnDemandSettings.Unfold)
                                {
                                    var sheetElements = exportContext.UnfoldVisual(settings, CreateElementBox(sheetContentBox, settings, exportElementsBounds.ContentBounds), cssJson, sheetSettings);
                                    var currentPage = 1;
                                    foreach (var item in sheetElements)
                                    {
                                        var pageNumber = WebControlResources.ExportPageNumberText.Printf(currentPage++, sheetElements.Count);
                                        exportSheets.Add(CreateSheetForPage(
                                            pageWithDoD,
                                            sheetContentBox,
                                            sheetSettings,
                                            showTitle,
                                            settings,
                                            cssJson,
                                            pageNumber,
                                            item,
                                            exportElementsBounds));
                                    }
                                }
                                else
                                {
                                    var exportSheetElement = new ExportSheetSingleVisualElement(
                                        Snapshot<Visual>.CreateFromSnapshotNode(visual),
                                        CreateElementBox(sheetContentBox, settings, exportElementsBounds.ContentBounds),
                                        settings,
                                        -1);
                                    var pageNumber = WebControlResources.ExportPageNumberText.Printf(1, 1);
                                    exportSheets.Add(CreateSheetForPage(
                                        pageWithDoD,
                                        sheetContentBox,
                                        sheetSettings,
                                        showTitle,
                                        settings,
                                        cssJson,
                                        pageNumber,
                                        exportSheetElement,
                                        exportElementsBounds));
                                }
                            }
                        }
                    }

                    break;
            }

            return exportSheets;
        }

        /// <summary>
        /// Wraps one main element into a sheet and appends optional text elements in a fixed order:
        /// page number in the footer, title, then date in the header. Each text element is placed
        /// in the matching rectangle of the shared layout. The page supplies the snapshot for the
        /// text elements and the title text.
        /// </summary>
        private static ExportSheet CreateSheetForPage(
            Page page,
            Box sheetContentBox,
            ExportSheetSettings sheetSettings,
            bool showTitle,
            ExportSettings settings,
            string cssJson,
            string pageNumber,
            ExportSheetElement exportSheetElement,
            ExportElementsLayout exportElementsBounds)
        {
            var exportSheetElements = new List<ExportSheetElement>
                                      {
                                          exportSheetElement
                                      };
            // Page numbers are governed by settings.ShowPageNumbers, while the title uses the
            // showTitle argument, which the caller has already cleared for details on demand.
            if (settings.ShowPageNumbers)
            {
                exportSheetElements.Add(
                    CreatePageNumberElement(page, sheetContentBox, exportElementsBounds.FooterBounds, pageNumber));
            }

            if (showTitle)
            {
                exportSheetElements.Add(CreatePageTitleElement(page, sheetContentBox, exportElementsBounds.TitleBounds));
            }

            if (settings.ShowDate)
            {
                exportSheetElements.Add(CreatePageDateElement(page, sheetContentBox, exportElementsBounds.HeaderBounds));
            }

            // The array order is the order the sheet receives its elements, with the main content
            // always first.
            return new ExportSheet(cssJson, sheetSettings, exportSheetElements.ToArray());
        }

        /// <summary>
        /// Creates the visualization-area box under the content box. Its size comes from
        /// settings.GetVisualizationAreaSize for the available bounds, which also returns a scale
        /// factor. The box is centered horizontally and top-aligned. Example: bounds X=10,
        /// Width=800 and a computed width of 600 give X = 10 + (800 - 600) / 2 = 110.
        /// </summary>
        internal static Box CreateElementBox(Box sheetContentBox, ExportSettings settings, Rectangle bounds)
        {
            var elementBox = new Box(ContainmentModel.VisualizationArea, sheetContentBox, null);
            float scaleFactor;
            var size = settings.GetVisualizationAreaSize(bounds.Size, out scaleFactor);

            var position = new Point(
                bounds.X + (bounds.Width - size.Width) / 2,
                bounds.Y);
            
            elementBox.SetBounds(new Rectangle(position, size));
            // The box scale is the reciprocal of the returned factor, so a factor of 2 gives a
            // scale of 0.5.
            elementBox.Scale = 1.0f / scaleFactor;

            return elementBox;
        }

        /// <summary>
        /// Title text is the page's Title, drawn in the title rectangle reserved by
        /// ExportElementsLayout.
        /// </summary>
        private static ExportSheetElement CreatePageTitleElement(Page page, Box sheetContentBox, Rectangle bounds)
        {
            var titleBox = CreateTitleBox(sheetContentBox);
            titleBox.SetBounds(bounds);
            return new ExportSheetTextElement(Snapshot<Page>.CreateFromSnapshotNode(page), titleBox, page.Title, true);
        }

        private static ExportSheetElement CreatePageDateElement(Page page, Box sheetContentBox, Rectangle bounds)
        {
            var dateBox = CreatePageDateBox(sheetContentBox);
            // The box is marked with the "last" pseudo-class in addition to the header and center
            // classes from CreatePageDateBox, so stylesheet rules can target it.
            dateBox.AddPseudoClass("last");
            dateBox.SetBounds(bounds);
            // The date is today's date formatted with DateTime.ToShortDateString, which uses the
            // current culture; the time of day is dropped.
            return new ExportSheetTextElement(Snapshot<Page>.CreateFromSnapshotNode(page), dateBox, System.DateTime.Today.ToShortDateString(), true);
        }

        /// <summary>
        /// The page-number text arrives already formatted; this method only places it in the footer
        /// rectangle.
        /// </summary>
        private static ExportSheetElement CreatePageNumberElement(Page page, Box sheetContentBox, Rectangle bounds, string pageNumber)
        {
            var textBox = CreatePageNumberBox(sheetContentBox);
            textBox.SetBounds(bounds);
            return new ExportSheetTextElement(Snapshot<Page>.CreateFromSnapshotNode(page), textBox, pageNumber, true);
        }

        /// <summary>
        /// The layout also calls this to measure title height, so changing these classes changes
        /// both the reserved space and the drawn style.
        /// </summary>
        private static Box CreateTitleBox(Box sheetContentBox)
        {
            var titleBox = new Box(ContainmentModel.TextBox, sheetContentBox, null);
            titleBox.AddClass("export-sheet-heading");
            titleBox.AddClass("export-sheet-center-text-box");

            return titleBox;
        }

        /// <summary>
        /// Also used by ExportElementsLayout to measure footer height, so the style and the
        /// reserved space stay in step.
        /// </summary>
        private static Box CreatePageNumberBox(Box sheetContentBox)
        {
            var textBox = new Box(ContainmentModel.TextBox, sheetContentBox, null);
            textBox.AddClass("export-sheet-footer-text-box");
            textBox.AddClass("export-sheet-center-text-box");

            return textBox;
        }

        /// <summary>
        /// Also used by ExportElementsLayout to measure header height; the "last" pseudo-class is
        /// added only on the drawn date box, not on the measured one.
        /// </summary>
        private static Box CreatePageDateBox(Box sheetContentBox)
        {
            var textBox = new Box(ContainmentModel.TextBox, sheetContentBox, null);
            textBox.AddClass("export-sheet-header-text-box");
            textBox.AddClass("export-sheet-center-text-box");

            return textBox;
        }

        /// <summary>
        /// Resolves which pages a page export covers. The SelectedPages and WholeAnalysis results
        /// are built lazily, so they are recomputed each time they are enumerated. Any Exported
        /// value other than the three page modes throws.
        /// </summary>
        private static IEnumerable<Page> GetSelectedPages(ExportSettings settings, PageCollection pages)
        {
            if (pages.Count == 0)
            {
                // An empty collection is returned as is, before Exported is checked, so even an
                // unsupported mode does not throw here.
                return pages;
            }

            switch (settings.Exported)
            {
                case ExportSettings.WhatToExport.ActivePage:
                    return pages.ActivePage == null ? Enumerable.Empty<Page>() : new[] { pages.ActivePage };
                case ExportSettings.WhatToExport.SelectedPages:
                    // With no indexes given, every page is returned, including pages that are not
                    // visible, unlike WholeAnalysis.
                    if (settings.PageIndexes.Length == 0)
                    {
                        return pages;
                    }

                    // Indexes count only visible pages. Example: pages A (visible), B (hidden), C
                    // (visible) give visible positions [0, 2], so index 1 maps to C. Out-of-range
                    // indexes are dropped, while duplicate indexes yield the same page twice and
                    // so produce duplicate sheets.
                    var visiblePages = pages.OnlyVisible.Select(pages.IndexOf).ToList();
                    return settings.PageIndexes.Where(index => index >= 0 && index < visiblePages.Count).Select(index => pages[visiblePages[index]]);
                case ExportSettings.WhatToExport.WholeAnalysis:
                    return pages.OnlyVisible;
                default:
                    throw ExceptionHelper.InvalidOperation("GetSelected pages is only supported when exporting pages.");
            }
        }

        /// <summary>
        /// Splits a sheet into header, title, content and footer rectangles in pixels. It starts
        /// from the sheet's content size placed at the inner margin, then reserves space for each
        /// shown part. Text heights are measured from real text boxes under the content box.
        /// </summary>
        private class ExportElementsLayout
        {
            public ExportElementsLayout(ExportSettings settings, ExportSheetSettings sheetSettings, Box sheetContentBox, bool showTitle)
            {
                var contentBounds = sheetSettings.SheetContentSizeInPixels;
                var outerMargins = sheetSettings.SheetOuterMarginSizeInPixels;
                var position = new Point(sheetSettings.InnerMargins.Left, sheetSettings.InnerMargins.Top);

                // Header
                if (settings.ShowDate)
                {
                    var dateBox = CreatePageDateBox(sheetContentBox);
                    // Text height is the font size plus the box's padding, border and margin
                    // height, rounded up to whole pixels.
                    var dateTextHeight = (int)System.Math.Ceiling(dateBox.FontSize + dateBox.GetPaddingBorderMargin().Height);
                    // The date sits inside the outer margin, and content only moves down when the
                    // date and outer margin together exceed the inner top margin. Example: inner
                    // top 40, outer top 20 and date height 30 give 50 > 40, so content loses 10
                    // pixels of height and starts at Y = 50.
                    if (dateTextHeight + sheetSettings.OuterMargins.Top > sheetSettings.InnerMargins.Top)
                    {
                        contentBounds = contentBounds.SafeSubtractHeight(dateTextHeight + sheetSettings.OuterMargins.Top - sheetSettings.InnerMargins.Top);
                        position.Y = dateTextHeight + sheetSettings.OuterMargins.Top;
                    }

                    // The header spans the width of the outer-margin area starting at the outer
                    // left and top margins, independent of the content position.
                    HeaderBounds = new Rectangle(sheetSettings.OuterMargins.Left, sheetSettings.OuterMargins.Top, outerMargins.Width, dateTextHeight);
                }
                else
                {
                    HeaderBounds = Rectangle.Empty;
                }

                // Title
                if (showTitle)
                {
                    var titleBox = CreateTitleBox(sheetContentBox);
                    var titleHeight = (int)System.Math.Ceiling(titleBox.FontSize + titleBox.GetPaddingBorderMargin().Height);

                    // The title is placed where the content currently starts, using the content
                    // width, and then pushes the content down by its own height.
                    TitleBounds = new Rectangle(
                        position.X,
                        position.Y,
                        contentBounds.Width,
                        titleHeight);
                    contentBounds = contentBounds.SafeSubtractHeight(titleHeight);
                    position.Offset(0, titleHeight);
                }
                else
                {
                    TitleBounds = Rectangle.Empty;
                }

                // Footer
                if (settings.ShowPageNumbers)
                {
                    var numberBox = CreatePageNumberBox(sheetContentBox);
                    var numberTextHeight = (int)System.Math.Ceiling(numberBox.FontSize + numberBox.GetPaddingBorderMargin().Height);

                    // As with the header, content height shrinks only by the part of the footer
                    // that does not fit inside the inner bottom margin; the content's top position
                    // is left unchanged.
                    if (numberTextHeight + sheetSettings.OuterMargins.Bottom > sheetSettings.InnerMargins.Bottom)
                    {
                        contentBounds = contentBounds.SafeSubtractHeight(numberTextHeight + sheetSettings.OuterMargins.Bottom - sheetSettings.InnerMargins.Bottom);
                    }

                    // The footer is anchored to the sheet bottom: its Y is the sheet height minus
                    // the outer bottom margin and the footer height.
                    FooterBounds = new Rectangle(sheetSettings.OuterMargins.Left, sheetSettings.SheetSizeInPixels.Height - (sheetSettings.OuterMargins.Bottom + numberTextHeight), outerMargins.Width, numberTextHeight);
                }
                else
                {
                    FooterBounds = Rectangle.Empty;
                }

                // Content bounds combine the final top-left position with the remaining size after
                // the header, title and footer reductions.
                ContentBounds = new Rectangle(position, contentBounds);
            }

            /// <summary>
            /// Reserved area for the main element; every element box in the report is placed within
            /// it.
            /// </summary>
            public Rectangle ContentBounds { get; private set; }

            /// <summary>
            /// Empty when dates are hidden.
            /// </summary>
            public Rectangle HeaderBounds { get; private set; }

            /// <summary>
            /// Empty when no title is shown.
            /// </summary>
            public Rectangle TitleBounds { get; private set; }

            /// <summary>
            /// Empty when page numbers are hidden.
            /// </summary>
            public Rectangle FooterBounds { get; private set; }
        }
    }
}
