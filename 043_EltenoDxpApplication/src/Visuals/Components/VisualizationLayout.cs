/*
 * Splits a rectangle into a description strip, top and bottom panels, a horizontal legend, left
 * and right panels, a side legend and the central canvas. Widths and heights are handed out
 * greedily in a fixed order after first reserving up to 100 pixels for the canvas in each
 * direction, and whatever is left goes to the canvas. The rectangles are then placed according to
 * where each legend docks. The side legend and description keep empty bounds when they are not
 * shown.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	using System.Drawing;

	internal sealed class VisualizationLayout
	{
		private Rectangle bottomPanelBounds = Rectangle.Empty;
		private Rectangle canvasBounds = Rectangle.Empty;
		private Rectangle descriptionBounds = Rectangle.Empty;
		private Rectangle leftPanelBounds = Rectangle.Empty;
		private Rectangle legendBounds = Rectangle.Empty;
		private Rectangle rightPanelBounds = Rectangle.Empty;
		private Rectangle topPanelBounds = Rectangle.Empty;
		private Rectangle horizontalLegendBounds = Rectangle.Empty;

		private VisualizationLayout()
		{
		}

		public Rectangle BottomPanelBounds
		{
			get { return this.bottomPanelBounds; }
		}

		public Rectangle CanvasBounds
		{
			get { return this.canvasBounds; }
		}

		public Rectangle DescriptionBounds
		{
			get { return this.descriptionBounds; }
		}

		public Rectangle LeftPanelBounds
		{
			get { return this.leftPanelBounds; }
		}

		public Rectangle LegendBounds
		{
			get { return this.legendBounds; }
		}

		public Rectangle HorizontalLegendBounds
		{
			get { return this.horizontalLegendBounds; }
		}

		public Rectangle RightPanelBounds
		{
			get { return this.rightPanelBounds; }
		}

		public Rectangle TopPanelBounds
		{
			get { return this.topPanelBounds; }
		}

		public static VisualizationLayout Create(
			Rectangle bounds,
			int topPanelPreferredHeight,
			int bottomPanelPreferredHeight,
			int leftPanelPreferredWidth,
			int rightPanelPreferredWidth,
			int descriptionPreferredHeight,
			bool legendVisible,
			int legendPreferredWidth,
			LegendDock legendDock,
			int horizontalLegendPreferredHeight,
			HorizontalLegendDock horizontalLegendDock)
		{
			var layout = new VisualizationLayout();

			const int MinimumCanvasSpan = 100;

			// ** Place the panels along the width axis for the tightest fit. **
			int canvasWidth = System.Math.Min(MinimumCanvasSpan, bounds.Width);
			// The canvas first reserves up to 100 pixels, or the whole width if the bounds are
			// narrower. For example, width 500 leaves 400; left 80 leaves 320, right 60 leaves
			// 260, legend 150 leaves 110, so the canvas gets 210.
			int remainingWidthToSpread = bounds.Width - canvasWidth;
			int[] widths = new int[4];
			// Side panels are all or nothing: a panel gets its preferred width only when that is
			// strictly less than the space left, else 0. The legend instead may be cut down to
			// whatever remains.
			widths[0] =
				remainingWidthToSpread > leftPanelPreferredWidth
					? leftPanelPreferredWidth
					: 0;
			remainingWidthToSpread -= widths[0];
			widths[1] =
				remainingWidthToSpread > rightPanelPreferredWidth
					? rightPanelPreferredWidth
					: 0;
			remainingWidthToSpread -= widths[1];
			widths[3] = System.Math.Min(remainingWidthToSpread, legendPreferredWidth);
			remainingWidthToSpread -= widths[3];
			canvasWidth += remainingWidthToSpread;

			// ** Place the panels along the height axis for the tightest fit. **
			int canvasHeight = System.Math.Min(MinimumCanvasSpan, bounds.Height);
			// Heights follow the same all-or-nothing rule, in the order top panel, horizontal
			// legend, bottom panel, before the description takes its share.
			int remainingHeightToSpread = bounds.Height - canvasHeight;
			int[] heights = new int[3];
			heights[0] =
				remainingHeightToSpread > topPanelPreferredHeight
					? topPanelPreferredHeight
					: 0;
			remainingHeightToSpread -= heights[0];
			heights[1] =
				remainingHeightToSpread > horizontalLegendPreferredHeight
					? horizontalLegendPreferredHeight
					: 0;
			remainingHeightToSpread -= heights[1];
			heights[2] =
				remainingHeightToSpread > bottomPanelPreferredHeight
					? bottomPanelPreferredHeight
					: 0;
			remainingHeightToSpread -= heights[2];

			int leftDescriptionHeight = 0;
			// The description may be squeezed to the height left after the panels, so the canvas
			// keeps its minimum span.
			if (descriptionPreferredHeight > 0)
			{
				leftDescriptionHeight = System.Math.Min(descriptionPreferredHeight, remainingHeightToSpread);
				remainingHeightToSpread -= leftDescriptionHeight;
				layout.descriptionBounds = new Rectangle(bounds.Left, bounds.Top, bounds.Width, leftDescriptionHeight);
			}

			// Any height left over goes to the canvas. For example, height 400 reserves 100 and
			// leaves 300; top 40, horizontal legend 30 and bottom 40 leave 190; description 50
			// leaves 140, so the canvas gets 240.
			canvasHeight += remainingHeightToSpread;

			// dy shifts every panel right by the legend width when the legend docks on the left,
			// and is 0 when it docks on the right.
			int dy = legendDock == LegendDock.Left ? widths[3] : 0;
			// With the horizontal legend on top, the order from the top is description, horizontal
			// legend, top panel; otherwise the horizontal legend sits at the very bottom, below
			// the bottom panel.
			if (horizontalLegendDock == HorizontalLegendDock.Top)
			{
				layout.horizontalLegendBounds = new Rectangle(
					   bounds.Left + dy,
					   bounds.Top + leftDescriptionHeight,
					   bounds.Width - widths[3],
					   heights[1]);
				layout.topPanelBounds = new Rectangle(
						bounds.Left + dy + widths[0],
						bounds.Top + leftDescriptionHeight + heights[1],
						bounds.Width - widths[0] - widths[3] - widths[1],
						heights[0]);
				layout.bottomPanelBounds = new Rectangle(
						bounds.Left + dy + widths[0],
						bounds.Bottom - heights[2],
						bounds.Width - widths[0] - widths[3] - widths[1],
						heights[2]);
				layout.rightPanelBounds = new Rectangle(
						bounds.Right + dy - widths[1] - widths[3],
						bounds.Top + heights[0] + leftDescriptionHeight + heights[1],
						widths[1],
						bounds.Height - heights[0] - heights[2] - leftDescriptionHeight - heights[1]);
				layout.leftPanelBounds = new Rectangle(
						bounds.Left + dy,
						bounds.Top + heights[0] + leftDescriptionHeight + heights[1],
						widths[0],
						bounds.Height - heights[0] - heights[2] - leftDescriptionHeight - heights[1]);
			}
			else
			{
				layout.topPanelBounds = new Rectangle(
						bounds.Left + dy + widths[0],
						bounds.Top + leftDescriptionHeight,
						bounds.Width - widths[0] - widths[3],
						heights[0]);
				layout.bottomPanelBounds = new Rectangle(
						bounds.Left + dy + widths[0],
						bounds.Bottom - heights[2] - heights[1],
						bounds.Width - widths[0] - widths[3] - widths[1],
						heights[2]);
				layout.horizontalLegendBounds = new Rectangle(
					   bounds.Left + dy,
					   bounds.Bottom - heights[1],
					   bounds.Width - widths[3],
					   heights[1]);
				layout.rightPanelBounds = new Rectangle(
						bounds.Right + dy - widths[1] - widths[3],
						bounds.Top + heights[0] + leftDescriptionHeight,
						widths[1],
						bounds.Height - heights[0] - heights[2] - leftDescriptionHeight - heights[1]);
				layout.leftPanelBounds = new Rectangle(
						bounds.Left + dy,
						bounds.Top + heights[0] + leftDescriptionHeight,
						widths[0],
						bounds.Height - heights[0] - heights[2] - leftDescriptionHeight - heights[1]);
			}

			// The canvas starts where the left panel and the top panel end, so it follows the
			// chosen docking without further checks.
			layout.canvasBounds = new Rectangle(
				layout.LeftPanelBounds.Right,
				layout.TopPanelBounds.Bottom,
				canvasWidth,
				canvasHeight);

			if (legendVisible)
			{
				// A right-docked legend starts past the canvas and right panel, while a
				// left-docked one starts at the left edge of the bounds; either way it spans the
				// full height below the description.
				int x = legendDock == LegendDock.Right ? layout.CanvasBounds.Right + widths[1] : bounds.Left;
				layout.legendBounds = new Rectangle(
					x,
					bounds.Top + leftDescriptionHeight,
					widths[3],
					bounds.Height - leftDescriptionHeight);
			}

			return layout;
		}
	}
}
