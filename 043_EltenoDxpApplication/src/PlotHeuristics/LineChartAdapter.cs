/*
 * Wraps a line chart for the recommendation code: X and color axes as plain axis adapters, the Y
 * axis as a scale axis adapter, each a new wrapper per read, with default reference lines
 * forwarded to the chart.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class LineChartAdapter : TrellisVisualizationAdapter, ILineChartAdapter<Visualization>
    {
        private readonly LineChart visual;
        public LineChartAdapter(LineChart visual) : base(visual)
        {
            this.visual = visual;
        }

        public IAxisAdapter XAxis
        {
            get { return new AxisAdapter(visual.XAxis); }
        }

        public IScaleAxisAdapter YAxis
        {
            get { return new ScaleAxisAdapter(visual.YAxis); }
        }

        public IAxisAdapter ColorAxis
        {
            get { return new AxisAdapter(visual.ColorAxis); }
        }

        public void AddDefaultReferenceLines()
        {
            visual.AddDefaultReferenceLines();
        }
    }
}
