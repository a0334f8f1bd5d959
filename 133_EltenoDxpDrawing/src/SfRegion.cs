/*
 * Holds a backend region and passes every clip, intersect and hit-test call straight to it. Each
 * public constructor gets that region from GraphicsFactory.Current at the moment of the call.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// An area of the backend active when it was made, used for clipping and hit tests.
	/// </summary>
	/// <seealso href="http://msdn.microsoft.com/en-us/library/system.drawing.region.aspx">System.Drawing.Region</seealso>
	internal sealed class SfRegion : IImplOwner<IRegionImpl>, IDisposable
	{
		private readonly IRegionImpl impl;

		public SfRegion(Rectangle rectangle) : this(GraphicsFactory.Current.CreateRegion(rectangle))
		{
		}

		public SfRegion(RectangleF rectangle) : this(GraphicsFactory.Current.CreateRegion(rectangle))
		{
		}

		public SfRegion(SfGraphicsPath path) : this(GraphicsFactory.Current.CreateRegion(path))
		{
		}

		[DoNotUseOutsideAssembly]
		internal SfRegion(IRegionImpl impl)
		{
			this.impl = impl;
		}

		/// <summary>
		/// Implemented explicitly, so the backend object is reached only through an IImplOwner
		/// reference and not from an ordinary SfRegion.
		/// </summary>
		IRegionImpl IImplOwner<IRegionImpl>.Impl => impl;

		/// <summary>
		/// Disposing forwards to the backend object, which the wrapper always owns, whichever
		/// constructor made it.
		/// </summary>
		public void Dispose() => impl.Dispose();

		public RectangleF GetBounds(SfGraphics graphics) => impl.GetBounds(graphics);

		public void Intersect(RectangleF rect) => impl.Intersect(rect);

		/// <summary>
		/// The wrapper itself goes to the backend, which has to read the other region's own backend
		/// object.
		/// </summary>
		public void Intersect(SfRegion region) => impl.Intersect(region);

		public bool IsEmpty(SfGraphics graphics) => impl.IsEmpty(graphics);

		public bool IsVisible(PointF point) => impl.IsVisible(point);

		public void MakeEmpty() => impl.MakeEmpty();
	}
}
