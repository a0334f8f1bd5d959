/*
 * Splits a tabular visualization into page-sized pieces for export. It lays out the table in its
 * tabular web view and asks a TableExporter for the bounds of each block of value cells. Both
 * unfolding paths follow the same steps: find the TabularWebView, give it export settings with its
 * full size as viewport and an empty scroll position, build the layout from the visual's content,
 * then derive a scroll position and an adapted viewport size for each cell block. UnfoldVisualCore
 * turns each block into an ExportSheetTabularUnfoldElement, while ForEachUnfoldedSheet hands each
 * block to a caller-supplied action.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Represents the context for exporting a tabular visualization (for example a table plot)
    /// to a portable format such as HTML.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TabularExportContext<T> : VisualizationExportContext<T> where T : TableBase
    {
        /// <summary>
        /// Creates a new instance of <see cref="TabularExportContext{T}"/> based on a specified visualization.
        /// </summary>
        /// <param name="visualization">visualization</param>
        public TabularExportContext(T visualization) : base(visualization) { }

        /// <inheritdoc/>
        protected override bool? Unfold => false;

        /// <inheritdoc/>
        protected override IEnumerable<ExportSheetElement> UnfoldVisualCore(ExportSettings exportSettings, Box visualizationAreaBox, string cssJson, ExportSheetSettings sheetSettings)
        {
            Visual visual = Model.Visual;
            VisualizationExportSettings visualizationExportSettings = exportSettings.ActiveVisualizationSettings;

            // Details-on-demand exports take their header-repeat, row and column order and
            // page-break options from DetailsOnDemandSettings instead of the active visualization
            // settings, and every later read of UnfoldSettings in this method uses the settings
            // chosen here.
            if (exportSettings.Exported == ExportSettings.WhatToExport.DetailsOnDemand)
            {
                visualizationExportSettings = exportSettings.DetailsOnDemandSettings;
            }

            using ExportSheetSingleVisualElementView exportSheetSingleVisualElementView = ExportSheetSingleVisualElementView.Create(visual, visualizationAreaBox, exportSettings);

            // Because this is an iterator, the view is created and this check throws only once
            // enumeration begins, not when the method is called. The using declaration disposes
            // the view when enumeration ends or the enumerator is disposed, so the view stays
            // alive across all yielded elements.
            if (!exportSheetSingleVisualElementView.TryGetChildOfType<TabularWebView<T>>(out TabularWebView<T>? tabularWebView)) throw ExceptionHelper.InvalidOperation("No TabularWebView<T>.");

            // The header-repeat flags come from the settings chosen above, and these export
            // settings are assigned before CreateLayout is called on the same view.
            tabularWebView.ExportSettings = new(
                viewportSize: tabularWebView.Size,
                scrollPosition: default,
                repeatColumnHeaders: visualizationExportSettings.UnfoldSettings.RepeatColumnHeaders,
                repeatRowHeaders: visualizationExportSettings.UnfoldSettings.RepeatRowHeaders);

            TableLayoutInternalFromVisualization<T> tableLayout = tabularWebView.CreateLayout((T)visual.InternalContent);

            TableExporter tableExporter = new(
                tableLayout,
                tabularWebView.Size,
                visualizationExportSettings.UnfoldSettings.OrderOfRowsAndColumns,
                visualizationExportSettings.UnfoldSettings.PageBreakHierarchies);

            // Each rectangle is one block of value cells. Its location is turned into a scroll
            // position, and its size, truncated to whole pixels by the int casts, is passed to
            // GetAdaptedViewportSize. A table that returns no bounds produces no elements.
            foreach (PixelRectangle cellBounds in tableExporter.GetValueCellBounds())
            {
                var scrollPosition = tableExporter.GetScrollPosition(cellBounds.Location);
                Size viewportSize = tableExporter.GetAdaptedViewportSize(new((int)cellBounds.Width, (int)cellBounds.Height));

                // Each element gets a fresh snapshot of the visual and shares the same area box
                // and export settings, so only the viewport size and scroll position differ
                // between elements.
                yield return new ExportSheetTabularUnfoldElement
                    (
                      snapshot: Snapshot<Visual>.CreateFromSnapshotNode(visual),
                      visualizationNodeId: ((DocumentNode)visual.InternalContent).DocumentNodeId,
                      box: visualizationAreaBox,
                      viewportSize: viewportSize,
                      scrollPosition: scrollPosition,
                      exportSettings
                    );
            }
        }

        /// <inheritdoc/>
        public override void ForEachUnfoldedSheet(ExportSheetVisualizationAreaElement exportSheetVisualizationAreaElement, VisualPanel visualPanel, VisualizationExportSettings visualizationExportSettings, ExportContext.CreateUnfoldedSheetAction createUnfoldedSheetAction)
        {
            // The visual's content must be a DocumentNode, otherwise the cast throws, and its id
            // is what picks out the matching tabular view among the descendants of the created
            // view.
            Guid visualizationNodeId = ((DocumentNode)visualPanel.Visual.InternalContent).DocumentNodeId;

            using IWebView webView = exportSheetVisualizationAreaElement.CreateView();

            // The using declaration above still disposes the view when this throws.
            if (webView is not INestingWebView nestingView) throw ExceptionHelper.InvalidOperation("Cast failed!");

            TabularWebView<T> tabularWebView = FindTabularWebView(nestingView, visualizationNodeId);

            tabularWebView.ExportSettings = new(
                viewportSize: tabularWebView.Size,
                scrollPosition: new(),
                repeatColumnHeaders: visualizationExportSettings.UnfoldSettings.RepeatColumnHeaders,
                repeatRowHeaders: visualizationExportSettings.UnfoldSettings.RepeatRowHeaders);

            TableLayoutInternalFromVisualization<T> tableLayout = tabularWebView.CreateLayout((T)visualPanel.Visual.InternalContent);

            TableExporter tableExporter = new(
                tableLayout,
                tabularWebView.Size,
                visualizationExportSettings.UnfoldSettings.OrderOfRowsAndColumns,
                visualizationExportSettings.UnfoldSettings.PageBreakHierarchies);

            // Unlike UnfoldVisualCore, this runs eagerly and calls the action once per cell block,
            // in the order GetValueCellBounds returns them.
            foreach (PixelRectangle cellBounds in tableExporter.GetValueCellBounds())
            {
                var scrollPosition = tableExporter.GetScrollPosition(cellBounds.Location);
                Size viewportSize = tableExporter.GetAdaptedViewportSize(new((int)cellBounds.Width, (int)cellBounds.Height));

                createUnfoldedSheetAction(viewportSize, scrollPosition);
            }
        }

        /// <summary>
        /// Searches the descendants for the tabular web view that has the specified node id.
        /// </summary>
        internal static TabularWebView<T> FindTabularWebView(INestingWebView nestingView, Guid visualizationNodeId)
        {
            TabularWebView<T>? result = null;

            // Every descendant is visited and the search does not stop at a match, so when several
            // views carry the same id, the last one visited is returned.
            nestingView.ForEachDescendant(view =>
            {
                if (view is IDocumentNodeWebView documentNodeWebView
                    && documentNodeWebView.ModelId == visualizationNodeId
                    && documentNodeWebView is TabularWebView<T> tabularWebView)
                {
                    result = tabularWebView;
                }
            });

            // A view whose id matches but whose type is not TabularWebView<T> is skipped, so that
            // case also ends in this exception.
            return result ?? throw ExceptionHelper.InvalidOperation("No TabularWebView found.");
        }
    }
}
