/*
 * Turns text labels placed in a 3D scene into camera-facing textured quads. Each Label3D is first
 * fitted and positioned by AdjustLabel, which measures and trims its text, shifts its screen
 * anchor, unprojects that anchor to a 3D location and records its depth along the camera
 * direction. RenderLabels then sorts the labels by that depth and builds a billboard quad for each
 * non-empty label. It draws the text, with an optional rounded box, into a transparent bitmap of
 * the measured size and passes the quad corners and bitmap to a LabelRenderer3D. AdjustLabel has
 * to run before RenderLabels, because Size and Location are only set there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Drawing;
using System.Linq;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	[DoNotUseOutsideAssembly]
	internal class BillboardLabels
	{
	    private List<Label3D> labels;

		public BillboardLabels()
		{
			labels = new List<Label3D>();
		}

		public void AddLabel(Label3D label3D)
		{
			labels.Add(label3D);
		}

        public void RenderLabels(LabelRenderer3D labelRenderer, RectangleF viewportBounds, Matrix3D transform)
        {
            // Sort uses Label3D.CompareTo, which orders by descending RelDistance, so the farthest
            // labels are handed to the renderer first and the nearest last.
            labels.Sort();
            // The inverse is computed once here and shared by every CreateBillboard call in the
            // loop.
            Matrix3D inverseTransform = new Matrix3D(transform);
            inverseTransform.Invert();
            foreach (Label3D label3D in labels.Where(l => !string.IsNullOrEmpty(l.Label)))
			{
                Billboard labelRect =
                    Billboard.CreateBillboard(label3D.Location, label3D.Size, viewportBounds, ref transform, ref inverseTransform);
                // The bitmap size truncates Size to whole pixels, which AdjustLabel has already
                // rounded up. The bitmap, graphics and brush are disposed when this block ends,
                // right after the renderer's AddLabel returns.
                using (var bitmap = new SfBitmap((int) label3D.Size.Width, (int) label3D.Size.Height, SfPixelFormat.Format32bppArgb))
				using (var g = SfGraphics.FromImage(bitmap))
				using (var brush = new SfSolidBrush(label3D.TextColor.ToColor()))
				{
					// A fully transparent fill, so only the text and the optional box show on the
					// quad.
					g.Clear(Color.FromArgb(0, 255, 255, 255));
					g.TextRenderingHint = label3D.TextRenderingHint;

					if (label3D.Style == LabelStyle3D.RoundRect)
					{
						DrawRoundRectBackground(
							g, new RectangleF(0, 0, label3D.Size.Width, label3D.Size.Height));
					}

					g.DrawString(
						label3D.Label,
						label3D.Font,
						brush,
						new PointF(0, 0));

                    labelRenderer.AddLabel(labelRect.TopLeft, labelRect.TopRight, labelRect.BottomLeft, labelRect.BottomRight, bitmap);
                }
            }
        }

		private static void DrawRoundRectBackground(SfGraphics g, RectangleF rect)
		{
			// The caller's compositing and smoothing modes are restored at the end, so the
			// DrawString that follows runs with the settings it had before.
			SfCompositingMode oldCompositingMode = g.CompositingMode;
			SfSmoothingMode oldSmoothingMode = g.SmoothingMode;

			// SourceOver blends the box over the transparent clear colour, and anti-aliasing
			// smooths the curved corners.
			g.CompositingMode = SfCompositingMode.SourceOver;
			g.SmoothingMode = SfSmoothingMode.AntiAlias;

			Color bgColor = Color.White;
			Color borderColor = Color.FromArgb(0x66, 0x66, 0x66);

			using (SfGraphicsPath path = CreateRoundRectangle(rect, 2))
			using (SfBrush bg = new SfSolidBrush(bgColor))
			using (SfPen pen = new SfPen(borderColor))
			{
				g.FillPath(bg, path);
				g.DrawPath(pen, path);
			}

			g.CompositingMode = oldCompositingMode;
			g.SmoothingMode = oldSmoothingMode;
		}

		private static SfGraphicsPath CreateRoundRectangle(
			RectangleF rect,
			float cornerRadius)
		{
			// Shrinking by one pixel keeps the right and bottom edges of the one-pixel border
			// inside the bitmap.
			rect.Width -= 1;
			rect.Height -= 1;

			// The arc diameter is clamped to the shorter side so the arcs fit: radius 2 on a 60x3
			// label gives a 59x2 rect and a diameter of min(2, 4) = 2.
			float diameter = Math.Min(
				Math.Min(rect.Width, rect.Height),
				(cornerRadius * 2));

			SfGraphicsPath roundRect = new SfGraphicsPath();
			// Arcs run clockwise from the top-left corner, and CloseFigure joins the last arc back
			// to the first.
			roundRect.AddArc(rect.Left, rect.Top, diameter, diameter, 180, 90);
			roundRect.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
			roundRect.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
			roundRect.AddArc(rect.Left, rect.Bottom - 0.01f, 0.01f, 0.01f, 90, 90);
			roundRect.CloseFigure();

			return roundRect;
		}

		/// <summary>
		/// Holds one label's text, font, colour and style, plus the size, 3D location and camera
		/// depth that AdjustLabel computes. IComparable lets the list be sorted by that depth.
		/// </summary>
		internal class Label3D : IComparable
		{
			private const int maxLabelChars = 100;
			private const int maxLabelPixels = 1024;

	        public Label3D(string label, SfFont font, ColorInfo textColor, LabelStyle3D style)
			{
				// Text longer than 100 characters keeps its first 98 characters and gets an
				// ellipsis appended.
				if (label.Length > maxLabelChars)
				{
					this.label = label.Substring(0, maxLabelChars - 2) + "...";
				}
				else
				{
					this.label = label;
				}

				this.font = font;
				this.location = Point3D.Origin;
				this.relDistance = 0f;
				this.textColor = textColor;
				this.style = style;
			}

			public string Label
			{
				get { return label; }
			}

			public SfFont Font
			{
				get { return font; }
			}

            public Point3D Location
            {
                get { return location; }
            }

			public SizeF Size
			{
				get { return size; }
			}

			public float RelDistance
			{
				get { return relDistance; }
			}

			public ColorInfo TextColor
			{
				get { return textColor; }
			}

			public LabelStyle3D Style
			{
				get { return style; }
			}

			public SfTextRenderingHint TextRenderingHint
			{
				get { return textRenderingHint; }
			}

			/// <summary>
			/// Measures the text on a small scratch bitmap and trims it until it is at most 1024
			/// pixels wide. It moves the device anchor by the label's size when negX or negY is
			/// set, then unprojects the anchor through deviceMapper, whose PointIn2DPlane must
			/// already be set.
			/// </summary>
			public void AdjustLabel(Camera camera, DeviceMapper3D deviceMapper, Point3D labelDevicePoint, bool negX, bool negY)
			{
				using (var labelBitmap = new SfBitmap(10, 10, SfPixelFormat.Format32bppArgb))
				using (SfGraphics g = SfGraphics.FromImage(labelBitmap))
				{
					textRenderingHint = SfTextRenderingHint.ClearTypeGridFit;
					g.TextRenderingHint = textRenderingHint;

					string label = this.label;
					SizeF sizeF = g.MeasureString(label, font);
					// Adding one and truncating rounds up to a whole pixel: 57.3 becomes 58.
					sizeF.Width = (int) (sizeF.Width + 1);
					sizeF.Height = (int) (sizeF.Height + 1);
					// Text wider than the limit is first cut in proportion. A 2048-pixel label of
					// 80 characters gives a ratio of 0.5, keeps 40 - 2 = 38 characters, appends
					// the ellipsis and is measured again.
					float ratioMaxWidth = maxLabelPixels/sizeF.Width;
					if (ratioMaxWidth < 1)
					{
						int tooLong = (int) (ratioMaxWidth*label.Length);
						label = label.Substring(0, tooLong - 2) + "...";
						sizeF = g.MeasureString(label, font);
						sizeF.Width = (int) (sizeF.Width + 1);
						sizeF.Height = (int) (sizeF.Height + 1);

						// Each pass drops four characters and re-adds a three-character ellipsis,
						// a net loss of one character. It stops when the width fits or only four
						// characters remain.
						while (sizeF.Width > maxLabelPixels && label.Length > 4)
						{
							label = label.Substring(0, label.Length - (3 + 1)) + "...";
							sizeF = g.MeasureString(label, font);
							sizeF.Width = (int)(sizeF.Width + 1);
							sizeF.Height = (int)(sizeF.Height + 1);
						}
					}
					this.label = label;
					this.size = sizeF;		
                    // Shifting left or up by the label size makes the anchor the label's right or
                    // bottom edge instead of its left or top edge.
                    if (negX)
                    {
                        labelDevicePoint.X -= size.Width;
                    }
                    if (negY)
                    {
                        labelDevicePoint.Y -= size.Height;
                    }
				}

				location = deviceMapper.Unproject(new PointF(labelDevicePoint.X, labelDevicePoint.Y));

				// RelDistance is the dot product of the camera direction with the camera-to-label
				// vector; a larger value means farther ahead of the camera.
				var posToLabel = location - camera.Position.AsPoint3D();
				relDistance = camera.Direction.AsVector3D().Dot(posToLabel);
			}

			/// <summary>
			/// Compares the other label's RelDistance to this one's, which reverses the usual order
			/// so larger distances sort first. Objects that are not a Label3D compare as equal.
			/// </summary>
			public int CompareTo(Object obj)
			{
				Label3D label = obj as Label3D;
				if (label != null)
					return label.RelDistance.CompareTo(relDistance);

				return 0;
			}

			private string label;
			private readonly SfFont font;
			private Point3D location;
			private SizeF size;
			private float relDistance;
			private readonly ColorInfo textColor;
			private readonly LabelStyle3D style;
			private SfTextRenderingHint textRenderingHint;
		}
	}
}
