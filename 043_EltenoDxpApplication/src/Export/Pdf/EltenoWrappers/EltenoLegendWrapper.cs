using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wrapper class for <see cref="Legend" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoLegendWrapper : EltenoDocumentNodeWrapper, IEltenoLegend
    {
        /// <summary>
        ///     Gets or sets Legend object which will be used for Legend object.
        /// </summary>
        private readonly Legend legend;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoLegendWrapper" /> class.
        /// </summary>
        /// <param name="legend">Legend object.</param>
        public EltenoLegendWrapper(Legend legend)
            : base(legend)
        {
            // The legend is also passed to the base document-node wrapper, so node-level members
            // act on the same object.
            this.legend = legend;
        }

        /// <summary>
        ///     Gets width of the Legend.
        /// </summary>
        public int Width
        {
            get { return this.legend.Width; }
        }

        /// <summary>
        ///     Gets a value indicating whether is Legend visible.
        /// </summary>
        public bool Visible
        {
            get { return this.legend.Visible; }
        }

        /// <summary>
        ///     Renders Legend.
        /// </summary>
        /// <param name="graphics">Graphics which will be used for rendering.</param>
        /// <param name="bounds">Legend bounds.</param>
        public void Render(SfGraphics graphics, RectangleF bounds)
        {
            // RenderPurpose.Export is always passed, so the legend draws in its export form rather
            // than its on-screen form.
            this.legend.Render(graphics, bounds, RenderPurpose.Export);
        }
    }
}
