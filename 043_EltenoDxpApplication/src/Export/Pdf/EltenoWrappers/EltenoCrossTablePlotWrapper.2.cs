using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for CrossTablePlot.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoCrossTablePlotWrapper : EltenoVisualizationWrapper, IEltenoCrossTablePlot
    {
        /// <summary>
        /// Gets or sets CrossTablePlot object which will be used for EltenoCrossTablePlotWrapper object.
        /// </summary>
        private CrossTablePlot crossTablePlot;

        /// <summary>
        /// Initializes a new instance of the <see cref="EltenoCrossTablePlotWrapper"/> class.
        /// </summary>
        /// <param name="crossTablePlot">CrossTablePlot that will be used for wrapper object.</param>
        public EltenoCrossTablePlotWrapper(CrossTablePlot crossTablePlot) : base(crossTablePlot)
        {
            this.crossTablePlot = crossTablePlot;
        }

        /// <inheritdoc/>
        public IEltenoTableLayout CreateLayout()
        {
            // Each call creates a new layout wrapper that owns the layout and disposes it when it
            // is disposed.
            return new EltenoTableLayoutWrapper(this.crossTablePlot.CreateLayout());
        }
    }
}
