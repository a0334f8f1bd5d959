/*
 * Wraps and owns a GDI+ Region and forwards operations to it.
 */
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A Region object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingRegion : IRegionImpl, IImplOwner<Region>
    {
        /// <summary>
        /// Stored as given, with no copy. Intersect and MakeEmpty change this object in place.
        /// </summary>
        private readonly Region impl;

        /// <summary>
        /// The wrapper takes ownership of the region, and Dispose releases it.
        /// </summary>
        public SystemDrawingRegion(Region region)
        {
            this.impl = region;
        }

        /// <inheritdoc />
        Region IImplOwner<Region>.Impl => this.impl;

        /// <inheritdoc />
        public void Dispose()
        {
            this.impl.Dispose();
        }

        /// <inheritdoc />
        public RectangleF GetBounds(SfGraphics g)
        {
            // GDI+ needs a Graphics here because the bounds depend on that surface's transform.
            return this.impl.GetBounds(g.CastToSystemDrawing());
        }

        /// <inheritdoc />
        public void Intersect(RectangleF rect)
        {
            // Shrinks the region to its overlap with the rectangle. If they do not overlap, the
            // region becomes empty.
            this.impl.Intersect(rect);
        }

        /// <inheritdoc />
        public void Intersect(SfRegion regionImpl)
        {
            this.impl.Intersect(regionImpl.CastToSystemDrawing());
        }

        /// <inheritdoc />
        public void MakeEmpty()
        {
            this.impl.MakeEmpty();
        }

        /// <inheritdoc />
        public bool IsEmpty(SfGraphics g)
        {
            // Like GetBounds, emptiness is evaluated in the coordinate space of the given
            // Graphics.
            return this.impl.IsEmpty(g.CastToSystemDrawing());
        }

        /// <inheritdoc />
        public bool IsVisible(PointF point)
        {
            // Tests the point in the region's own coordinates, with no Graphics transform applied.
            return this.impl.IsVisible(point);
        }
    }
}
