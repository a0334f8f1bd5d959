/*
 * Wraps a Treemap for the heuristics' adapter interface and exposes its color, size and hierarchy
 * axes through axis adapters.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class TreemapAdapter : TrellisVisualizationAdapter, ITreemapAdapter<Visualization>
    {
        private readonly Treemap visual;

        #region Constructors

        public TreemapAdapter(Treemap visual) : base(visual)
        {
            this.visual = visual;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Each axis property builds a new adapter around the treemap's current axis on every read.
        /// </summary>
        public IColorAxisAdapter ColorAxis
        {
            get { return new ColorAxisAdapter(this.visual.ColorAxis); }
        }

        public IAxisAdapter SizeAxis
        {
            get { return new AxisAdapter(this.visual.SizeAxis); }
        }

        public IAxisAdapter HierarchyAxis
        {
            get { return new AxisAdapter(this.visual.HierarchyAxis); }
        }
        #endregion

    }
}
