/*
 * Backend clip region that Intersect narrows and MakeEmpty clears; IsVisible tests points, and
 * bounds and emptiness are measured against an SfGraphics.
 */
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IRegionImpl
	{
		void Dispose();
		RectangleF GetBounds(SfGraphics impl);
		bool IsEmpty(SfGraphics impl);
		bool IsVisible(PointF point);
		void Intersect(RectangleF rect);
		void Intersect(SfRegion regionImpl);
		void MakeEmpty();
	}
}
