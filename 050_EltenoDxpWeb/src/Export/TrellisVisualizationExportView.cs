/*
 * Builds the export view for a trellised visualization, with one constructor per supported
 * visualization type. Each constructor registers an action that receives the export settings
 * later. That action adds the type's axes at fixed dock sides and then the plot web view, and in
 * every case the axes come before the plot. ShowAxisSelector decides, per export, whether each
 * axis selector appears, by combining the export scope with the model's own flag. Types without
 * axes register only their plot.
 */
using System.Linq;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class TrellisVisualizationExportView : VisualizationExportView<Visualization>
    {
        public TrellisVisualizationExportView(BarChart model)
            : base(model)
        {
            // The lambda takes export settings that the constructor does not have, so selector
            // visibility is resolved when the action runs, not when the view is built.
            AddChildrenAction(exportSettings =>
            {
                // A transposed bar chart swaps the dock sides: the X axis goes to the left edge
                // and the Y axis to the bottom, the reverse of the untransposed branch.
                if (model.IsTransposed)
                {
                    AddAxis(model.XAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                    AddAxis(model.YAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                }
                else
                {
                    AddAxis(model.XAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                    AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                }
                AddPlot(new BarChartWebView(model));
            });
        }

        public TrellisVisualizationExportView(ScatterPlot model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                AddAxis(model.XAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                AddPlot(new ScatterPlotWebView(model));
            });
        }

        public TrellisVisualizationExportView(CombinationChart model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                AddAxis(model.XAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                AddPlot(new CombinationChartWebView(model));
            });
        }

        public TrellisVisualizationExportView(LineChart model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                AddAxis(model.XAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                AddPlot(new LineChartWebView(model));
            });
        }

        public TrellisVisualizationExportView(PieChart model)
            : base(model)
        {
            // Pie charts have no axes, so the action ignores its settings argument and adds only
            // the plot.
            AddChildrenAction(a => AddPlot(new PieChartWebView(model)));
        }

        public TrellisVisualizationExportView(Treemap model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new TreemapWebView(model)));
        }

        public TrellisVisualizationExportView(WaterfallChart model)
            : base(model)
        {
            AddChildrenAction(visualizationSettings =>
            {
                // This is the same swap as the bar chart: transposing moves X to the left and Y to
                // the bottom.
                if (model.IsTransposed)
                {
                    AddAxis(model.XAxis, DockStyle.Left, ShowAxisSelector(visualizationSettings, model.XAxis.ShowAxisSelector));
                    AddAxis(model.YAxis, DockStyle.Bottom, ShowAxisSelector(visualizationSettings, model.YAxis.ShowAxisSelector));
                }
                else
                {
                    AddAxis(model.XAxis, DockStyle.Bottom, ShowAxisSelector(visualizationSettings, model.XAxis.ShowAxisSelector));
                    AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(visualizationSettings, model.YAxis.ShowAxisSelector));
                }
                AddPlot(new WaterfallChartWebView(model));
            });
        }

        public TrellisVisualizationExportView(HeatMap model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                // The heat map puts its X axis on top rather than at the bottom, leaving the
                // bottom edge for the measure axis.
                AddAxis(model.XAxis, DockStyle.Top, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                // The measure axis passes the model flag straight through instead of going through
                // ShowAxisSelector, so the export scope never overrides it. For example, a
                // details-on-demand export still shows this selector when the model flag is true.
                AddAxis(model.MeasureAxis, DockStyle.Bottom, model.MeasureAxis.ShowAxisSelector);
                AddPlot(new HeatMapWebView(model));
            });
        }

        public TrellisVisualizationExportView(ParallelCoordinatePlot model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new ParallelCoordinatePlotWebView(model)));
        }

        public TrellisVisualizationExportView(BoxPlot model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                AddAxis(model.XAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                AddPlot(new BoxPlotWebView(model));
            });
        }

        public TrellisVisualizationExportView(ScatterPlot3D model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                AddAxis(model.XAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.XAxis.ShowAxisSelector));
                AddAxis(model.YAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.YAxis.ShowAxisSelector));
                // The 3D plot docks three axes, and Z takes the top edge because bottom and left
                // are already used by X and Y.
                AddAxis(model.ZAxis, DockStyle.Top, ShowAxisSelector(exportSettings, model.ZAxis.ShowAxisSelector));
                AddPlot(new ScatterPlot3DWebView(model));
            });
        }

        public TrellisVisualizationExportView(CrossTablePlot model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                // All three cross table axes share the model's single ShowAxisSelectors flag, so
                // they are shown or hidden together.
                AddAxis(model.MeasureAxis, DockStyle.Bottom, ShowAxisSelector(exportSettings, model.ShowAxisSelectors));
                AddAxis(model.RowAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.ShowAxisSelectors));
                AddAxis(model.ColumnAxis, DockStyle.Top, ShowAxisSelector(exportSettings, model.ShowAxisSelectors));
                AddPlot(new Application.WebView.Plots.CrossTableWebView(model, false));
            });
        }

        public TrellisVisualizationExportView(TablePlot model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new Application.WebView.Plots.TablePlotWebView(model, false)));
        }

        public TrellisVisualizationExportView(DetailsOnDemandTablePlot model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new Application.WebView.Plots.DetailsOnDemandWebView(model)));
        }

        public TrellisVisualizationExportView(GraphicalTable model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                // Only the row axis is docked for a graphical table; no column or measure axis is
                // added.
                AddAxis(model.RowAxis, DockStyle.Left, ShowAxisSelector(exportSettings, model.ShowRowAxisSelector));
                AddPlot(new Application.WebView.Plots.GraphicalTableWebView(model, false));
            });
        }

        public TrellisVisualizationExportView(KpiChart model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new Application.WebView.Plots.KpiChartWebView(model)));
        }

        public TrellisVisualizationExportView(SummaryTable model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new Application.WebView.Plots.SummaryTableWebView(model, false)));
        }

        /// <summary>
        /// This overload takes the MapChart from the Maps namespace and renders it with
        /// MapChartWebView.
        /// </summary>
        public TrellisVisualizationExportView(Application.Visuals.Maps.MapChart model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new Application.WebView.Plots.MapChartWebView(model)));
        }

        /// <summary>
        /// The unqualified MapChart here is a different type, resolved through the using
        /// directives, and it is rendered with OldMapChartWebView.
        /// </summary>
        public TrellisVisualizationExportView(MapChart model)
            : base(model)
        {
            AddChildrenAction(a => AddPlot(new OldMapChartWebView(model)));
        }

        public TrellisVisualizationExportView(Application.Mods.ModVisualization model)
            : base(model)
        {
            AddChildrenAction(exportSettings =>
            {
                // OfType keeps only the ModAxis instances returned by GetAxes, so any other axis
                // kind is skipped without notice.
                foreach (var axis in model.GetAxes().OfType<Application.Mods.ModAxis>())
                {
                    var style = ModWebControl.GetDockStyle(axis);
                    // Axes whose dock style resolves to None are not docked anywhere and are left
                    // out of the export.
                    if (style == DockStyle.None)
                    {
                        continue;
                    }

                    AddAxis(axis, style, ShowAxisSelector(exportSettings, axis.ShowAxisSelector));
                }

                AddPlot(new Web.Mods.ModVisualizationWebView(model));
            });
        }

        /// <summary>
        /// This decides whether an axis selector is shown in the export, where model is the
        /// visualization's own setting. Exporting the active visualization obeys its All or
        /// Some (as in the visualization) choice and hides the selector for any other value. Details-on-demand
        /// exports always hide it, and every other export follows the model.
        /// </summary>
        private static bool ShowAxisSelector(ExportSettings exportSettings, bool model)
        {
            // The two scope values are exclusive, so at most one early branch applies. With
            // ActiveVisualization, Some and a false model flag the result is false, while All with
            // a false model flag gives true.
            if (exportSettings.Exported == ExportSettings.WhatToExport.ActiveVisualization)
            {
                switch (exportSettings.ActiveVisualizationSettings.ShowAxisSelectors)
                {
                    case AxisSelectorsVisible.All:
                        return true;
                    case AxisSelectorsVisible.Some:
                        return model;
                    default:
                        return false;
                }
            }

            if (exportSettings.Exported == ExportSettings.WhatToExport.DetailsOnDemand)
            {
                return false;
            }

            return model;
        }
    }
}
