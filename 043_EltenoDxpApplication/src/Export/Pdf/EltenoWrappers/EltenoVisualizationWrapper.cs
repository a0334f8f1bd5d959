using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="Visualization" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoVisualizationWrapper : EltenoVisualContentWrapper, IEltenoVisualization
    {
        /// <summary>
        ///     The wrapped visualization.
        /// </summary>
        private readonly Visualization visualization;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoVisualizationWrapper" /> class.
        /// </summary>
        /// <param name="visualization">Visualization to wrap.</param>
        public EltenoVisualizationWrapper(Visualization visualization)
            : base(visualization)
        {
            this.visualization = visualization;
        }

        /// <inheritdoc />
        public IEltenoLegend Legend
        {
            get { return new EltenoLegendWrapper(this.visualization.Legend); }
        }

        /// <inheritdoc />
        public string Description
        {
            get { return this.visualization.Description; }
        }

        /// <inheritdoc />
        public string DataTableName
        {
            get
            {
                // A visualization without a data table reference gives an empty name, never null.
                if (this.visualization.Data.DataTableReference != null)
                {
                    return this.visualization.Data.DataTableReference.Name;
                }

                return string.Empty;
            }
        }

        /// <inheritdoc />
        public bool SupportsTransparency
        {
            get
            {
                return this.visualization.SupportsTransparency;
            }
        }

        /// <inheritdoc />
        public bool HasTransparency()
        {
            // First check the main visualization's transparency; if > 0 we can stop immediately
            if (visualization.Transparency > 0)
            {
                // A nonzero top-level transparency is enough, so the layers are not inspected.
                return true;
            }

            // If the main visualization has 0 transparency and it is a layered visualization, check
            // the layers' transparencies
            ILayeredVisualization layeredVis = visualization as ILayeredVisualization;
            if (layeredVis != null)
            {
                // For a layered visualization, any single layer with a nonzero transparency
                // counts.
                return layeredVis.GetVisualizations().Any(layerVisualization => layerVisualization.Transparency > 0);
            }

            // If the main visualization has 0 transparency and it is not a layered visualization,
            // it can't have non-zero transparency
            return false;
        }

        /// <inheritdoc />
        public void ResetTransparency()
        {
            // Both the main and the layer transparencies are cleared, so that HasTransparency
            // returns false afterwards.
            visualization.Transparency = 0;
            ILayeredVisualization layeredVis = visualization as ILayeredVisualization;
            if (layeredVis != null)
            {
                var visualizations = layeredVis.GetVisualizations();
                foreach (var layerVisualization in visualizations)
                {
                    layerVisualization.Transparency = 0;
                }
            }
        }
    }
}
