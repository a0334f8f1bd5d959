using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="VisualContent" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoVisualContentWrapper : EltenoDocumentNodeWrapper, IEltenoVisualContent
    {
        private readonly VisualContent visualContent;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoVisualContentWrapper" /> class.
        /// </summary>
        /// <param name="visualContent">Visual content to wrap.</param>
        public EltenoVisualContentWrapper(VisualContent visualContent)
            : base(visualContent)
        {
            this.visualContent = visualContent;
        }

        /// <inheritdoc />
        public IEltenoVisual Visual
        {
            // A new visual wrapper is created on every read.
            get { return new EltenoVisualWrapper(this.visualContent.Visual); }
        }
    }
}
