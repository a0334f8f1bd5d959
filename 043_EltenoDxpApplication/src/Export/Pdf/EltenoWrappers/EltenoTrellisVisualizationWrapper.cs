/*
 * Adapts a trellis visualization for export. The Trellis property returns a new wrapper on each
 * read, which gives the page count. DrawVisualization draws one trellis page into a given
 * rectangle. Drawing is always requested with the export render purpose.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="TrellisVisualization" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoTrellisVisualizationWrapper : EltenoVisualizationWrapper, IEltenoTrellisVisualization
    {
        private readonly TrellisVisualization trellisVisualization;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoTrellisVisualizationWrapper" /> class.
        /// </summary>
        /// <param name="trellisVisualization">Trellis visualization to wrap.</param>
        public EltenoTrellisVisualizationWrapper(TrellisVisualization trellisVisualization)
            : base(trellisVisualization)
        {
            this.trellisVisualization = trellisVisualization;
        }

        /// <inheritdoc />
        public IEltenoTrellis Trellis
        {
            // A new EltenoTrellisWrapper is returned on each read, so re-read it to get the
            // current PageCount.
            get { return new EltenoTrellisWrapper(this.trellisVisualization.Trellis); }
        }

        /// <inheritdoc />
        public void DrawVisualization(SfGraphics graphics, RectangleF rect, int pageIndex)
        {
            // The pageIndex argument picks which trellis page is drawn, so callers take the number
            // of pages from Trellis.PageCount.
            this.trellisVisualization.DrawVisualization(
                graphics,
                rect,
                pageIndex,
                RenderPurpose.Export);
        }
    }
}
