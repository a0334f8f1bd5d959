using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Represents the context for exporting a treemap visualization.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TreemapExportContext : TrellisVisualizationExportContext<Treemap>
    {
        /// <summary>
        /// Creates a new instance of <see cref="TreemapExportContext"/> based on the specified treemap.
        /// </summary>
        /// <param name="visualization">treemap</param>
        public TreemapExportContext(Treemap visualization) : base(visualization) { }

        /// <inheritdoc/>
        protected override AxisSelectorsVisible? ShowAxisSelectors => null;
    }
}
