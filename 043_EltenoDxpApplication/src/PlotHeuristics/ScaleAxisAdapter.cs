/*
 * Wraps a ScaleAxis for the plot heuristics: the two individual-scaling properties read from and
 * write straight to the wrapped axis, and the remaining axis behaviour comes from AxisAdapter.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ScaleAxisAdapter : AxisAdapter, IScaleAxisAdapter
    {
        private readonly ScaleAxis scaleAxis;

        public ScaleAxisAdapter(ScaleAxis scaleAxis)
            : base(scaleAxis)
        {
            this.scaleAxis = scaleAxis;
        }

        public bool IndividualScaling
        {
            get { return scaleAxis.IndividualScaling; }
            set { scaleAxis.IndividualScaling = value; }
        }

        public IndividualScalingMode IndividualScalingMode
        {
            get { return scaleAxis.IndividualScalingMode; }
            set { scaleAxis.IndividualScalingMode = value; }
        }
    }
}
