/*
 * Renders a cross table plot in the web view and serves the images drawn in its header cells. The
 * constructor sets up two triggers. Font changes clear the shared cell style box cache, and
 * renderer setting changes on either axis reconfigure the header image factories. CreateLayout
 * decides whether to repeat row headers from the scroll behaviour and passes the cache to each
 * layout. Header images take two calls: CreateImageArguments registers the cell in the render
 * result for a request generation and returns a key, then GetImageDataCore parses that key and
 * fetches the cell's image from the same result, or returns null once that result is gone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
    internal sealed class CrossTableWebView : TabularWebView<CrossTablePlot>
    {
        /// <summary>
        /// Produces the images shown in row and column header cells; ConfigureHeaderImageFactories
        /// rebuilds its factories from the axes' value renderer settings.
        /// </summary>
        readonly ImageFactoryManager headerImageFactoryManager;

        public CrossTableWebView(CrossTablePlot model)
            : this(model, true)
        {
        }

        /// <summary>
        /// Cache of cell style boxes shared with every layout this view creates. It is emptied when
        /// any of the three table fonts changes or the container box is locked, so later layouts
        /// rebuild styles from the current fonts and box.
        /// </summary>
        readonly TableBoxCache cellStyleBoxCache = new TableBoxCache();

        public CrossTableWebView(CrossTablePlot model, bool enableHighlight)
            : base(model, enableHighlight)
        {
            AddEventHandler(
                new ExternalEventHandler(() =>
                {
                    cellStyleBoxCache.Clear();
                    return;
                }),
                Trigger.CreatePropertyTrigger(
                    model,
                    CrossTablePlot.PropertyNames.TableFont,
                    CrossTablePlot.PropertyNames.TableHeaderFont,
                    CrossTablePlot.PropertyNames.TableTotalsFont)
                );

            headerImageFactoryManager = new ImageFactoryManager();
            // Each trigger fires when the value renderer settings of one axis's labels change;
            // they are combined so a change on either axis reconfigures the factories.
            Trigger rowAxisRendererSettingsTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.RowAxis);
            Trigger columnAxisRendererSettingsTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.ColumnAxis);
            EventManager.AddEventHandler(new ExternalEventHandler(ConfigureHeaderImageFactories), Trigger.CreateCompositeTrigger(new[]
                                                                       {
                                                                           rowAxisRendererSettingsTrigger,
                                                                           columnAxisRendererSettingsTrigger
                                                                       }));
            // Configures once at construction, because the composite trigger only reacts to later
            // changes.
            ConfigureHeaderImageFactories();
        }

        public override TableLayoutInternalFromVisualization<CrossTablePlot> CreateLayout(CrossTablePlot model)
        {
            bool repeatRowHeaders;
            // Decides whether row header columns are repeated while the body scrolls. Always lets
            // them scroll away, Never keeps them repeated, and Automatic measures their width.
            switch (model.RowHeaderScroll)
            {
                case TableHeaderScrollBehavior.Always:
                    repeatRowHeaders = false;
                    break;
                case TableHeaderScrollBehavior.Never:
                    repeatRowHeaders = true;
                    break;
                case TableHeaderScrollBehavior.Automatic:
                    {
                        int numRowHeaderColumns = model.CellMap.HeaderColumnCount;
                        int totalHeaderWidth = 0;
                        for (int col = 0; col < numRowHeaderColumns; col++)
                        {
                            totalHeaderWidth += CrossTableLayoutInternal.GetModelColumnWidthDoNotUse(col, model, model.CellMap, model.ColumnHeader, model.CellWidth);
                        }

                        // Repeats row headers only when they take less than 75 percent of the view
                        // width. Example: three header columns of 100 pixels in an 800 pixel view
                        // give 37.5, so they repeat; in a 350 pixel view they give about 85.7 and
                        // scroll instead.
                        repeatRowHeaders = 100.0 * totalHeaderWidth / Size.Width < 75.0;
                    }
                    break;
                default:
                    repeatRowHeaders = true;
                    break;
            }

            // An export uses its own repeat flags and takes the export viewport width as the
            // column width limit. On screen, column headers always repeat and the limit is 10000.
            TableLayoutOptions tableLayoutOptions =
                ExportSettings != null
                    ? CrossTableLayoutInternal.CreateDefaultLayoutOptions(model, ExportSettings.RepeatColumnHeaders, ExportSettings.RepeatRowHeaders, ExportSettings.ViewportSize.Width)
                    : CrossTableLayoutInternal.CreateDefaultLayoutOptions(model, repeatColumnHeaders: true, repeatRowHeaders: repeatRowHeaders, maxColumnWidth: 10000);

            TableLayoutInternalFromVisualization<CrossTablePlot> layout = new CrossTableLayoutInternal(
                model,
                ContainerBox,
                tableLayoutOptions,
                cellStyleBoxCache
                );
            return layout;
        }

        public override TableModify<CrossTablePlot> CreateModify(CrossTablePlot model, Snapshot<CrossTablePlot> snapshot)
        {
            // The modify object receives CreateLayout as a delegate, so layouts it builds follow
            // the same header rules and share the cache.
            return new CrossTableModify(model, CreateLayout, snapshot);
        }

        public void ResizeToFit()
        {
            // Asks the browser side script to resize the plot identified by Id so it fits its
            // content.
            Update(@"Elteno.Visuals.Table.Plot.resizeToFit('{0}');", Id);
        }

        protected override void OnContainerBoxLocked()
        {
            base.OnContainerBoxLocked();
            // Base handling runs first; the cached style boxes are then dropped because they were
            // built against the previous container box.
            cellStyleBoxCache.Clear();
        }

        protected override object CreateHighlightObject(CrossTablePlot snapshotNode)
        {
            // Without a data view there are no rows to map, so no highlight object is produced.
            if (snapshotNode.PlotDataModel.View == null)
            {
                return null;
            }
            // Translates the highlighted rows into an index set over the view, using the
            // snapshot's data configuration and filtered rows.
            return snapshotNode.PlotDataModel.GetHighlightedRows()
                .GetIndexSet(
                    snapshotNode.PlotDataModel.View, snapshotNode.DataConfiguration,
                    snapshotNode.Data.GetFilteredRows());
        }

        /// <summary>
        /// Maps a pair of non-negative integers to one key with the Cantor pairing function, so
        /// each (row, column) pair gets its own key. Example: (2, 3) gives (6 * 5) / 2 + 3 = 18,
        /// while (3, 2) gives 15 + 2 = 17.
        /// </summary>
        internal static long GenerateUniqueKey(int x, int y)
        {
            return ((x + y + 1) * (x + y)) / 2 + y;
        }

        protected override string CreateImageArguments(TableLayoutInternal tableLayoutInternal, TableCell tableCell, int requestGeneration)
        {
            // Queues the header image work for this cell with the factory manager before the key
            // is handed out.
            tableCell.CrossTableHeaderImageProducer.PostImageWorkItem(headerImageFactoryManager);

            // The cell is recorded only while a render result for this generation still exists.
            // Otherwise the later image request finds nothing and gets null.
            using (DisposeHandle<TableRenderResult<CrossTablePlot>> handle = TryGetResult(requestGeneration))
            {
                if (handle != null)
                {
                    CrossTableRenderResult renderResult = (CrossTableRenderResult)handle.Value;
                    renderResult.AddHeaderImageCell(tableCell.RowIndex, tableCell.ColumnIndex, tableCell);
                }
            }

            // The key holds row, column, column count, row count and generation, comma separated
            // and culture invariant, and GetImageDataCore parses them in that order. Example: cell
            // (4, 1) in a table of 6 columns and 20 rows at generation 7 gives "4,1,6,20,7".
            string arguments = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                tableCell.RowIndex, tableCell.ColumnIndex,
                tableLayoutInternal.ColumnCount, tableLayoutInternal.RowCount,
                requestGeneration);
            return arguments;
        }

        protected override ImageData GetImageDataCore(CrossTablePlot snapshotNode, string key)
        {
            string[] parameters = key.Split(',');
            int row;
            int col;
            int generation;
            int columnCount;
            int rowCount;
            // A key that does not split into exactly five integers is rejected with null rather
            // than an exception.
            if (
                parameters.Length != 5
                || !int.TryParse(parameters[0], NumberStyles.Integer, Localization.InvariantCulture, out row)
                || !int.TryParse(parameters[1], NumberStyles.Integer, Localization.InvariantCulture, out col)
                || !int.TryParse(parameters[2], NumberStyles.Integer, Localization.InvariantCulture, out columnCount)
                || !int.TryParse(parameters[3], NumberStyles.Integer, Localization.InvariantCulture, out rowCount)
                || !int.TryParse(parameters[4], NumberStyles.Integer, Localization.InvariantCulture, out generation)
                )
            {
                return null;
            }

            // Looks up the render result for the generation named in the key; a generation no
            // longer held yields null.
            using (DisposeHandle<TableRenderResult<CrossTablePlot>> resultHandle = TryGetResult(generation))
            {
                if (resultHandle != null)
                {
                    CrossTableRenderResult result = (CrossTableRenderResult)resultHandle.Value;
                    // The image is disposed when this block exits, after ImageData.Create has been
                    // called on it.
                    using (SfImage image = result.GetHeaderImage(row, col))
                    {
                        if (image != null)
                        {
                            return ImageData.Create(image, false);
                        }
                    }
                }
            }

            return null;
        }

        protected override bool IsCellMapEvaluatedAndValidInLive()
        {
            return Model.IsCellMapEvaluatedAndValidInLive();
        }

        protected override string GetTableCss(CrossTablePlot snapshotNode)
        {
            StringBuilder css = new StringBuilder();
            // Column and row headers both use the header font, value cells other than totals use
            // the table font, and total values use the totals font. A missing font falls back to
            // FontInfo.Null.
            css.AppendLine(GetTextDecorationOverrideCss(".sf-element-table-cell.sfc-column-header", snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTextDecorationOverrideCss(".sf-element-table-cell.sfc-row-header", snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTextDecorationOverrideCss(".sf-element-table-cell.sfc-value-cell:not(.sfpc-total-value)", snapshotNode.TableFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTextDecorationOverrideCss(".sf-element-table-cell.sfpc-total-value", snapshotNode.TableTotalsFontInfo ?? FontInfo.Null));
            return css.ToString();
        }

        void ConfigureHeaderImageFactories()
        {
            // Collects the non-default value renderer settings from the row axis labels, then the
            // column axis labels, into one list for the manager.
            List<Visuals.ValueRenderers.ValueRendererSettings> settings = new List<Visuals.ValueRenderers.ValueRendererSettings>();
            settings.AddRange(Model.RowAxis.Labels.AllNonDefaultValueRenderers());
            settings.AddRange(Model.ColumnAxis.Labels.AllNonDefaultValueRenderers());
            headerImageFactoryManager.ConfigureImageFactories(settings, 10000);
        }

        protected override TableRenderResult<CrossTablePlot> CreateRenderResult(Snapshot<CrossTablePlot> clonedSnapshot, long token)
        {
            // Uses the cross table result type so that header image cells can be stored per
            // render.
            return new CrossTableRenderResult(clonedSnapshot, token);
        }

        /// <summary>
        /// Holds, for one render token, the header cells whose images were requested, so
        /// GetImageDataCore can find them by row and column.
        /// </summary>
        class CrossTableRenderResult : TableRenderResult<CrossTablePlot>
        {
            /// <summary>
            /// Keyed by GenerateUniqueKey(row, column). Reads and writes both lock this dictionary
            /// because registration and image lookup happen in separate calls.
            /// </summary>
            readonly Dictionary<long, TableCell> headerImageCells;

            public CrossTableRenderResult(Snapshot<CrossTablePlot> snapshot, long token)
                : base(snapshot, token)
            {
                headerImageCells = new Dictionary<long, TableCell>();
            }

            public void AddHeaderImageCell(int row, int column, TableCell cell)
            {
                long key = GenerateUniqueKey(row, column);
                lock (headerImageCells)
                {
                    // The first cell registered for a position is kept; later registrations for
                    // the same row and column are ignored.
                    if (!headerImageCells.ContainsKey(key))
                    {
                        headerImageCells[key] = cell;
                    }
                }
            }

            public SfImage GetHeaderImage(int row, int column)
            {
                TableCell cell;
                long key = GenerateUniqueKey(row, column);
                lock (headerImageCells)
                {
                    headerImageCells.TryGetValue(key, out cell);
                }

                // Returns null when no cell was registered at that position.
                return cell?.GetImageInternal();
            }
        }
    }
}
