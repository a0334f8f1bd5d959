using System.Drawing.Drawing2D;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A GraphicsState object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SystemDrawingGraphicsState : IGraphicsStateImpl, IImplOwner<GraphicsState>
    {
        /// <summary>
        /// This is only a saved-state token for the matching restore call, so it exposes no
        /// operations and needs no disposal.
        /// </summary>
        private readonly GraphicsState impl;

        internal SystemDrawingGraphicsState(GraphicsState impl)
        {
            this.impl = impl;
        }

        GraphicsState IImplOwner<GraphicsState>.Impl => this.impl;
    }
}
