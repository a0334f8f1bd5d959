/*
 * Draws a scale bar in the lower-left corner of the graphics clip bounds: a horizontal center line
 * with the miles scale below it and the kilometer scale above it. Each scale has an end tick and a
 * glowing text label. Render first checks that the whole box fits inside the clip bounds, and then
 * DrawBox draws the parts. Every coordinate is measured from ClipBounds.Left and ClipBounds.Bottom
 * using the margin constants and boxHeight.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// Renders a scale bar.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ScaleRenderer
	{
		private const float MarginLeftBox = 15f;
		private const float MarginBottomBox = 15f;
		private const float MarginTextLines = 4f;
		private const float LineWidth = 1f;

		/// <summary>
		/// Height of the two-row box, fixed at construction from the font size.
		/// </summary>
		private readonly float boxHeight;
		private readonly RenderContext context;
		private readonly ColorInfo color = ColorInfo.Black;
		private readonly ColorInfo glowColor = ColorInfo.White;

		internal ScaleRenderer(RenderContext context)
		{
			this.context = context;

			// Two text rows plus a margin around each: a 10-point font gives 10*2 + 2*4 = 28.
			this.boxHeight = context.Font.SizeInPoints * 2 + 2 * MarginTextLines;
		}

		internal void Render(MapScale mapScale)
		{
			if (this.RenderingFitsWithinClipBounds(mapScale))
			{
				this.DrawBox(mapScale);
			}
		}

		private bool RenderingFitsWithinClipBounds(MapScale mapScale)
		{
			// The height must exceed the bottom margin plus the box, and the width must exceed the
			// left margin plus the longer scale. For example, with a 28-high box, a clip height of
			// 43 fails (43 is not greater than 15 + 28) and nothing is drawn.
			if (this.context.Graphics.ClipBounds.Height > MarginBottomBox + this.boxHeight 
				&& this.context.Graphics.ClipBounds.Width > MarginLeftBox + Math.Max(mapScale.KilometerWidth, mapScale.MilesWidth))
			{
				return true;
			}

			return false;
		}

		private void DrawBox(MapScale mapScale)
		{
			this.DrawMilesLine(mapScale.MilesWidth);
			this.DrawMilesLabel(mapScale.MilesText, mapScale.MilesWidth);

			this.DrawKmLine(mapScale.KilometerWidth);
			this.DrawKmLabel(mapScale.KilometerText, mapScale.KilometerWidth);

			// The center line spans the longer of the two scales, so it reaches both end ticks.
			this.DrawCenterLine(Math.Max(mapScale.MilesWidth, mapScale.KilometerWidth));
			this.DrawLeftLine();
		}

		private void DrawMilesLabel(string text, float width)
		{
			float x = MarginLeftBox + 5f + this.context.Graphics.ClipBounds.Left;
			// The miles label starts just below the center line (half the line width plus the text
			// margin), matching the miles tick that runs downward.
			float y = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight / 2f + LineWidth / 2f
					+ MarginTextLines;
			DrawLabelWithGlow(text, width, x, y);
		}

		private void DrawKmLabel(string text, float width)
		{
			float x = MarginLeftBox + 5f + this.context.Graphics.ClipBounds.Left;
			// The kilometer label is lifted above the center line by one font height plus margins,
			// matching the kilometer tick that runs upward from the top of the box.
			float y = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight / 2f - LineWidth / 2f
					 - MarginTextLines - this.context.Font.SizeInPoints - 3;
			DrawLabelWithGlow(text, width, x, y);
		}

		private void DrawLabelWithGlow(string text, float width, float x, float y)
		{
			// Position and size are rounded to whole pixels for the Rectangle, and each label gets
			// half the box height.
			this.context.DrawStringWithSimpleGlow(this.color, this.glowColor, text, new Rectangle(Convert.ToInt32(x), Convert.ToInt32(y), Convert.ToInt32(width), Convert.ToInt32(boxHeight / 2f)));
		}

		private void DrawKmLine(float xOffset)
		{
			float x0 = MarginLeftBox + xOffset + this.context.Graphics.ClipBounds.Left;
			float y0 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight;
			float x1 = MarginLeftBox + xOffset + this.context.Graphics.ClipBounds.Left;
			float y1 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight / 2f + 2f;
			this.DrawLine(x0, y0, x1, y1);
		}

		private void DrawMilesLine(float xOffset)
		{
			float x0 = MarginLeftBox + xOffset + this.context.Graphics.ClipBounds.Left;
			float y0 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight / 2f + 2f;
			float x1 = MarginLeftBox + xOffset + this.context.Graphics.ClipBounds.Left;
			float y1 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox + MarginTextLines;
			this.DrawLine(x0, y0, x1, y1);
		}

		private void DrawCenterLine(float length)
		{
			float x0 = MarginLeftBox + this.context.Graphics.ClipBounds.Left;
			float y0 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight / 2f + 2f;
			float x1 = MarginLeftBox + length + this.context.Graphics.ClipBounds.Left;
			float y1 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight / 2f + 2f;
			this.DrawLine(x0, y0, x1, y1);
		}

		private void DrawLeftLine()
		{
			float y0 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox - boxHeight;
			float y1 = this.context.Graphics.ClipBounds.Bottom - MarginBottomBox + MarginTextLines;
			float x = MarginLeftBox + this.context.Graphics.ClipBounds.Left;
			this.DrawLine(x, y0, x, y1);
		}

		private void DrawLine(float x0, float y0, float x1, float y1)
		{
			// A new pen is created for each line and disposed right after the draw.
			using (var blackPen = new SfPen(color.ToColor()))
			{
				blackPen.Width = LineWidth;
				this.context.Graphics.DrawLine(blackPen, x0, y0, x1, y1);
			}
		}
	}
}
