/*
 * Renders a graphical table whose columns hold miniature charts drawn as cell images. A producer
 * collection built from the model's columns draws those images. It is refreshed when the column
 * list changes, asks for an update when a job finishes in a live view, and is waited on before a
 * static view lays out. Each image key names a producer, its generation, the request generation,
 * the row and the cell background, and GetImageDataCore turns a key back into an image. Highlights
 * combine the highlighted rows with per-column highlights from charts that do their own filtering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Plots
{
    internal sealed class GraphicalTableWebView : TabularWebView<GraphicalTable>
    {
        /// <summary>
        /// Owned by this view and disposed with it; producers are looked up here by Id when image
        /// keys come back.
        /// </summary>
        readonly MiniatureVisualizationCellProducerCollection cellProducers;

        public GraphicalTableWebView(GraphicalTable model)
            : this(model, true)
        { }

        public GraphicalTableWebView(GraphicalTable model, bool enableHighlight)
            : base(model, enableHighlight)
        {
            // ScheduleUpdate lets producers request a refresh, and IsStatic tells the collection
            // whether the view is static.
            cellProducers = new MiniatureVisualizationCellProducerCollection(model.Columns, ScheduleUpdate, OnCellProducerCompleted, IsStatic);

            AddEventHandler(
                new ExternalEventHandler(() =>
                {
                    // Keeps the producer set in step with the columns whenever the Items property
                    // of the column collection changes.
                    cellProducers.UpdateContentProviders(model.Columns);
                }),
                Trigger.CreatePropertyTrigger
                (
                model.Columns,
                GraphicalTableColumnCollection.PropertyNames.Items
                )
            );
        }

        public override TableLayoutInternalFromVisualization<GraphicalTable> CreateLayout(GraphicalTable model)
        {
            // Live views repeat both kinds of header, snap scrolling to rows and cap column width
            // at 10000. Exports use their own repeat flags and viewport width and do not snap.
            TableLayoutOptions tableLayoutOptions =
                ExportSettings != null
                    ? GraphicalTableLayout.CreateDefaultLayoutOptions(model, ExportSettings.RepeatColumnHeaders, ExportSettings.RepeatRowHeaders, false, ExportSettings.ViewportSize.Width)
                    : GraphicalTableLayout.CreateDefaultLayoutOptions(model, repeatColumnHeaders: true, repeatRowHeaders: true, snapToRow: true, maxColumnWidth: 10000);

            // A static view gets no later update, so pending chart jobs must finish before the
            // layout reads their results.
            if (IsStatic)
                cellProducers.WaitForCurrentJobsToFinish();

            return new GraphicalTableLayout(model, cellProducers, ContainerBox, tableLayoutOptions);
        }

        public override TableModify<GraphicalTable> CreateModify(GraphicalTable model, Snapshot<GraphicalTable> snapshot)
        {
            return new GraphicalTableModify(model, CreateLayout, snapshot);
        }

        protected override Trigger GetAnyAddtionalInitializationTrigger()
        {
            // Supplies the model's own initialization trigger as the additional initialization
            // trigger.
            return Model.GetInitializationTrigger();
        }

        protected override bool IsCellMapEvaluatedAndValidInLive()
        {
            // Readiness here is judged from the plot data model rather than from a cell map.
            return Model.PlotDataModel.IsEvaluatedAndValidInLive();
        }

        protected override object CreateHighlightObject(GraphicalTable snapshotNode)
        {
            if (snapshotNode.PlotDataModel.View == null)
            {
                return null;
            }
            Dictionary<int, IndexSet> mappedSetsFromVisualization = new Dictionary<int, IndexSet>();
            // With row marking on, every column follows the row highlight, so per-column sets are
            // gathered only when it is off.
            if (!snapshotNode.UseRowMarking)
            {
                for (var i = 0 ; i < snapshotNode.Columns.Count ; i++)
                {
                    MiniatureVisualization iterVis = snapshotNode.Columns[i].Visualization;
                    // Columns whose chart inherits filtering are skipped. The others add their own
                    // highlighted nodes keyed by column index, and a null set is left out.
                    if (!iterVis.InheritFiltering)
                    {
                        var ivisSet = iterVis.GetAllHighlightedNodes();
                        if (ivisSet != null)
                        {
                            mappedSetsFromVisualization.Add(i, ivisSet);
                        }
                    }
                }
            }
            return new GraphicalTableHighlight(snapshotNode.PlotDataModel.GetHighlightedRows()
                .GetIndexSet(
                    snapshotNode.PlotDataModel.View, snapshotNode.DataConfiguration,
                    snapshotNode.Data.GetFilteredRows()), mappedSetsFromVisualization);
        }

        protected override string GetTableCss(GraphicalTable snapshotNode)
        {
            StringBuilder css = new StringBuilder();
            css.AppendLine(GetTableColumnHeaderFontCss(snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTableRowHeaderFontCss(snapshotNode.TableHeaderFontInfo ?? FontInfo.Null));
            css.AppendLine(GetTableCellFontCss(snapshotNode.TableFontInfo ?? FontInfo.Null));

            // A section header rule is added only when a section header font is set; a null font
            // adds nothing.
            FontInfo fontInfo = snapshotNode.TableSectionHeaderFontInfo ?? FontInfo.Null;
            if (!fontInfo.IsNull)
            {
                // The doubled braces produce literal CSS braces, and IdSelector scopes the rule to
                // this view.
                css.AppendLine(Localization.FormatInvariant(@"{0} .sf-element-table-cell.sfpc-section-header {{ {1} }}", IdSelector, fontInfo.ToCssString()));
            }

            return css.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the producers only on explicit disposal, before the base cleanup runs.
                cellProducers.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override string CreateImageArguments(TableLayoutInternal tableLayoutInternal, TableCell tableCell, int requestGeneration)
        {
            MiniatureVisualizationCellProducer producer = tableCell.MiniatureVisualizationCellProducer;
            // The background is written as its ARGB value in hexadecimal so that GetImageDataCore
            // can rebuild the colour. Example: opaque white has ARGB -1, written as "FFFFFFFF",
            // and parsing that with HexNumber gives -1 again.
            return Localization.FormatInvariant("{0},{1},{2},{3},{4}", producer.Id, producer.GetCurrentGeneration(), requestGeneration, tableCell.SortedDataRowIndex, tableCell.BackgroundColor.ToArgb().ToString("X", CultureInfo.InvariantCulture));
        }

        protected override ImageData GetImageDataCore(GraphicalTable snapshotNode, string key)
        {
            string[] parameters = key.Split(',');
            Guid cellProducerId;
            int generation;
            int requestGeneration;
            HierarchyNodeIndex hierarchyIndex = default(HierarchyNodeIndex);
            int bgColor;
            // Returns null if the key does not have exactly five fields, or if its id, numbers,
            // row index or colour fail to parse.
            if (
                parameters.Length != 5
                || !Guid.TryParse(parameters[0], out cellProducerId)
                || !int.TryParse(parameters[1], NumberStyles.Integer, Localization.InvariantCulture, out generation)
                || !int.TryParse(parameters[2], NumberStyles.Integer, Localization.InvariantCulture, out requestGeneration)
                || !HierarchyNodeIndex.TryParse(parameters[3], out hierarchyIndex)
                || !int.TryParse(parameters[4], NumberStyles.HexNumber, Localization.InvariantCulture, out bgColor)
                )
            {
                return null;
            }

            MiniatureVisualizationCellProducer producer;
            // An id with no current producer also returns null.
            if (cellProducers.TryGetProvider(cellProducerId, out producer))
            {
                // The chart is drawn in a table cell box that carries the cell's background colour
                // from the key.
                var cellBox = new JsonOverrideBox(ContainmentModel.TableCell, ContainerBox, new JsonBundle { ["background-color"] = ColorInfo.FromColor(System.Drawing.Color.FromArgb(bgColor)).ToCssColor() });
                // The producer draws for the generation and hierarchy row taken from the key.
                return ImageData.Create(producer.GetImageBytes(generation, hierarchyIndex, cellBox), false);
            }

            return null;
        }

        private void OnCellProducerCompleted(bool successful)
        {
            // Failed jobs and static views do not schedule an update; static views wait for their
            // jobs in CreateLayout instead.
            if (successful && !IsStatic)
            {
                ScheduleUpdate();
            }
        }
    }
}
