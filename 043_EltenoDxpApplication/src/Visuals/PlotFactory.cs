/*
 * Maps a plot type or a miniature visualization type to its default display title, read from the
 * application's localized resource texts. Each of the two overloads is a single switch with no
 * shared state, so they can be called in any order. Any value without a case yields an empty
 * string rather than an exception.
 */
using Elteno.Dxp.Application.Visuals.Miniatures;

using Texts = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Holds no fields, so both lookups depend only on their argument and on the current resource
    /// culture.
    /// </summary>
    internal static class PlotFactory
    {
        #region Public methods

        // Displayable name of plot
        public static string PlotDefaultTitle(PlotType plotType)
        {
            // Every branch, default included, assigns this variable, so it is always definitely
            // assigned before the single return.
            string plotName;
            switch (plotType)
            {
                case PlotType.BarChart:
                    plotName = Texts.BarChartDefaultTitle;
                    break;

                case PlotType.WaterfallChart:
                    plotName = Texts.WaterfallChartDefaultTitle;
                    break;

                case PlotType.ParallelCoordinatePlot:
                    plotName = Texts.ParallelCoordinatePlotDefaultTitle;
                    break;

                case PlotType.PieChart:
                    plotName = Texts.PieChartDefaultTitle;
                    break;

                // Table plots use the resource named Table rather than one following the
                // DefaultTitle naming, so editing that resource changes this title too.
                case PlotType.TablePlot:
                    plotName = Texts.Table;
                    break;

                case PlotType.CrossTablePlot:
                    plotName = Texts.CrossTableDefaultTitle;
                    break;

                case PlotType.LineChart:
                    plotName = Texts.LineChartDefaultTitle;
                    break;

                case PlotType.ScatterPlot:
                    plotName = Texts.ScatterPlotDefaultTitle;
                    break;

                case PlotType.ScatterPlot3D:
                    plotName = Texts.ScatterPlot3dDefaultTitle;
                    break;

                case PlotType.Treemap:
                    plotName = Texts.TreemapDefaultTitle;
                    break;

                case PlotType.HeatMap:
                    plotName = Texts.HeatMapDefaultTitle;
                    break;

                case PlotType.MapChart:
                    plotName = Texts.MapPlotDefaultTitle;
                    break;

                case PlotType.TextArea:
                    plotName = Texts.TextBoxDefaultTitle;
                    break;

                case PlotType.BoxPlot:
                    plotName = Texts.BoxPlotDefaultTitle;
                    break;

                case PlotType.SummaryTable:
                    plotName = Texts.SummaryTableDefaultTitle;
                    break;

                case PlotType.CombinationChart:
                    plotName = Texts.CombinationChartDefaultTitle;
                    break;

                case PlotType.GraphicalTable:
                    plotName = Texts.GraphicalTableDefaultTitle;
                    break;
				case PlotType.KpiChart:
					plotName = Texts.KpiChartDefaultTitle;
					break;
                // The two predictive modeling areas take their titles from panel title resources
                // of that tool, not from DefaultTitle resources.
                case PlotType.PredictiveModelSummaryArea:
                    plotName = Texts.PredictiveModelingTool_ModelSummaryPanelTitle;
                    break;
                case PlotType.DiagnosticVisualizationsListArea:
                    plotName = Texts.PredictiveModelingTool_DiagnosticPlotsPanelTitle;
                    break;

                // Any PlotType not listed above, for example a member added to the enum later,
                // falls through to an empty title; it must get its own case here to show a name.
                default:
                    plotName = string.Empty;
                    break;
            }

            return plotName;
        }

        // Displayable name of plot
        public static string PlotDefaultTitle(MiniatureVisualizationType plotType)
        {
            // Same pattern as the PlotType overload, but for miniature visualizations shown inside
            // other plots.
            string plotName;
            switch (plotType)
            {
                case MiniatureVisualizationType.Sparkline:
                    plotName = Texts.SparklinesDefaultTitle;
                    break;

                case MiniatureVisualizationType.CalculatedValue:
                    plotName = Texts.CalculatedValueDefaultTitle;
                    break;

                case MiniatureVisualizationType.Icon:
                    plotName = Texts.IconDefaultTitle;
                    break;

                case MiniatureVisualizationType.BulletGraph:
                    plotName = Texts.BulletGraphDefaultTitle;
                    break;

                // An unlisted miniature type likewise gets an empty string, so callers should
                // treat an empty title as having no default name.
                default:
                    plotName = string.Empty;
                    break;
            }

            return plotName;
        }

        #endregion
    }
}
