using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	[DoNotUseOutsideAssembly]
	internal class SquarifiedTreemapLayoutAlgorithm : ITreemapLayoutAlgorithm
	{
		private IList<double> sizes;
		private IList<RectangleF> rectangles;
		private IList<int> order;

		/// <summary>
		/// Lays out count items starting at offset in sizeOrder, one strip per pass, until none are
		/// left. Sizes are indexed through sizeOrder and the results go into rectangles at the same
		/// real index; total is assumed to be the sum of those sizes.
		/// </summary>
		public void Layout(RectangleF bounds, IList<double> sizes, IList<RectangleF> rectangles, IList<int> sizeOrder, int offset, int count, int level, double total)
		{
			this.sizes = sizes;
			this.rectangles = rectangles;
			order = sizeOrder;

			int offset2 = offset;
			int count2 = count;
			double total2 = total;
			// Each call carves one strip off bounds and advances offset, count and total, so the
			// loop body is empty.
			while (Layout(ref bounds, ref offset2, ref count2, ref total2))
			{
			}
		}

		/// <summary>
		/// Places one strip along the shorter side and returns true while items remain. For
		/// example, bounds 200x100 with total 100 and a strip sum of 40 gives a column 80 wide,
		/// leaving 120x100 with total 60.
		/// </summary>
		internal bool Layout(ref RectangleF bounds, ref int offset, ref int count, ref double total)
		{
			double itemSum = 0;
			int itemsToLayout;

			if (offset + count > sizes.Count)
			{
				throw new ArgumentOutOfRangeException("offset", "Range is outside bounds of nodes.");
			}

			itemsToLayout = count;
			if (itemsToLayout == 0)
			{
				return false;
			}
			// Zero or negative area: every remaining item gets an empty rectangle, so the caller
			// sees no stale bounds.
			if (bounds.Width <= 0 || bounds.Height <= 0)
			{
				LayoutDegenerateBounds(bounds, offset, itemsToLayout, itemSum);
				return false;
			}
			// A lone item takes the whole remaining area, which also avoids rounding drift from
			// the strip arithmetic.
			if (itemsToLayout == 1)
			{
				int realIndex = order[offset];
				rectangles[realIndex] = bounds;
				return false;
			}

			if (bounds.Width > bounds.Height) // Current available area is wider than it is tall.
			{
				// Normalizes the strip length to the shorter side so the aspect test can work in
				// size units rather than pixels.
				double squaredWidth = bounds.Width / bounds.Height;
				double squaredSum = total / squaredWidth;
				itemsToLayout = CalculateOptimalNumberOfRectangles(offset, count, squaredSum, out itemSum);
				count -= itemsToLayout;

				// The strip width is proportional to the strip's share of the remaining total.
				var width = (float)(bounds.Width * itemSum / total);
				var layoutRectangle = new RectangleF(bounds.X, bounds.Y, width, bounds.Height);
				LayoutColumn(layoutRectangle, offset, itemsToLayout, itemSum);
				bounds.Width -= width;
				bounds.X += width;
			}
			else // Current available area is taller than it is wide.
			{
				double squaredHeight = bounds.Height / bounds.Width;
				double squaredSum = total / squaredHeight;
				itemsToLayout = CalculateOptimalNumberOfRectangles(offset, count, squaredSum, out itemSum);
				count -= itemsToLayout;

				var height = (float)(bounds.Height * itemSum / total);
				var layoutRectangle = new RectangleF(bounds.X, bounds.Top, bounds.Width, height);
				LayoutRow(layoutRectangle, offset, itemsToLayout, itemSum);
				bounds.Height -= height;
				bounds.Y += height;
			}

			offset += itemsToLayout;
			total -= itemSum;
			return count > 0;
		}

		/// <summary>
		/// Positions a row of rectangles from the left edge of the bounds.
		/// </summary>
		/// <param name="bounds">The bounds of the row.</param>
		/// <param name="offset">The start offset, i.e. where the items are in the size array.</param>
		/// <param name="numberOfItems">The number of items in the row.</param>
		/// <param name="itemSum">The sum of the size values for the rectangle.</param>
		private void LayoutRow(RectangleF bounds, int offset, int numberOfItems, double itemSum)
		{
			var startX = bounds.Left;
			for (int i = offset; i < offset + numberOfItems; i++)
			{
				int realIndex = order[i];
				var width = (float)(bounds.Width * sizes[realIndex] / itemSum);
				var itemBounds = new RectangleF(startX, bounds.Top, width, bounds.Height);
				rectangles[realIndex] = itemBounds;

				startX += width;
			}
		}

		/// <summary>
		/// Positions a column of rectangles from the top edge of the bounds.
		/// </summary>
		/// <param name="bounds">The bounds of the column.</param>
		/// <param name="offset">The start offset, i.e. where the items are in the size array.</param>
		/// <param name="numberOfItems">The number of items in the column.</param>
		/// <param name="itemSum">The sum of the rectangle values for the column.</param>
		private void LayoutColumn(RectangleF bounds, int offset, int numberOfItems, double itemSum)
		{
			var startY = bounds.Top;
			for (int i = offset; i < offset + numberOfItems; i++)
			{
				int realIndex = order[i];
				var height = (float)(bounds.Height * sizes[realIndex] / itemSum);
				var itemBounds = new RectangleF(bounds.X, startY, bounds.Width, height);
				rectangles[realIndex] = itemBounds;

				startY += height;
			}
		}

		/// <summary>
		/// Uses the far corner so that negative widths or heights still give a point inside the
		/// original extent.
		/// </summary>
		private void LayoutDegenerateBounds(RectangleF bounds, int offset, int numberOfItems, double itemSum)
		{
			var x = Math.Max(bounds.Right, bounds.Left);
			var y = Math.Max(bounds.Top, bounds.Bottom);
			var itemBounds = new RectangleF(x, y, 0, 0);

			for (int i = offset; i < offset + numberOfItems; i++)
			{
				int realIndex = order[i];
				rectangles[realIndex] = itemBounds;
			}
		}

		/// <summary>
		/// Given a sequence of items (with location specified in the size list), decide how many items should be part of the next carved rectangle.
		/// </summary>
		/// <param name="offset">The start offset, i.e. where the items are in the size array.</param>
		/// <param name="count">The number of items.</param>
		/// <param name="squaredWidth">The squared width of the rectangle.</param>
		/// <param name="itemsSum">Output sum of items per rectangle.</param>
		/// <returns>The optimal number of items.</returns>
		private int CalculateOptimalNumberOfRectangles(int offset, int count, double squaredWidth, out double itemsSum)
		{
			var squaredSum = 0.0;
			var minValue = 0.0;
			var maxValue = 0.0;
			var highestAspectRatio = -1.0;
			itemsSum = 0.0;

			for (int i = offset; i < offset + count; i++)
			{
				int realIndex = order[i];

				if (i == offset)
				{
					minValue = sizes[realIndex];
					maxValue = minValue;
					squaredSum = minValue;
					itemsSum = squaredSum;
					highestAspectRatio = HighestAspectRatio(squaredWidth, squaredSum * squaredSum, minValue, maxValue);
				}
				else
				{
					double value = sizes[realIndex];
					if (value < minValue)
					{
						minValue = value;
					}
					if (value > maxValue)
					{
						maxValue = value;
					}
					squaredSum += value;

					var tempHighestAspectRatio = HighestAspectRatio(squaredWidth, squaredSum * squaredSum, minValue, maxValue);

					// On a tie the new item is rejected too, so equal ratios end the strip.
					if (tempHighestAspectRatio >= highestAspectRatio)
					{
						return i - offset;
					}
					highestAspectRatio = tempHighestAspectRatio;
					itemsSum = squaredSum;
				}
			}

			return count;
		}

		/// <summary>
		/// Calculates the highest aspect ratio of a rectangle given the length of its sides and the smallest and largest value of its items.
		/// </summary>
		/// <param name="squaredWidth">The squared width of the large side of the rectangle.</param>
		/// <param name="squaredSum">The squared sum of the items in the rectangle.</param>
		/// <param name="minValue">The value of the smallest item in the rectangle.</param>
		/// <param name="maxValue">The value of the largest item in the rectangle.</param>
		private static double HighestAspectRatio(double squaredWidth, double squaredSum, double minValue, double maxValue)
		{
			// This is the worst ratio of the largest and the smallest item in a strip of the given
			// length. With w²=4, s²=16, max=3 and min=1, it gives max(0.75, 4) = 4.
			return Math.Max(squaredWidth * maxValue / squaredSum, squaredSum / (squaredWidth * minValue));
		}
	}
}
