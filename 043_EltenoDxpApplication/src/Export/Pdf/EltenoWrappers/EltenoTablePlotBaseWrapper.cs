using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="TablePlotBase" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoTablePlotBaseWrapper : EltenoVisualizationWrapper, IEltenoTablePlotBase
    {
        private readonly TablePlotBase tablePlotBase;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoTablePlotBaseWrapper" /> class.
        /// </summary>
        /// <param name="tablePlotBase">Table plot base to wrap.</param>
        public EltenoTablePlotBaseWrapper(TablePlotBase tablePlotBase)
            : base(tablePlotBase)
        {
            this.tablePlotBase = tablePlotBase;
        }

        /// <inheritdoc />
        public IEltenoTableLayout CreateLayout()
        {
            // Each call builds a new layout. The returned wrapper is IDisposable, so callers are
            // expected to dispose it.
            return new EltenoTableLayoutWrapper(this.tablePlotBase.CreateLayout());
        }
    }
}
