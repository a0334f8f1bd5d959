using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;

using Elteno.Dxp.Internal.Utilities;

using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// This class provides a method to draw a LineStyle.
	/// </summary>
	/// <since>4.1</since>
	internal sealed class LineStyleRenderer : IDisposable
	{
		#region FIELDS

		private SfPen pen;

		#endregion FIELDS

		/// <summary>
		/// Initializes a new instance of the <see cref="LineStyleRenderer"/> class.
		/// </summary>
		/// <since>4.1</since>
		public LineStyleRenderer(LineStyle lineStyle, float width)
		{
			// The pen is made black here; Render replaces its colour on each call.
			pen = CreatePen(ColorInfo.Black, width, lineStyle);
		}

		/// <summary>
		/// Renders a LineStyle
		/// </summary>
		/// <since> 4.1</since>
		/// <exception cref="ArgumentNullException">graphics or attributes is null.</exception>
		public void Render(SfGraphics graphics, DrawableItemAttributes attributes)
		{
			Robustness.ValidateArgumentNotNull("graphics", graphics);
			Robustness.ValidateArgumentNotNull("attributes", attributes);
			// A null pen means the renderer has been disposed; nothing is drawn in that case.
			if (pen == null)
			{
				return;
			}

			pen.Color = attributes.Color.ToColor();

			// White lines are drawn on a light grey band so they stay visible on a white
			// background.
			if (attributes.Color == ColorInfo.White)
			{
				using (SfBrush brush = new SfSolidBrush(GlobalColors.LightGray.ToColor()))
				{
					// For an even pen width the band grows one pixel upward. For example, width 2
					// gives a rectangle 2 above the line and 6 + 1 = 7 high.
					int offset = pen.Width % 2 == 0 ? 1 : 0;
					graphics.FillRectangle(brush,
						 attributes.Location.X - pen.Width,
						 attributes.Location.Y - pen.Width - offset,
						 attributes.Size.Width + 2 * pen.Width,
						 3 * pen.Width + offset);
				}
			}

			graphics.DrawLine(
				 pen,
				 attributes.Location,
				 PointF.Add(attributes.Location, attributes.Size));
		}

		/// <summary>
		/// Creates a SfPen object given the specified arguments.
		/// </summary>
		/// <since>4.1</since>
		public static SfPen CreatePen(ColorInfo color, float width, LineStyle lineStyle)
		{
			SfPen pen = new SfPen(color.ToColor(), width);
			switch (lineStyle)
			{
				case LineStyle.Single:
					pen.DashStyle = SfDashStyle.Solid;
					break;

				case LineStyle.Dot:
					pen.DashStyle = SfDashStyle.Dot;
					break;

				case LineStyle.Dash:
					pen.DashStyle = SfDashStyle.Dash;
					break;

				case LineStyle.Double:
					pen.DashStyle = SfDashStyle.Solid;
					// The compound array splits the pen into bands 0 to 1/3 and 2/3 to 1, leaving
					// a gap in the middle third; this is how the two parallel strokes are drawn.
					pen.CompoundArray = new float[] { 0, 1.0f / 3, 2.0f / 3, 1 };
					break;

				default:
					// New LineStyle values must be added here and in GetDefaultWidth, or both will
					// throw.
					throw new EnumNotImplementedException<LineStyle>(lineStyle);
			}
			return pen;
		}

		/// <summary>
		/// Returns default width for LineStyle
		/// </summary>
		/// <returns>width</returns>
		public static float GetDefaultWidth(LineStyle lineStyle)
		{
			float width = 2.0f;
			switch (lineStyle)
			{
				case LineStyle.Double:
					// Double is wider, so its three compound bands each stay at least one pixel
					// wide.
					width = 3.0f;
					return width;

				case LineStyle.Single:
				case LineStyle.Dot:
				case LineStyle.Dash:
					return width;

				default:
					throw new EnumNotImplementedException<LineStyle>(lineStyle);
			}
		}

		public void Dispose()
		{
			if (pen != null)
			{
				pen.Dispose();
			}
		}
	}
}
