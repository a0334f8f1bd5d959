using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Provides the arguments needed for paint operations.
    /// </summary>
    [ApiVersion("2.0")]
    [System.Obsolete("This API will not work on Linux.")]
    public sealed class RenderArgs
    {
        readonly Graphics graphics;
        readonly Rectangle bounds;
        readonly RenderHint renderHint;

        /// <summary>
        /// Gets the graphics object used to paint into.
        /// </summary>
        [System.Obsolete("This API will not work on Linux.")]
        public Graphics Graphics
        {
            [ApiVersion("2.0")]
            get { return graphics; }
        }

        /// <summary>
        /// This internal graphics object is kept alongside the public Graphics. The public one is
        /// obsolete.
        /// </summary>
        internal Drawing.SfGraphics InternalGraphics { get; }

        /// <summary>
        /// Gets the bounds of the control.
        /// </summary>
        public Rectangle Bounds
        {
            [ApiVersion("2.0")]
            get { return bounds; }
        }

        /// <summary>
        /// Gets a <see cref="RenderHint"/> indicating under what circumstances this paint method is being invoked.
        /// </summary>
        public RenderHint RenderHint
        {
            [ApiVersion("2.0")]
            get { return renderHint; }
        }

        /// <summary>
        /// Bounds and hint are stored as given, with no validation. A null graphics is not
        /// rejected.
        /// </summary>
        internal RenderArgs(Drawing.SfGraphics internalGraphics, Graphics graphics, Rectangle bounds, RenderHint renderHint)
        {
            InternalGraphics = internalGraphics;
            this.graphics = graphics;
            this.bounds = bounds;
            this.renderHint = renderHint;
        }
    }
}
