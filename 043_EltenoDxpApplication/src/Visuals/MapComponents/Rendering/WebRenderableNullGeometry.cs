/*
 * Stands in for a record without a shape: it has an empty bounding box, never intersects or
 * contains anything, draws nothing through the inherited no-op Render, and reports zero size of
 * its own to the cache.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	[DoNotUseOutsideAssembly]
	internal sealed class WebRenderableNullGeometry : WebRenderableGeometry
	{
		internal WebRenderableNullGeometry() : base(new RectangleF())
		{ }

		internal override FeatureType FeatureType
		{
			get { return FeatureType.Null; }
		}

		internal override bool Intersects(IList<PointD> polygon)
		{
			return false;
		}

		internal override bool Contains(PointD point)
		{
			return false;
		}

		protected override int ByteSizeCore
		{
			// Zero here still leaves the pointer that WebRenderableGeometry adds in ByteSize.
			get { return 0; }
		}

		protected override int SizeWithChildrenCore
		{
			get { return 0; }
		}
	}
}
