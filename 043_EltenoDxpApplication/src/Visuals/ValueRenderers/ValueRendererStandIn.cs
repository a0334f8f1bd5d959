using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Serves as a stand-in for a <see cref="ValueRenderer"/> that is missing. This class provides the style default
    /// value renderer to be safe but may be changed to provide a default placeholder image in the future.
    /// </summary>
    [ExtensionStandIn]
    [DoNotUseOutsideAssembly]
    internal class ValueRendererStandIn : ValueRenderer
    {
        /// <inheritdoc/>
        protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult)
        {
            // Only a tooltip is set, so the cell shows a not-available message instead of content.
            renderingResult.SetTooltip(Resources.ValueRendererNotAvailable);
        }
    }
}
