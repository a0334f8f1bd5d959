using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
    /// <summary>
    /// An inmplementation of the <see cref="VisualProperties{T}"/> class for map charts where no properties are applicable.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class EmptyProperties : VisualProperties<Visualization>
    {
        /// <summary>
        /// Used for map layers that have no editable properties, so no settings are added.
        /// </summary>
        public EmptyProperties(Visualization visualization) : base(visualization)
        {
        }

        protected override void CreateSettingsCore(JsonBundle bundle)
        {
        }
    }
}
