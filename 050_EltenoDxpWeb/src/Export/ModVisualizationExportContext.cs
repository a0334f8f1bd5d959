/*
 * Export context for mod visualizations. It takes the axis selector visibility straight from the
 * model rather than computing it here.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal sealed class ModVisualizationExportContext : VisualizationExportContext<ModVisualization>
    {
        public ModVisualizationExportContext(ModVisualization visualization)
            : base(visualization)
        {
        }

        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // Whatever the model reports, including any null, is passed through unchanged.
                return this.Model.GetAxisSelectorsVisible();
            }
        }
    }
}
