/*
 * Exposes a ScatterPlot through IScatterPlotAdapter so recommendation code can fill its axes
 * through the adapter interface. Each axis getter builds a new adapter around the plot's current
 * axis on every call, so the adapters keep no state of their own and changes made through them act
 * on the plot directly. Marker class and default reference lines are forwarded in the same way.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ScatterPlotAdapter : TrellisVisualizationAdapter, IScatterPlotAdapter<Visualization>
    {
        private readonly ScatterPlot visual;

        public ScatterPlotAdapter(ScatterPlot visual)
            : base(visual)
        {
            this.visual = visual;
        }

        public IScaleAxisAdapter XAxis
        {
            get { return new ScaleAxisAdapter(visual.XAxis); }
        }

        public IScaleAxisAdapter YAxis
        {
            get { return new ScaleAxisAdapter(visual.YAxis); }
        }

        public IColorAxisAdapter ColorAxis
        {
            get { return new ColorAxisAdapter(visual.ColorAxis); }
        }

        public IAxisAdapter SizeAxis
        {
            get { return new AxisAdapter(visual.SizeAxis); }
        }

        public IAxisAdapter ShapeAxis
        {
            get { return new AxisAdapter(visual.ShapeAxis); }
        }

        public IAxisAdapter MarkerByAxis
        {
            get { return new AxisAdapter(visual.MarkerByAxis); }
        }

        public MarkerClass MarkerClass
        {
            get { return visual.MarkerClass; }
            set { visual.MarkerClass = value; }
        }

        public void AddDefaultReferenceLines()
        {
            visual.AddDefaultReferenceLines();
        }
    }
}
