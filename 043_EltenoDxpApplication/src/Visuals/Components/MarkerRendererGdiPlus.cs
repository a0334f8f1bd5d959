/*
 * Draws markers into an SfGraphics supplied by the caller, handing one reused pen and one reused
 * brush to the shared static RenderShape. A full marker sets both colors; the body call passes no
 * pen and the outline call passes no brush, so body and outline can be drawn at separate places.
 * The graphics object is only borrowed and is never disposed here.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
		Justification = "Should not be disposed: Graphics is owned by external code.")]
	internal sealed class MarkerRendererGdiPlus : MarkerRenderer
	{
		SfGraphics graphics;

		/// <summary>
		/// The initial black is replaced on every call before either object is used.
		/// </summary>
		SfPen cachedPen;
		SfSolidBrush cachedBrush;


		internal MarkerRendererGdiPlus(RenderContext ctx, SfGraphics graphics, int markerCount, IList<Shape> shapes, RangeF sizeRange)
			: base(ctx, shapes)
		{
			this.graphics = graphics;

			this.cachedBrush = new SfSolidBrush(System.Drawing.Color.Black);
			this.cachedPen = new SfPen(System.Drawing.Color.Black);
		}


		protected override void OnAddMarker(Shape shape, float x, float y)
		{
			if (shape.IsFilled)
			{
				InitOutlinePen(shape);
				this.cachedBrush.Color = shape.Color.ToColor();
			}
			else
			{
				this.cachedPen.Color = shape.Color.ToColor();
				// Unfilled shapes are outlined in their own color and given a transparent fill.
				this.cachedBrush.Color = System.Drawing.Color.Transparent;
			}

			RenderShape(this.graphics, shape, x, y, this.cachedPen, this.cachedBrush);
		}


		protected override void OnAddMarkerBody(Shape shape, float x, float y)
		{
			if (shape.IsFilled)
			{
				this.cachedBrush.Color = shape.Color.ToColor();
			}
			else
			{
				this.cachedBrush.Color = System.Drawing.Color.Transparent;
			}

			RenderShape(this.graphics, shape, x, y, null, this.cachedBrush);
		}


		protected override void OnAddMarkerOutline(Shape shape, float x, float y)
		{
			if (shape.IsFilled)
			{
				InitOutlinePen(shape);
			}
			else
			{
				this.cachedPen.Color = shape.Color.ToColor();
			}

			RenderShape(this.graphics, shape, x, y, this.cachedPen, null);
		}


		protected override void Dispose(bool disposing)
		{
			try
			{
				if (this.cachedBrush != null)
				{
					this.cachedBrush.Dispose();
					this.cachedBrush = null;
				}

				if (this.cachedPen != null)
				{
					this.cachedPen.Dispose();
					this.cachedPen = null;
				}

				this.graphics = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Outline for filled shapes: OutlineColor if set, otherwise the fill color blended with
		/// black by 0.25 with the fill's alpha kept.
		/// </summary>
		private void InitOutlinePen(Shape shape)
		{
			ColorInfo outlineColor =
						shape.OutlineColor.HasValue ?
						shape.OutlineColor.Value :
						ColorInfo.InterpolateColorOnlyAndTakeAlphaFromFirstColor(shape.Color, ColorInfo.Black, 0.25);
			this.cachedPen.Color = outlineColor.ToColor();

		}
	}
}
