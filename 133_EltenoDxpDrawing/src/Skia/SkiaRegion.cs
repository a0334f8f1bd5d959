using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// A region held as a Skia path in the coordinates it was made in; intersections replace the
	/// path with the overlap of both areas.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaRegion : IRegionImpl, IImplOwner<SKPath>
	{
		private SKPath path;

		public SkiaRegion(SKRectI rectangle)
		{
			path = new SKPath();
			path.AddRect(rectangle);
		}

		public SkiaRegion(SKPath path)
		{
			this.path = path;
		}

		SKPath IImplOwner<SKPath>.Impl => path;

		public void Dispose()
		{
			path.Dispose();
		}

		public RectangleF GetBounds(SfGraphics impl)
		{
			return path.Bounds.ToSf();
		}

		public bool IsEmpty(SfGraphics impl)
		{
			return path.IsEmpty || path.Bounds.IsEmpty;
		}

		public bool IsVisible(PointF point)
		{
			return path.Contains(point.X, point.Y);
		}

		public void Intersect(RectangleF rect)
		{
			using var other = new SKPath();
			other.AddRect(rect.ToSkia());
			Intersect(other);
		}

		public void Intersect(SfRegion regionImpl)
		{
			Intersect(regionImpl.CastToSkia());
		}

		public void MakeEmpty()
		{
			path.Reset();
		}

		private void Intersect(SKPath other)
		{
			var result = path.Op(other, SKPathOp.Intersect) ?? new SKPath();
			path.Dispose();
			path = result;
		}
	}
}
