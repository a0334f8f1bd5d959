using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Simple renderer not rendering anything; used to compute the number of points before having the graphics context.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MarkerRendererNull : MarkerRenderer
	{
		int count;

		/// <summary>
		/// markerCount and sizeRange are not used.
		/// </summary>
		internal MarkerRendererNull(RenderContext ctx, int markerCount, IList<Shape> shapes, RangeF sizeRange)
			: base(ctx, shapes)
		{
		}


		public int Count
		{
			get { return this.count; }
		}


		protected override void OnAddMarker(Shape shape, float x, float y)
		{
			// Each call counts as one, including body-only and outline-only calls, so drawing a
			// body and an outline separately counts as two.
			++this.count;
		}


		protected override void OnAddMarkerBody(Shape shape, float x, float y)
		{
			++this.count;
		}


		protected override void OnAddMarkerOutline(Shape shape, float x, float y)
		{
			++this.count;
		}


		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
