/*
 * Draws markers directly onto the Direct2D render target of a RendererDirect2D, one shape per
 * AddMarker call. OnAddMarker moves the point into the target's local coordinates and colors two
 * reused solid brushes, one for fill and one for outline; RenderShape then forces an odd size,
 * applies any rotation and draws square, circle, line or polygon geometry. The split body and
 * outline calls throw, so only AddMarker works here.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Internal;
using SharpDX;
using SharpDX.Direct2D1;
using System.Drawing;
using Elteno.Dxp.Framework.Styles;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Disposing done in the Dispose method.")]
	internal sealed class MarkerRendererDirect2D : MarkerRenderer
	{
		private readonly RendererDirect2D rendererDirect2D;

		/// <summary>
		/// Created once from the render target held at construction and recolored for every marker
		/// rather than recreated.
		/// </summary>
		private readonly SolidColorBrush fillBrush;
		private readonly SolidColorBrush brush;

		private const float DegToRadFactor = (float)(System.Math.PI / 180.0);

		internal MarkerRendererDirect2D(RenderContext ctx, RendererDirect2D rendererDirect2D, IList<Shape> shapes) : base(ctx, shapes)
		{
			this.rendererDirect2D = rendererDirect2D;
			fillBrush = new SolidColorBrush(this.rendererDirect2D.RenderTarget, Color4.White);
			brush = new SolidColorBrush(this.rendererDirect2D.RenderTarget, Color4.White);
		}

		protected override void OnAddMarker(Shape shape, float x, float y)
		{
			RenderTarget renderTarget = rendererDirect2D.RenderTarget;

			renderTarget.AntialiasMode = Context.DefaultAntiAlias ? AntialiasMode.PerPrimitive : AntialiasMode.Aliased;

			// Positions arrive offset by the renderer bounds; subtracting the origin makes them
			// target-relative, e.g. x = 120 with Bounds.Left = 100 draws at 20.
			x -= (float)rendererDirect2D.Bounds.Left;
			y -= (float)rendererDirect2D.Bounds.Top;

			if (shape.IsFilled)
			{
				// Filled shapes are outlined in OutlineColor if set, otherwise in the fill color
				// blended with black by 0.25, keeping the fill's alpha.
				ColorInfo outlineColor =
					shape.OutlineColor.HasValue ?
					shape.OutlineColor.Value :
					ColorInfo.InterpolateColorOnlyAndTakeAlphaFromFirstColor(shape.Color, ColorInfo.Black, 0.25);
				brush.Color = RendererDirect2D.Color4FromArgb(outlineColor);
				fillBrush.Color = RendererDirect2D.Color4FromArgb(shape.Color);
			}
			else
			{
				brush.Color = RendererDirect2D.Color4FromArgb(shape.Color);
				// Unfilled shapes are outlined in their own color with a fully transparent fill,
				// which the square branch skips and which also switches squares to anti-aliased
				// drawing.
				fillBrush.Color = new Color4(0, 0, 0, 0);
			}

			RenderShape(renderTarget, shape, x, y);
		}

		private void RenderShape(RenderTarget renderTarget, Shape shape, float x, float y)
		{
			// force odd square shapes to keep it consistent with D3D.
			int size = ((int)shape.Size.Width - 1) / 2 * 2 + 1;
			// Truncates the width and rounds down to an odd pixel count: width 6 gives (5/2)*2+1 =
			// 5, width 7 stays 7, widths below 2 give 1; the height is ignored.
			SizeF forcedSize = new SizeF(size, size);

			// Enable smoothing.
			renderTarget.AntialiasMode = AntialiasMode.PerPrimitive;
			Matrix3x2 origTransform = renderTarget.Transform;

			// Handle rotation.
			bool shouldRotate = shape.RotationAngleInDegrees != 0.0f;

			if (shouldRotate)
			{
				// Matrices apply left to right: rotate about the origin, move to the marker point
				// plus half a pixel, then the existing transform; x and y are zeroed so the
				// geometry is built around the origin.
				renderTarget.Transform = Matrix3x2.Rotation(shape.RotationAngleInDegrees * DegToRadFactor) *
					Matrix3x2.Translation(x + 0.5f, y + 0.5f) *
					origTransform;
				x = 0.0f;
				y = 0.0f;
			}

			// Handle shape.
			SquareShape squareShape = shape as SquareShape;
			CircleShape circleShape = shape as CircleShape;
			LineShape lineShape = shape as LineShape;
			PolygonShape polygonShape = shape as PolygonShape;

			if (squareShape != null)
			{
				System.Drawing.RectangleF rect = shape.GetBounds(x, y, forcedSize);
				// The fill is inset one pixel at the top-left and shrunk by one so it lies inside
				// the stroke; the stroke rectangle is shifted half a pixel so its one-pixel line
				// covers whole pixels.
				SharpDX.RectangleF fillRect = new SharpDX.RectangleF(rect.X + 1, rect.Y + 1, rect.Width - 1, rect.Height - 1);
				SharpDX.RectangleF drawRect = new SharpDX.RectangleF(rect.X + 0.5f, rect.Y + 0.5f, rect.Width, rect.Height);

				// Use anti-aliasing when the rectangle is rotated or the fill color is not fully opaque
				renderTarget.AntialiasMode = shouldRotate || fillBrush.Color.A < 1 ? AntialiasMode.PerPrimitive : AntialiasMode.Aliased;

				if (shape.IsFilled && !FloatingPoint.AlmostEqual(fillBrush.Color.A, 0))
				{
					renderTarget.FillRectangle(fillRect, fillBrush);
				}

				renderTarget.DrawRectangle(drawRect, brush);
			}
			else if (circleShape != null)
			{
				System.Drawing.RectangleF rect = shape.GetBounds(x, y, forcedSize);
				// The fill radius is half a pixel smaller than the outline radius, so the fill
				// stays inside the stroke.
				Ellipse ellipse = new Ellipse(new Vector2(x + 0.5f, y + 0.5f), rect.Width / 2.0f - 0.5f, rect.Height / 2.0f - 0.5f);
				Ellipse drawellipse = new Ellipse(new Vector2(x + 0.5f, y + 0.5f), rect.Width / 2.0f, rect.Height / 2.0f);

				if (shape.IsFilled)
				{
					renderTarget.FillEllipse(ellipse, fillBrush);
				}

				renderTarget.DrawEllipse(drawellipse, brush);
			}
			else if (lineShape != null)
			{
				PointF[][] lines = lineShape.GetLines(x + 0.5f, y + 0.5f, forcedSize);

				for (int i = 0; i < lines.Length; ++i)
				{
					renderTarget.DrawLine(new Vector2(lines[i][0].X, lines[i][0].Y),
						new Vector2(lines[i][1].X, lines[i][1].Y),
						brush);
				}
			}
			else if (polygonShape != null)
			{
				// GetPoints must return at least one point, because vertices[0] opens each figure.
				SharpDX.Mathematics.Interop.RawVector2[] vertices = polygonShape.GetPoints(x + 0.5f, y + 0.5f, forcedSize)
					.Select(p => new SharpDX.Mathematics.Interop.RawVector2(p.X, p.Y))
					.ToArray();

				if (shape.IsFilled)
				{
					using (PathGeometry geometry = new PathGeometry(rendererDirect2D.Direct2DFactory))
					{
						using (GeometrySink sink = geometry.Open())
						{

							sink.SetFillMode(FillMode.Winding);
							sink.BeginFigure(vertices[0], FigureBegin.Filled);
							sink.AddLines(vertices);
							sink.EndFigure(FigureEnd.Closed);
							sink.Close();
						}

						renderTarget.FillGeometry(geometry, fillBrush);
					}
				}

				using (PathGeometry geometry = new PathGeometry(rendererDirect2D.Direct2DFactory))
				{
					using (GeometrySink sink = geometry.Open())
					{

						sink.SetFillMode(FillMode.Winding);
						sink.BeginFigure(vertices[0], FigureBegin.Hollow);
						sink.AddLines(vertices);
						sink.EndFigure(FigureEnd.Closed);
						sink.Close();
					}

					renderTarget.DrawGeometry(geometry, brush);
				}
			}

			// Restore the original transform if necessary
			if (shouldRotate)
			{
				// The render target outlives this call, so later markers would otherwise inherit
				// the rotation.
				renderTarget.Transform = origTransform;
			}
		}

		protected override void OnAddMarkerBody(Shape shape, float x, float y)
		{
			throw new System.NotImplementedException("OnAddMarkerBody only used in the GDI+ renderer code.");
		}

		protected override void OnAddMarkerOutline(Shape shape, float x, float y)
		{
			throw new System.NotImplementedException("OnAddMarkerOutline only used in the GDI+ renderer code.");
		}

		/// <summary>
		/// Frees only the two brushes made in the constructor; the RendererDirect2D stays with its
		/// owner.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.fillBrush.Dispose();
			this.brush.Dispose();
			base.Dispose(disposing);
		}
	}
}
