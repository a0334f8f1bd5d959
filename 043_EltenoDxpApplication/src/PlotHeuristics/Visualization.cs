/*
 * Defines generic adapters that wrap a visualization of type T and expose its axes, trellis and
 * chart settings through one common shape, plus a factory that builds each adapter from a data
 * table. Most chart adapters gain a trellis through ITrellisVisualizationAdapter<T>; the mod,
 * cross table and table plot adapters do not. Whether an axis offers scaling or coloring depends
 * on whether a chart types it as IScaleAxisAdapter or IColorAxisAdapter.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using System.Collections.Generic;

    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.ConditionalColoring;
    using Elteno.Dxp.Application.Visuals.Maps;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Base of every chart adapter: the wrapped visualization, its data adapter and the minimum bin
    /// count for time binning, all read-only here.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IVisualizationAdapter<T>
    {
        T Visualization { get; }

        IVisualizationDataAdapter Data { get; }

        int MinNumberOfBinsWhenTimeBinning { get; }
    }

    /// <summary>
    /// Reaches axes by name through GetAxis instead of fixed axis properties, and extends the base
    /// directly, so it has no trellis.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IModAdapter<T> : IVisualizationAdapter<T>
    {
        IAxisAdapter GetAxis(string axisName);

        IColorAxisAdapter ColorAxis { get; }
    }

    /// <summary>
    /// Adds the trellis adapter; ten of the chart adapters below extend this.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface ITrellisVisualizationAdapter<T> : IVisualizationAdapter<T>
    {
        ITrellisAdapter Trellis { get; }
    }

    /// <summary>
    /// Bar chart: category X axis, scale Y axis and a color axis that exposes Coloring, plus
    /// settable stack mode and bar sorting.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IBarChartAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IAxisAdapter XAxis { get; }

        IScaleAxisAdapter YAxis { get; }

        IColorAxisAdapter ColorAxis { get; }

        StackMode StackMode { get; set; }

        bool SortedBars { get; set; }

        void AddDefaultReferenceLines();
    }

    [DoNotUseOutsideAssembly]
    internal interface ILineChartAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IAxisAdapter XAxis { get; }

        IScaleAxisAdapter YAxis { get; }

        /// <summary>
        /// Typed as a plain IAxisAdapter, unlike the bar chart's color axis, so no Coloring is
        /// reachable through it.
        /// </summary>
        IAxisAdapter ColorAxis { get; }

        void AddDefaultReferenceLines();
    }

    /// <summary>
    /// Both X and Y are scale axes, so each can use individual scaling; size, shape and marker-by
    /// are plain axes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IScatterPlotAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IScaleAxisAdapter XAxis { get; }

        IScaleAxisAdapter YAxis { get; }

        IColorAxisAdapter ColorAxis { get; }

        IAxisAdapter SizeAxis { get; }

        IAxisAdapter ShapeAxis { get; }

        IAxisAdapter MarkerByAxis { get; }

        MarkerClass MarkerClass { get; set; }

        void AddDefaultReferenceLines();
    }

    /// <summary>
    /// Pie chart has no X or Y axis; both its color and sector size axes are plain axes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IPieChartAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IAxisAdapter ColorAxis { get; }

        IAxisAdapter SectorSizeAxis { get; }
    }

    /// <summary>
    /// Extends the base directly, so there is no trellis; column, row and measure are plain axes.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface ICrossTablePlotAdapter<T> : IVisualizationAdapter<T>
    {
        IAxisAdapter ColumnAxis { get; }

        IAxisAdapter RowAxis { get; }

        IAxisAdapter MeasureAxis { get; }
    }

    [DoNotUseOutsideAssembly]
    internal interface IParallelCoordinatePlotAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IAxisAdapter ColorAxis { get; }

        IAxisAdapter LineByAxis { get; }

        IParallelCoordinatePlotColumnCollectionAdapter Columns { get; }
    }

    /// <summary>
    /// Add-only: this interface offers neither removal nor enumeration, so columns go in one at a
    /// time.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IParallelCoordinatePlotColumnCollectionAdapter
    {
        void Add(ParallelCoordinatePlotColumn column);
    }

    [DoNotUseOutsideAssembly]
    internal interface ITreemapAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IColorAxisAdapter ColorAxis { get; }

        IAxisAdapter SizeAxis { get; }

        IAxisAdapter HierarchyAxis { get; }
    }

    /// <summary>
    /// Extends the base directly, so no trellis; columns are added as a batch through AddRange.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface ITablePlotAdapter<T> : IVisualizationAdapter<T>
    {
        ITableColumnCollectionAdapter TableColumns { get; }
    }

    [DoNotUseOutsideAssembly]
    internal interface ITableColumnCollectionAdapter
    {
        void AddRange(IList<DataColumn> dataColumn);
    }

    /// <summary>
    /// Shared base of the feature and marker layer adapters: a geographic extent and a geocoding
    /// auto-configuration call that takes three flags and returns a bool.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface ILayerVisualizationAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        GeographicExtent Extent { get; }

        bool AutoConfigureGeocoding(bool forceAutoload, bool allowChangeAxisExpression, bool applyColumnClassification);
    }

    [DoNotUseOutsideAssembly]
    internal interface IFeatureLayerVisualizationAdapter<T> : ILayerVisualizationAdapter<T>
    {
        IAxisAdapter ColorAxis { get; }

        IAxisAdapter GeocodingAxis { get; }
    }

    /// <summary>
    /// Marker layer: settable positioning method, geocoding axis, scale X and Y axes, and plain
    /// color, size and shape axes.
    /// </summary>
    internal interface IMarkerLayerVisualizationAdapter<T> : ILayerVisualizationAdapter<T>
    {
        PositioningMethod PositioningMethod { get; set; }

        IAxisAdapter GeocodingAxis { get; }

        IScaleAxisAdapter XAxis { get; }

        IScaleAxisAdapter YAxis { get; }

        IAxisAdapter ColorAxis { get; }

        IAxisAdapter SizeAxis { get; }

        IAxisAdapter ShapeAxis { get; }
    }

    /// <summary>
    /// SeriesType is write-only, while IndexedSeriesType reads and writes a series type per
    /// category key.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface ICombinationChartAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IAxisAdapter XAxis { get; }

        IScaleAxisAdapter YAxis { get; }

        IAxisAdapter SeriesByAxis { get; }

        CombinationChartSeriesType SeriesType { set; }

        IIndexedCombinationChartSeriesTypeAdapter IndexedSeriesType { get; }

        void AddDefaultReferenceLines();
    }

    [DoNotUseOutsideAssembly]
    internal interface IIndexedCombinationChartSeriesTypeAdapter
    {
        CombinationChartSeriesType this[CategoryKey key] { get; set; }
    }

    [DoNotUseOutsideAssembly]
    internal interface IWaterfallChartAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IAxisAdapter XAxis { get; }

        IScaleAxisAdapter YAxis { get; }

        IColorAxisAdapter ColorAxis { get; }

        int TotalBarLevel { get; set; }

        void AddDefaultReferenceLines();
    }

    /// <summary>
    /// Map chart: a layer collection plus calls to load default layers and reset the view extent.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IMapChartAdapter<T> : ITrellisVisualizationAdapter<T>
    {
        IMapChartLayerCollectionAdapter Layers { get; }

        void LoadDefaultLayers();

        void ResetViewExtent();
    }

    [DoNotUseOutsideAssembly]
    internal interface IMapChartLayerCollectionAdapter : IEnumerable<IMapChartLayerAdapter>
    {
        IMapChartLayerAdapter AddNew(MapChartLayerTypeIdentifier layerType);
    }

    /// <summary>
    /// Links a map layer back to its layer visualization adapter, so the extent and geocoding call
    /// are reachable from the layer.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IMapChartDataLayerAdapter<T> : IMapChartLayerAdapter
    {
        ILayerVisualizationAdapter<T> Visualization { get; }
    }

    [DoNotUseOutsideAssembly]
    internal interface ITrellisAdapter
    {
        IAxisAdapter PanelAxis { get; }

        TrellisMode TrellisMode { get; set; }

        void SetManualLayout(int rowCount, int columnCount);
    }

    /// <summary>
    /// Common axis shape: a settable parsed plot expression, settable axis, evaluation and category
    /// modes, and a read-only numeric row mapper.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IAxisAdapter
    {
        Elteno.Dxp.Data.Expressions.PlotExpressionParsed PlotExpression { get; set; }

        AxisMode AxisMode { get; set; }

        AxisEvaluationMode EvaluationMode { get; set; }

        CategoryMode CategoryMode { get; set; }

        Elteno.Dxp.Data.Visuals.INumericRowMapper RowMapper { get; }
    }

    [DoNotUseOutsideAssembly]
    internal interface IScaleAxisAdapter : IAxisAdapter
    {
        bool IndividualScaling { get; set; }

        IndividualScalingMode IndividualScalingMode { get; set; }
    }

    [DoNotUseOutsideAssembly]
    internal interface IColorAxisAdapter : IAxisAdapter
    {
        Coloring Coloring { get; }
    }

    /// <summary>
    /// One create method per chart kind, each taking the source table; marker and feature maps
    /// share one return type, so the map kind is set only by which method is called.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IVisualizationAdapterFactory<T>
    {
        IBarChartAdapter<T> CreateBarChart(DataTable dataTable);

        IModAdapter<T> CreateMod(DataTable dataTable, Mods.ManagedModDefinition definition);

        ILineChartAdapter<T> CreateLineChart(DataTable dataTable);

        IScatterPlotAdapter<T> CreateScatterPlot(DataTable dataTable);

        IPieChartAdapter<T> CreatePieChart(DataTable dataTable);

        ICrossTablePlotAdapter<T> CreateCrossTablePlot(DataTable dataTable);

        IParallelCoordinatePlotAdapter<T> CreateParallelCoordinatePlot(DataTable dataTable);

        ITreemapAdapter<T> CreateTreemap(DataTable dataTable);

        ITablePlotAdapter<T> CreateTablePlot(DataTable dataTable);

        IMapChartAdapter<T> CreateMarkerMapChart(DataTable dataTable);

        IMapChartAdapter<T> CreateFeatureMapChart(DataTable dataTable);

        ICombinationChartAdapter<T> CreateCombinationChart(DataTable dataTable);

        IWaterfallChartAdapter<T> CreateWaterfallChart(DataTable dataTable);
    }

    /// <summary>
    /// Exposes the visualization's data table reference for both reading and replacement.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IVisualizationDataAdapter
    {
        DataTable DataTableReference { get; set; }
    }
}
