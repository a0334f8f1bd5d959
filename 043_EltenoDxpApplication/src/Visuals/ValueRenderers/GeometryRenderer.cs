/*
 * Draws a well-known-binary geometry held in a BLOB as a thumbnail bitmap. The geometry's bounding
 * box is fitted into the slot while keeping its aspect ratio. A MapLayout then maps world
 * coordinates into the slot with a two-pixel margin, and the shape is drawn with the colors and
 * border width from GeometryRendererSettings.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	[DoNotUseOutsideAssembly]
	internal class GeometryRenderer : ValueRenderer
	{
		protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult)
		{
			if (!args.DataValue.HasValidValue)
			{
				return;
			}

			var blob = args.DataValue.ValidValue as BinaryLargeObject;
			if (blob == null)
			{
				return;
			}

			var settings = (GeometryRendererSettings)rendererSettings;

			var eltenoGeometry = WKBGeometry.CreateSlow(blob);
			SfBitmap bitmap;

			// A geometry that cannot be parsed, or whose bounding area is NaN, still yields a
			// blank bitmap at the slot size as the result.
			if (eltenoGeometry == null || double.IsNaN(eltenoGeometry.BoundingBox.Area))
			{
				bitmap = new SfBitmap(args.Width, args.Height);
			}
			else
			{
				var bounds = eltenoGeometry.BoundingBox;
				// A point or an axis-aligned line has zero width on one axis, which would make the
				// ratio below zero or infinite; it is widened to a 2 by 2 box around its midpoint.
				if (bounds.X.Width == 0.0 || bounds.Y.Width == 0.0)
				{
					bounds = new BoundingBox(bounds.X.Midpoint - 1, bounds.Y.Midpoint - 1, bounds.X.Midpoint + 1, bounds.Y.Midpoint + 1);
				}

				var width = args.Width;
				var height = args.Height;
				var boundsRatio = bounds.X.Width / bounds.Y.Width;
				var slotRatio = width / (double)height;

				// Example: a 100 by 50 slot (ratio 2) and 10 by 20 bounds (ratio 0.5) give a scale
				// of 50 / 20 = 2.5, so width becomes 25 and height stays 50.
				if (boundsRatio < slotRatio)
				{
					var scale = height / bounds.Y.Width;
					width = (int)(bounds.X.Width * scale);
				}
				else if (boundsRatio > slotRatio)
				{
					var scale = width / (float)bounds.X.Width;
					height = (int)(bounds.Y.Width * scale);
				}

				// The minimum of 7 keeps the layout size, which leaves 2 pixels on each side, at 3
				// pixels or more.
				width = Math.Max(7, width);
				height = Math.Max(7, height);
				var layout = new MapLayout(bounds, new Size(width - 4, height - 4));

				var outputWidth = Math.Max(1, Convert.ToInt32(width * args.PixelRatio));
				var outputHeight = Math.Max(1, Convert.ToInt32(height * args.PixelRatio));

				bitmap = new SfBitmap(outputWidth, outputHeight);

				using (var graphics = SfGraphics.FromImage(bitmap))
				{
					graphics.SmoothingMode = SfSmoothingMode.AntiAlias;
					var matrix = new Matrix2D();
					matrix.Scale(args.PixelRatio, args.PixelRatio);
					matrix.Translate(layout.XTranslate + 2.0, layout.YTranslate + 2.0);
					// The negated y scale turns world y around, so larger world y values land
					// higher in the image.
					matrix.Scale(layout.Scale, -layout.Scale);
					matrix.Translate(layout.XWorldTranslate, layout.YWorldTranslate);

					var renderableGeometry = RenderableGeometryFactory.Create(eltenoGeometry, matrix);
					using (var borderPen = new SfPen(System.Drawing.Color.Black))
					using (var fillBrush = new SfSolidBrush(System.Drawing.Color.Black))
					{
						var borderColor = settings.BorderColor;

						// Polylines and point sets ignore the configured border color and use mid
						// gray, and point sets get a border of at least 1 pixel.
						if (renderableGeometry is RenderablePolyLineGeometry || renderableGeometry is RenderableMultiPointGeometry)
						{
							borderColor = System.Drawing.Color.FromArgb(127, 127, 127);
						}
						var borderWidth = settings.BorderWidth;
						if (renderableGeometry is RenderableMultiPointGeometry)
						{
							borderWidth = Math.Max(borderWidth, 1);
						}
						renderableGeometry.Render(graphics, borderPen, fillBrush, borderColor, borderWidth, settings.ShapeColor);
					}
				}
			}
			RenderManager.RenderDebugGrid(bitmap, Color.BlueViolet);
			renderingResult.SetImageInternal(bitmap);
		}
	}
}
