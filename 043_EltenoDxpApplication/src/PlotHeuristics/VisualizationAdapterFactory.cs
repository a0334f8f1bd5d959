/*
 * Builds visuals on a single page for the recommendation code. Each Create method adds a new
 * visual of one kind to the page, binds it to the given data table through Configure, and applies
 * defaults for that kind of axis or coloring. It then wraps the visual in the matching adapter.
 * Configure is the shared step: it sets the table reference, hides the marking legend item, and
 * shows the data table legend item only when more than one table is included in axis controls. For
 * map charts, the new data layer's visualization and the map itself are both configured. The mod
 * path skips Configure and does not use its dataTable argument.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using System.Linq;

    using Elteno.Dxp.Application.Mods;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.Maps;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;
    using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

    [DoNotUseOutsideAssembly]
    internal class VisualizationAdapterFactory : IVisualizationAdapterFactory<Visualization>
    {
        /// <summary>
        /// The page that owns every visual this factory creates; each Create call adds one more
        /// visual to its collection, so two calls give two visuals.
        /// </summary>
        private readonly Page page;

        public VisualizationAdapterFactory(Page page)
        {
            this.page = page;
        }

        #region IVisualizationAdapterFactory<Visualization> Members

        /// <inheritdoc/>
        public IBarChartAdapter<Visualization> CreateBarChart(DataTable dataTable)
        {
            BarChart chart = this.page.Visuals.AddNew<BarChart>();
            // Shared binding and legend setup come first; default formatting and automatic label
            // layout are then applied to both the X and Y scales.
            Configure(dataTable, chart);
            chart.SetDefaultFormatting(chart.XAxis.Scale, chart.YAxis.Scale);
            chart.XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            chart.YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;

            return new BarChartAdapter(chart);
        }

        /// <inheritdoc/>
        public ILineChartAdapter<Visualization> CreateLineChart(DataTable dataTable)
        {
            LineChart chart = this.page.Visuals.AddNew<LineChart>();
            Configure(dataTable, chart);
            chart.SetDefaultFormatting(chart.XAxis.Scale, chart.YAxis.Scale);
            chart.XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            chart.YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            return new LineChartAdapter(chart);
        }

        /// <inheritdoc/>
        public IScatterPlotAdapter<Visualization> CreateScatterPlot(DataTable dataTable)
        {
            ScatterPlot plot = this.page.Visuals.AddNew<ScatterPlot>();
            Configure(dataTable, plot);
            plot.SetDefaultFormatting(plot.XAxis.Scale, plot.YAxis.Scale);
            plot.XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            plot.YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            // Besides the common axis defaults, a scatter plot gets its line connection
            // auto-configured, and only marked items are labelled.
            plot.LineConnection.AutoConfigure();
            plot.LabelVisibility = LabelVisibility.Marked;
            return new ScatterPlotAdapter(plot);
        }

        /// <inheritdoc/>
        public IPieChartAdapter<Visualization> CreatePieChart(DataTable dataTable)
        {
            PieChart chart = this.page.Visuals.AddNew<PieChart>();
            Configure(dataTable, chart);
            return new PieChartAdapter(chart);
        }

        /// <inheritdoc/>
        public ICrossTablePlotAdapter<Visualization> CreateCrossTablePlot(DataTable dataTable)
        {
            CrossTablePlot plot = this.page.Visuals.AddNew<CrossTablePlot>();
            Configure(dataTable, plot);
            // Coloring is auto-configured after the table is bound, and its legend item is made
            // visible.
            plot.AutoConfigureColoring();
            plot.Colorings.LegendItem.Visible = true;
            return new CrossTablePlotAdapter(plot);
        }

        /// <inheritdoc/>
        public IParallelCoordinatePlotAdapter<Visualization> CreateParallelCoordinatePlot(DataTable dataTable)
        {
            ParallelCoordinatePlot plot = this.page.Visuals.AddNew<ParallelCoordinatePlot>();
            Configure(dataTable, plot);
            // A parallel coordinate plot has a single right scale, so only that scale gets default
            // formatting and automatic label layout.
            plot.SetDefaultFormatting(plot.RightScale);
            plot.RightScale.LabelLayout = ScaleLabelLayout.Automatic;
            return new ParallelCoordinatePlotAdapter(plot);
        }

        /// <inheritdoc/>
        public ITreemapAdapter<Visualization> CreateTreemap(DataTable dataTable)
        {
            Treemap treemap = this.page.Visuals.AddNew<Treemap>();
            Configure(dataTable, treemap);
            return new TreemapAdapter(treemap);
        }

        /// <inheritdoc/>
        public ITablePlotAdapter<Visualization> CreateTablePlot(DataTable dataTable)
        {
            TablePlot plot = this.page.Visuals.AddNew<TablePlot>();
            Configure(dataTable, plot);

            // Colorings are cleared after Configure, and legend visibility is then left to
            // auto-configuration.
            plot.Colorings.Clear();
            plot.SetAutoConfigureLegendVisibility();

            return new TablePlotAdapter(plot);
        }

        /// <inheritdoc/>
        public IMapChartAdapter<Visualization> CreateMarkerMapChart(DataTable dataTable)
        {
            MapChart map = this.page.Visuals.AddNew<MapChart>();
            // A marker layer is added and its visualization is bound to the table before the map
            // itself is configured, so the layer and the map reference the same table.
            var layer = (MapChartDataLayer) map.Layers.AddNew(MapChartLayerTypeIdentifiers.MarkerLayer);
            Configure(dataTable, layer.Visualization);
            Configure(dataTable, map);

            // The layer title is copied from the map's table name only when a table reference is
            // set; otherwise the layer keeps its own title.
            if (map.Data.DataTableReference != null)
            {
                layer.Title = map.Data.DataTableReference.Name;
            }

            return new MapChartAdapter(map);
        }

        /// <inheritdoc/>
        public IMapChartAdapter<Visualization> CreateFeatureMapChart(DataTable dataTable)
        {
            MapChart map = this.page.Visuals.AddNew<MapChart>();
            // Same sequence as the marker map, but the added layer is a feature layer.
            var layer = (MapChartDataLayer) map.Layers.AddNew(MapChartLayerTypeIdentifiers.FeatureLayer);
            Configure(dataTable, layer.Visualization);
            Configure(dataTable, map);

            if (map.Data.DataTableReference != null)
            {
                layer.Title = map.Data.DataTableReference.Name;
            }

            return new MapChartAdapter(map);
        }

        /// <inheritdoc/>
        public ICombinationChartAdapter<Visualization> CreateCombinationChart(DataTable dataTable)
        {
            CombinationChart chart = this.page.Visuals.AddNew<CombinationChart>();
            Configure(dataTable, chart);
            chart.SetDefaultFormatting(chart.XAxis.Scale, chart.YAxis.Scale);
            chart.XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            chart.YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            return new CombinationChartAdapter(chart);
        }

        /// <inheritdoc/>
        public IWaterfallChartAdapter<Visualization> CreateWaterfallChart(DataTable dataTable)
        {
            WaterfallChart chart = this.page.Visuals.AddNew<WaterfallChart>();
            Configure(dataTable, chart);
            chart.SetDefaultFormatting(chart.XAxis.Scale, chart.YAxis.Scale);
            chart.XAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            chart.YAxis.Scale.LabelLayout = ScaleLabelLayout.Automatic;
            return new WaterfallChartAdapter(chart);
        }

        /// <inheritdoc/>
        public IModAdapter<Visualization> CreateMod(DataTable dataTable, ManagedModDefinition definition)
        {
            // Only the mod definition is assigned here; Configure is not called, so no table
            // binding, legend setup or user preferences are applied.
            ModVisualization modVisual = this.page.Visuals.AddNew<ModVisualization>();
            modVisual.ModReference = definition;
            return new ModAdapter(modVisual);
        }

        #endregion

        /// <summary>
        /// Common setup for every configured visual: table binding, legend visibility, then user
        /// preferences. It asks the visual's context for the DataManager, so the visual must
        /// already belong to a page with that service.
        /// </summary>
        private static void Configure(DataTable dataTable, Visualization visual)
        {
            visual.Data.DataTableReference = dataTable;
            visual.Data.MarkingLegendItem.Visible = false;
            
            DataManager dataManager = visual.Context.GetService<DataManager>();
            
            // The table legend item is shown only when at least two tables count for axis
            // controls. For example, with three tables of which two have IncludeInAxisControls
            // set, the count is 2 and the item is shown; with only one such table it is hidden.
            visual.Data.DataTableLegendItem.Visible = dataManager.Tables.Count(table => table.IncludeInAxisControls) > 1;
            
            // User preferences are applied last, after the table and legend settings above.
            visual.ApplyUserPreferences();
        }
     }
}
