using System;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	internal class PlotLayout
	{
		/// <summary>
		/// A negative value means there is no legend, so no legend or splitter space is reserved.
		/// </summary>
		private int legendWidth = -1;

		private LegendDock legendDock = LegendDock.Right;

		private Rectangle leftPanelBounds = Rectangle.Empty;
		private Rectangle rightPanelBounds = Rectangle.Empty;
		private Rectangle bottomPanelBounds = Rectangle.Empty;
		private Rectangle legendBounds = Rectangle.Empty;
		private Rectangle legendSplitterBounds = Rectangle.Empty;

		private int topPanelPreferredHeight = 0;
		private int bottomPanelPreferredHeight = 0;

		private int leftPanelPreferredWidth = 0;
		private int rightPanelPreferredWidth = 0;

		private const int plotMinSize = 40;
		private const int splitterWidth = 4;
		private const int minimumPlotCanvasSpan = 100;

		/// <summary>
		/// Gets or sets the preferred height of the top panel. The top panel's height may be smaller or
		/// larger, depending on the size of the entire plot layout.
		/// </summary>
		public int TopPanelPreferredHeight
		{
			get { return topPanelPreferredHeight; }
			set { topPanelPreferredHeight = value; }
		}

		/// <summary>
		/// Gets or sets the preferred height of the bottom panel. The bottom panel's height may be smaller or
		/// larger, depending on the size of the entire plot layout.
		/// </summary>
		public int BottomPanelPreferredHeight
		{
			get { return bottomPanelPreferredHeight; }
			set { bottomPanelPreferredHeight = value; }
		}

		/// <summary>
		/// Gets or sets the preferred width of the left panel. The left panel's width may be smaller or 
		/// larger, depending on the size of the entire plot layout.
		/// </summary>
		public int LeftPanelPreferredWidth
		{
			get { return leftPanelPreferredWidth; }
			set { leftPanelPreferredWidth = value; }
		}

		/// <summary>
		/// Gets or sets the preferred width of the right panel. The right panel's width may be smaller or 
		/// larger, depending on the size of the entire plot layout.
		/// </summary>
		public int RightPanelPreferredWidth
		{
			get { return rightPanelPreferredWidth; }
			set { rightPanelPreferredWidth = value; }
		}

		/// <summary>
		/// Gets or sets the width of the legend.
		/// </summary>
		public int LegendWidth
		{
			get { return legendWidth; }
			set { legendWidth = value; }
		}

		/// <summary>
		/// Gets or sets a legend dock value. 
		/// </summary>
		public LegendDock LegendDock
		{
			get { return legendDock; }
			set { legendDock = value; }
		}

		/// <summary>
		/// Gets the bounds of the legend in current layout.
		/// </summary>
		public Rectangle LegendBounds
		{
			get { return legendBounds; }
		}

		/// <summary>
		/// Performs the plot layout, with the given bounds, as defined by this plot layout.
		/// </summary>
		public void Layout(Rectangle bounds)
		{
			// Calculate the initial width of the legend (including a splitter)
			int legendWidth = this.legendWidth >= 0 ? this.legendWidth + PlotLayout.splitterWidth : 0;

			// Calculate the initial width for the main plot area. It receives room first.
			int horizontalPlot = Math.Min(PlotLayout.minimumPlotCanvasSpan, bounds.Width);

			int extraHorizontalSpace = bounds.Width - horizontalPlot;

			// Allocate the preferred horizontal space for the left panel.
			int horizontalLeft = 0;
			// A panel gets all of its preferred width or none of it; it is never shrunk. The
			// comparison is strict, so an exact fit also yields zero.
			if (extraHorizontalSpace > leftPanelPreferredWidth)
				horizontalLeft = leftPanelPreferredWidth;

			extraHorizontalSpace -= horizontalLeft;

			// Allocate the preferred horizontal space for the right panel.
			int horizontalRight = 0;
			if (extraHorizontalSpace > rightPanelPreferredWidth)
				horizontalRight = rightPanelPreferredWidth;

			extraHorizontalSpace -= horizontalRight;

			// Now give as much room to the legend as possible
			int horizontalLegend = Math.Min(extraHorizontalSpace, legendWidth);

			// Don't waste any space on to small splitters at the left, top, right
			if (horizontalLegend < PlotLayout.splitterWidth)
			{
				horizontalLegend = 0;
			}
			extraHorizontalSpace -= horizontalLegend;

			// Whatever space is left over goes to the plot, so plot, panels and legend add up to
			// the full bounds width.
			horizontalPlot += extraHorizontalSpace;



			// Repeat the same procedure as above, but for the vertical axis (top-bottom)

			// Calculate the initial height for the main plot area. It receives room first.
			int verticalPlot = Math.Min(PlotLayout.minimumPlotCanvasSpan, bounds.Height);

			int extraVerticalSpace = bounds.Height - verticalPlot;

			// Allocate the preferred vertical space for the top panel.
			int verticalTop = 0;
			if (extraVerticalSpace > topPanelPreferredHeight)
				verticalTop = topPanelPreferredHeight;

			extraVerticalSpace -= verticalTop;

			// Allocate the preferred vertical space for the bottom panel.
			int verticalBottom = 0;
			if (extraVerticalSpace > bottomPanelPreferredHeight)
				verticalBottom = bottomPanelPreferredHeight;

			extraVerticalSpace -= verticalBottom;

			// The vertical pass has no legend, and the top panel's bounds are never stored.
			verticalPlot += extraVerticalSpace;

            // With a left-docked legend the panels shift right by the allocated legend width, which
            // includes the splitter and is zero when there is no legend.
            int legendHorizontalAwareness = legendDock == LegendDock.Right ? 0 : horizontalLegend;
			leftPanelBounds = new Rectangle(bounds.Left + legendHorizontalAwareness, bounds.Top + verticalTop, horizontalLeft, bounds.Height - verticalTop - verticalBottom);
			rightPanelBounds = new Rectangle(leftPanelBounds.Right + horizontalPlot, bounds.Top + verticalTop, horizontalRight, bounds.Height - verticalTop - verticalBottom);
			bottomPanelBounds = new Rectangle(bounds.Left + legendHorizontalAwareness + horizontalLeft, bounds.Bottom - verticalBottom, bounds.Width - horizontalLeft - horizontalLegend, verticalBottom);

			// When there is no legend, the legend and splitter bounds keep their values from the
			// previous layout.
			if (this.legendWidth >= 0)
			{
				// Align splitter and legend differently depending on the legend dock value.
				if (this.LegendDock == LegendDock.Right)
				{
					legendSplitterBounds = new Rectangle(rightPanelBounds.Right, bounds.Top, PlotLayout.splitterWidth, bounds.Height);
				    legendBounds = new Rectangle(legendSplitterBounds.Right, bounds.Top, horizontalLegend - PlotLayout.splitterWidth, bounds.Height);
				}
				else
				{
					legendSplitterBounds = new Rectangle(leftPanelBounds.Left - PlotLayout.splitterWidth, bounds.Top, PlotLayout.splitterWidth, bounds.Height);
					legendBounds = new Rectangle(bounds.Left, bounds.Top, horizontalLegend - PlotLayout.splitterWidth, bounds.Height);
				}

				// Shrink the legend vertically by the splitter width.
				legendBounds.Inflate(0,-PlotLayout.splitterWidth);
			}
		}
	}
}
