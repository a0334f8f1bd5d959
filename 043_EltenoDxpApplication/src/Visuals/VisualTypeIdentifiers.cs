using System;
using System.Collections.Concurrent;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Provides unique identifiers for all of the visualization types which are provided with Elteno.
    /// </summary>
    [ApiVersion("2.0")]
    public abstract class VisualTypeIdentifiers : TypeIdentifiers
    {
        /// <summary>
        /// Created through the string overload, so no getter is registered for it. Its display name
        /// always comes from the fallback in GetLocalizedDisplayNamePrivate.
        /// </summary>
        internal static readonly TypeIdentifier VisualStandIn = CreateEltenoTypeIdentifier(
            "Elteno.VisualStandIn", "Visual stand-in");

        /// <summary>
        /// TypeIdentifiers that contains a getter for the localized name for metadata.
        /// </summary>
        private static readonly ConcurrentDictionary<TypeIdentifier, Func<string>> TypeIdentifiers =
            new ConcurrentDictionary<TypeIdentifier, Func<string>>();

        /// <summary>
        /// The class is abstract and its only constructor is private, so it can be neither
        /// instantiated nor subclassed from outside. It serves purely as a holder of static
        /// identifiers.
        /// </summary>
        private VisualTypeIdentifiers()
        {
        }

        internal static TypeIdentifier FromPlotType(PlotType plotType)
        {
            // Each PlotType maps to exactly one identifier. Several identifiers, such as the
            // miniature visualizations, the web map layers and DetailsOnDemandTable, have no
            // PlotType and are never returned here.
            switch (plotType)
            {
                case PlotType.TablePlot:
                    return Table;
                case PlotType.CrossTablePlot:
                    return CrossTable;
                case PlotType.BarChart:
                    return BarChart;
                case PlotType.WaterfallChart:
                    return WaterfallChart;
                case PlotType.LineChart:
                    return LineChart;
                case PlotType.ParallelCoordinatePlot:
                    return ParallelCoordinatePlot;
                case PlotType.PieChart:
                    return PieChart;
                case PlotType.ScatterPlot:
                    return ScatterPlot;
                case PlotType.ScatterPlot3D:
                    return ScatterPlot3D;
                case PlotType.Treemap:
                    return Treemap;
                case PlotType.MapChart:
                    return MapChart2; //NOTE:here we intentionally refer to the new type
                case PlotType.BoxPlot:
                    return BoxPlot;
                case PlotType.SummaryTable:
                    return SummaryTable;
                case PlotType.TextArea:
                    // TextArea plots map to HtmlTextArea, not to the obsolete TextArea identifier.
                    return HtmlTextArea;
                case PlotType.PredictiveModelSummaryArea:
                    return PredictiveModelSummaryArea;
                case PlotType.DiagnosticVisualizationsListArea:
                    return DiagnosticVisualizationsListArea;
                case PlotType.HeatMap:
                    return HeatMap;
                case PlotType.CombinationChart:
                    return CombinationChart;
                case PlotType.GraphicalTable:
                    return GraphicalTable;
                case PlotType.KpiChart:
                    return KpiChart;
                default:
                    // A PlotType value added without a case here throws at run time rather than
                    // returning a default identifier.
                    throw new EnumNotImplementedException<PlotType>(plotType);
            }
        }

        internal static string GetLocalizedDisplayName(TypeIdentifier typeId, TypeIdentifier? innerVisualTypeId = null)
        {
            // The outer type's name is the first format argument and the inner type's name is the
            // second. Both are resolved through the same lookup, so each can be localized or use
            // the fallback independently.
            if (innerVisualTypeId != null)
                return Localization.Format(Resources.VisualizationWithInnerVisualizationDisplayNameFormat,
                    GetLocalizedDisplayNamePrivate(typeId), GetLocalizedDisplayNamePrivate(innerVisualTypeId));

            // With no inner type, the result is the plain display name with no formatting applied.
            return GetLocalizedDisplayNamePrivate(typeId);
        }

        /// <summary>
        /// Creates a type identifier and registers the getter for its localized display name.
        /// Throws if a getter is already registered for the identifier.
        /// </summary>
        /// <returns>The created type identifier.</returns>
        private static TypeIdentifier CreateEltenoTypeIdentifier(string name, Func<string> getter)
        {
            // Passing getter() yields a string, so this resolves to the string overload rather
            // than recursing into this method. The string is evaluated once, in the culture
            // current during type initialization, and becomes the identifier's fixed DisplayName.
            // The getter is kept so later lookups follow the current language.
            TypeIdentifier typeId = CreateEltenoTypeIdentifier(name, getter());
            // A second registration for an equal identifier fails the whole type initializer.
            // After that, every access to this class throws TypeInitializationException.
            if (!TypeIdentifiers.TryAdd(typeId, getter))
            {
                throw ExceptionHelper.InvalidOperation("Attempt to create type identifier twice.");
            }

            return typeId;
        }

        /// <summary>
        /// Get Localized Name. If no mapping exists return desired name.
        /// </summary>
        /// <returns>Return DisplayName, marked for localization. If no getter exist return TypeID display name</returns>
        private static string GetLocalizedDisplayNamePrivate(TypeIdentifier typeId)
        {
            // Identifiers registered here return a freshly localized name on each call. Others,
            // including VisualStandIn, fall back to the name fixed when they were created.
            if (TypeIdentifiers.TryGetValue(typeId, out Func<string>? getter))
            {
                return getter();
            }

            return typeId.DisplayName;
        }

        #region Document
        /// <summary>
        /// Registered as a separate identifier from Table, so it gets its own default-title
        /// resource.
        /// </summary>
        internal static readonly TypeIdentifier DetailsOnDemandTable = CreateEltenoTypeIdentifier(
            "Elteno.DetailsOnDemandTable", () => Resources.DetailsOnDemandDefaultTitle);
        #endregion

        #region Data Preview
        /// <summary>
        /// This display name is a literal and is not translated. It is identical in every language.
        /// </summary>
        internal static readonly TypeIdentifier DataOverviewTable = CreateEltenoTypeIdentifier(
            "Elteno.DataOverviewTable", () => "Data overview table");
        #endregion

        #region Mod

        /// <summary>
        /// The display name comes from the empty-title resource for mods.
        /// </summary>
        internal static readonly TypeIdentifier Mod = CreateEltenoTypeIdentifier(
            "Elteno.Mod", () => Resources.VisualizationModEmptyTitle);

        #endregion

        #region Visualization plots

        #region Area plots

        /// <summary>
        /// The identifier of a text box visualization.
        /// </summary>
        [Obsolete("Use HtmlTextArea instead.")]
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier TextArea = CreateEltenoTypeIdentifier(
            "Elteno.TextArea", () => Resources.TextBoxDefaultTitle);

        #endregion

        #region Grid plot paradigm

        #region Grid plots

        /// <summary>
        /// The identifier of a table visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier Table = CreateEltenoTypeIdentifier(
            "Elteno.Table", () => Resources.Table);

        #endregion

        #region Grid plot types

        #region Graphical table

        /// <summary>
        /// The identifier of a Graphical table visualization.
        /// </summary>
        [ApiVersion("4.0.0")]
        public static readonly TypeIdentifier GraphicalTable = CreateEltenoTypeIdentifier(
            "Elteno.GraphicalTable", () => Resources.GraphicalTableDefaultTitle);

        #endregion

        #region Miniature visualizations

        /// <summary>
        /// The identifier of the sparkline miniature visualization visualization.
        /// </summary>
        [ApiVersion("4.0.0")]
        public static readonly TypeIdentifier SparklineMiniatureVisualization = CreateEltenoTypeIdentifier(
            "Elteno.SparklineMiniatureVisualization", () => Resources.SparklinesDefaultTitle);
        /// <summary>
        /// The identifier of the calculated value miniature visualization.
        /// </summary>
        [ApiVersion("4.0.0")]
        public static readonly TypeIdentifier CalculatedValueMiniatureVisualization = CreateEltenoTypeIdentifier(
            "Elteno.CalculatedValueMiniatureVisualization", () => Resources.CalculatedValueDefaultTitle);
        /// <summary>
        /// The identifier of the icon miniature visualization.
        /// </summary>
        [ApiVersion("4.0.0")]
        public static readonly TypeIdentifier IconMiniatureVisualization = CreateEltenoTypeIdentifier(
            "Elteno.IconMiniatureVisualization", () => Resources.IconDefaultTitle);

        /// <summary>
        /// The identifier of the bullet graph miniature visualization.
        /// </summary>
        [ApiVersion("4.5.0")]
        public static readonly TypeIdentifier BulletGraphMiniatureVisualization = CreateEltenoTypeIdentifier(
            "Elteno.BulletGraphMiniatureVisualization", () => Resources.BulletGraphDefaultTitle);

        /// <summary>
        /// The identifier of a KPI visualization.
        /// </summary>
        [ApiVersion("7.12.0")]
        public static readonly TypeIdentifier KpiVisualization = CreateEltenoTypeIdentifier(
            "Elteno.KpiVisualization", () => Resources.KpiVisualizationDefaultTitle);
        #endregion

        #region Cross table

        /// <summary>
        /// The identifier of a cross table visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier CrossTable = CreateEltenoTypeIdentifier(
            "Elteno.CrossTable", () => Resources.CrossTableDefaultTitle);

        #endregion

        #endregion

        #endregion



        #region Categorical plot paradigm

        #region Vertical categorical plots

        /// <summary>
        /// The identifier of a bar chart visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier BarChart = CreateEltenoTypeIdentifier(
            "Elteno.BarChart", () => Resources.BarChartDefaultTitle);

        /// <summary>
        /// The identifier of a waterfall chart visualization.
        /// </summary>
        [ApiVersion("7.6.0")]
        public static readonly TypeIdentifier WaterfallChart = CreateEltenoTypeIdentifier(
            "Elteno.WaterfallChart", () => Resources.WaterfallChartDefaultTitle);

        /// <summary>
        /// The identifier of a line chart visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier LineChart = CreateEltenoTypeIdentifier(
            "Elteno.LineChart", () => Resources.LineChartDefaultTitle);

        /// <summary>
        /// The identifier of a parallel coordinate plot visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier ParallelCoordinatePlot = CreateEltenoTypeIdentifier(
            "Elteno.ParallelCoordinatePlot", () => Resources.ParallelCoordinatePlotDefaultTitle);

        #endregion

        #region Pie chart

        /// <summary>
        /// The identifier of a pie chart visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier PieChart = CreateEltenoTypeIdentifier(
            "Elteno.PieChart", () => Resources.PieChartDefaultTitle);

        #endregion

        #region Scatter plots

        /// <summary>
        /// The identifier of a scatter plot visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier ScatterPlot = CreateEltenoTypeIdentifier(
            "Elteno.ScatterPlot", () => Resources.ScatterPlotDefaultTitle);

        /// <summary>
        /// The identifier of a map chart visualization.
        /// </summary>
        [Obsolete("Use MapChart2 instead.")]
        [ApiVersion("2.0")]
        // ReSharper disable once InconsistentNaming
        public static readonly TypeIdentifier MapChart = CreateEltenoTypeIdentifier(
            "Elteno.MapChart", () => Resources.MapPlotDefaultTitle);

        /// <summary>
        /// The identifier of a web map chart visualization.
        /// </summary>
        [ApiVersion("6.5.0")]
        // ReSharper disable once InconsistentNaming
        public static readonly TypeIdentifier MapChart2 = CreateEltenoTypeIdentifier(
            "Elteno.WebMapChart", () => Resources.MapPlotDefaultTitle);

        #endregion

        #region Box plot

        /// <summary>
        /// The identifier of a box plot visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier BoxPlot = CreateEltenoTypeIdentifier(
            "Elteno.BoxPlot", () => Resources.BoxPlotDefaultTitle);
        #endregion

        #region Summary table
        /// <summary>
        /// The identifier of a Summary table visualization.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier SummaryTable = CreateEltenoTypeIdentifier(
            "Elteno.SummaryTable", () => Resources.SummaryTableDefaultTitle);
        #endregion

        #region Scatter plot 3D
        /// <summary>
        /// The identifier of a 3D scatter plot visualization.
        /// </summary>
        [ApiVersion("2.2.0")]
        public static readonly TypeIdentifier ScatterPlot3D = CreateEltenoTypeIdentifier(
            "Elteno.ScatterPlot3D", () => Resources.ScatterPlot3dDefaultTitle);
        #endregion

        #region Treemap
        /// <summary>
        /// The identifier of a treemap visualization.
        /// </summary>
        [ApiVersion("3.0.0")]
        public static readonly TypeIdentifier Treemap = CreateEltenoTypeIdentifier(
            "Elteno.Treemap", () => Resources.TreemapDefaultTitle);
        #endregion

        #region Heat Map
        /// <summary>
        /// The identifier of a heat map visualization.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly TypeIdentifier HeatMap = CreateEltenoTypeIdentifier(
            "Elteno.HeatMap", () => Resources.HeatMapDefaultTitle);
        #endregion

        #region CombinationChart
        /// <summary>
        /// The identifier of a CombinationChart visualization.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly TypeIdentifier CombinationChart = CreateEltenoTypeIdentifier(
            "Elteno.CombinationChart", () => Resources.CombinationChartDefaultTitle);
        #endregion

        #region HtmlTextArea
        /// <summary>
        /// The identifier of a HtmlTextArea visualization.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly TypeIdentifier HtmlTextArea = CreateEltenoTypeIdentifier(
            "Elteno.HtmlTextArea", () => Resources.TextBoxDefaultTitle);
        #endregion

        #region Predictive area

        /// <summary>
        /// This shares its display name with the text box identifiers. Only the identifier, not the
        /// name, distinguishes these types.
        /// </summary>
        internal static readonly TypeIdentifier PredictiveModelSummaryArea = CreateEltenoTypeIdentifier(
            "Elteno.PredictiveModelSummaryArea", () => Resources.TextBoxDefaultTitle);

        #endregion

        #region Diagnostic Visualizations

        /// <summary>
        /// This is another identifier that shares the text box display name. Code that tells types
        /// apart must compare identifiers, not names.
        /// </summary>
        internal static readonly TypeIdentifier DiagnosticVisualizationsListArea = CreateEltenoTypeIdentifier(
            "Elteno.DiagnosticVisualizationsListArea", () => Resources.TextBoxDefaultTitle);

        #endregion

        #region Web Map Chart markerlayer visualization
        /// <summary>
        /// Internal to this assembly and not reachable from FromPlotType. It is used only where
        /// this identifier is referenced directly.
        /// </summary>
        internal static readonly TypeIdentifier WebMarkerLayerVisualization = CreateEltenoTypeIdentifier(
            "Elteno.WebMarkerLayerVisualization", () => Resources.MarkerLayerVisualizationDefaultTitle);

        #endregion

        #region Web Map Chart featurelayer visualization

        /// <summary>
        /// Internal and not produced by FromPlotType, like the marker layer identifier above.
        /// </summary>
        internal static readonly TypeIdentifier WebFeatureLayerVisualization = CreateEltenoTypeIdentifier(
            "Elteno.WebFeatureLayerVisualization", () => Resources.FeatureLayerVisualizationDefaultTitle);
        #endregion

        #region Kpi Chart 

        /// <summary>
        /// The identifier of a KPI chart visualization
        /// </summary>
        [ApiVersion("7.12.0")]
        public static readonly TypeIdentifier KpiChart = CreateEltenoTypeIdentifier(
            "Elteno.KpiChart", () => Resources.KpiChartDefaultTitle);
        #endregion

        #endregion

        #endregion
    }


}
