using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="Trellis" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoTrellisWrapper : EltenoDocumentNodeWrapper, IEltenoTrellis
    {
        private readonly Trellis trellis;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoTrellisWrapper" /> class.
        /// </summary>
        /// <param name="trellis">Trellis to wrap.</param>
        public EltenoTrellisWrapper(Trellis trellis)
            : base(trellis)
        {
            this.trellis = trellis;
        }

        /// <inheritdoc />
        public int PageCount
        {
            // Export code can loop DrawVisualization over this count to emit one page per trellis
            // page.
            get { return this.trellis.PageCount; }
        }
    }
}
