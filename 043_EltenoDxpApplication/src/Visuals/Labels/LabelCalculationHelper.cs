using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// Pure geometry in panel pixel coordinates where Y grows downward, so Top is the smaller Y and
	/// Bottom the larger.
	/// </summary>
	static class LabelCalculationHelper
	{
		/// <summary>
		/// Finds the center point of the given rectangle.
		/// </summary>
		static public PointF CenterOfRectangle(RectangleF rectangle)
		{
			return new PointF((rectangle.Left + rectangle.Right) / 2f, (rectangle.Top + rectangle.Bottom) / 2f);
		}

		/// <summary>
		/// Given circle center and radius, finds the point (x, y) on the circle border which lies on the line
		/// starting from center point to the input point in parameter.
		/// </summary>
		static public PointF PointOnCircleBorder(PointF circleCenter, float radius, PointF point)
		{
			// Both coordinates of the returned point are on the far side of the radius from the
			// center, towards the given point.
			float deltaX = point.X - circleCenter.X;
			float deltaY = point.Y - circleCenter.Y;
			float distance = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
			// A point on or inside the circle gives PointF.Empty, which is also a valid location
			// at the origin; callers cannot tell it apart from a real border point there.
			if (distance > radius)
			{
				// Example: center (0,0), radius 5, point (6,8): distance 10, scale 0.5, result
				// (3,4).
				float scale = radius / distance;
				float innerX = deltaX * scale;
				float innerY = deltaY * scale;

				float x = circleCenter.X + innerX;
				float y = circleCenter.Y + innerY;

				return new PointF(x, y);
			}
			else
			{
				return PointF.Empty;
			}
		}

		/// <summary>
		/// Find the point on the given rectangle where a line from
		/// the center of the rectangle to the given point penetrates 
		/// the rectangle border.
		/// </summary>
		static public PointF PointOnRectangleBorder(RectangleF rectangle, PointF point)
		{
			// RectangleF.Contains counts Left and Top as inside but Right and Bottom as outside,
			// so a point on the right or bottom edge goes on to the intersection search.
			if (rectangle.Contains(point))
			{
				return PointF.Empty;
			}
			else
			{
				PointF center = CenterOfRectangle(rectangle);
				// The delta points from the outside point towards the center, so a positive deltaX
				// means the point lies left of the rectangle and the left side is hit first.
				float deltaX = center.X - point.X;
				float deltaY = center.Y - point.Y;

				// check left limit
				if (deltaX > 0)
				{
					// Example: rectangle (0,0,10,10), point (-10,5): center (5,5), deltaX 15,
					// deltaY 0, y = 5 + 10/15*0 = 5, result (0,5).
					float y = (float)(point.Y + (rectangle.Left - point.X) / deltaX * deltaY);
					if (rectangle.Top <= y && y <= rectangle.Bottom)
					{
						return new PointF(rectangle.Left, y);
					}
				}
				// check right limit
				if (deltaX < 0)
				{
					float y = (float)(point.Y + (rectangle.Right - point.X) / deltaX * deltaY);
					if (rectangle.Top <= y && y <= rectangle.Bottom)
					{
						return new PointF(rectangle.Right, y);
					}
				}
				// check upper limit
				if (deltaY > 0)
				{
					float x = (float)(point.X + (rectangle.Top - point.Y) / deltaY * deltaX);
					if (rectangle.Left <= x && x <= rectangle.Right)
					{
						return new PointF(x, rectangle.Top);
					}
				}
				// check lower limit
				if (deltaY < 0)
				{
					float x = (float)(point.X + (rectangle.Bottom - point.Y) / deltaY * deltaX);
					if (rectangle.Left <= x && x <= rectangle.Right)
					{
						return new PointF(x, rectangle.Bottom);
					}
				}
				// Reached only when float rounding puts every candidate just outside its side; the
				// center is returned as a fallback.
				return center;
			}
		}

		/// <summary>
		/// Given a square and a point, finds the point (x, y) on the square border which lies on the line
		/// starting from the input point with the slope 'deltaY' / 'deltaX'.
		/// </summary>
		static public PointF PointOnRectangleBorder(RectangleF rectangle, PointF pointInsideRectangle, float deltaX, float deltaY)
		{
			// Axis-parallel directions are handled first so the divisions below never divide by
			// zero; deltaX and deltaY both zero returns the bottom edge.
			if (deltaX == 0)
			{
				if (deltaY > 0)
				{
					return new PointF(pointInsideRectangle.X, rectangle.Top);
				}
				else
				{
					return new PointF(pointInsideRectangle.X, rectangle.Bottom);
				}
			}
			else if (deltaY == 0)
			{
				if (deltaX > 0)
				{
					return new PointF(rectangle.Left, pointInsideRectangle.Y);
				}
				else
				{
					return new PointF(rectangle.Right, pointInsideRectangle.Y);
				}
			}
			//check the side on the left
			if (deltaX > 0)
			{
				float y = pointInsideRectangle.Y + ((rectangle.Left - pointInsideRectangle.X) / deltaX * deltaY);
				if (rectangle.Top <= y && y <= rectangle.Bottom)
				{
					return new PointF(rectangle.Left, y);
				}
			}
			// check the side of the right
			if (deltaX < 0)
			{
				float y = pointInsideRectangle.Y + ((rectangle.Right - pointInsideRectangle.X) / deltaX * deltaY);
				if (rectangle.Top <= y && y <= rectangle.Bottom)
				{
					return new PointF(rectangle.Right, y);
				}
			}
			// check upper side
			if (deltaY > 0)
			{
				float x = pointInsideRectangle.X + ((rectangle.Top - pointInsideRectangle.Y) / deltaY * deltaX);
				if (rectangle.Left <= x && x <= rectangle.Right)
				{
					return new PointF(x, rectangle.Top);
				}
			}
			// check lower side
			if (deltaY < 0)
			{
				float x = pointInsideRectangle.X + ((rectangle.Bottom - pointInsideRectangle.Y) / deltaY * deltaX);
				if (rectangle.Left <= x && x <= rectangle.Right)
				{
					return new PointF(x, rectangle.Bottom);
				}
			}
			// Reached when the point lies outside the rectangle or rounding misses every side.
			throw new ArgumentException(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(
				"Unable to find intersection with rectangle. deltaX: {0}, deltaY: {1}, Rectangle: {2}, Point: {3}",
				deltaX, deltaY, rectangle.ToString(), pointInsideRectangle.ToString()));
		}

		/// <summary>
		/// Picks the label corner nearest the marker: a label left of the marker (deltaX &lt; 0) is
		/// anchored by a right corner. Zero deltaX counts as right of the marker and zero deltaY as
		/// above it.
		/// </summary>
		static public LabelCorner DetermineCorner(double deltaX, double deltaY)
		{
			if (deltaX < 0)
			{
				if (deltaY < 0)
					return LabelCorner.LowerRight;
				else
					return LabelCorner.UpperRight;
			}
			else
			{
				if (deltaY <= 0)
					return LabelCorner.LowerLeft;
				else
					return LabelCorner.UpperLeft;
			}
		}

		/// <summary>
		/// Finds a rectangle with provided width and height such that it has one of its corners at the give location cornerPosition.
		/// The RectangleF does not have to lie inside a Panel bounds.
		/// </summary>
		static public RectangleF DetermineRectangle(LabelCorner corner, PointF cornerPosition, float width, float height)
		{
			// The corner position stays fixed and the rectangle grows away from it; for UpperRight
			// at (100,50) with size 40x20 the result is (60,50,40,20).
			switch (corner)
			{
				case LabelCorner.UpperLeft:
					return new RectangleF(cornerPosition.X, cornerPosition.Y, width, height);
				case LabelCorner.UpperRight:
					return new RectangleF(cornerPosition.X - width, cornerPosition.Y, width, height);
				case LabelCorner.LowerLeft:
					return new RectangleF(cornerPosition.X, cornerPosition.Y - height, width, height);
				case LabelCorner.LowerRight:
					return new RectangleF(cornerPosition.X - width, cornerPosition.Y - height, width, height);
				default:
					throw new InvalidOperationException(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Unexpected corner value: '{0}'.", corner));
			}
		}

		/// <summary>
		/// Inverse of DetermineRectangle: DetermineCornerPosition(c, DetermineRectangle(c, p, w,
		/// h)) gives back p.
		/// </summary>
		static public PointF DetermineCornerPosition(LabelCorner corner, RectangleF rectangle)
		{
			switch (corner)
			{
				case LabelCorner.UpperLeft:
					return new PointF(rectangle.Left, rectangle.Top);
				case LabelCorner.UpperRight:
					return new PointF(rectangle.Right, rectangle.Top);
				case LabelCorner.LowerLeft:
					return new PointF(rectangle.Left, rectangle.Bottom);
				case LabelCorner.LowerRight:
					return new PointF(rectangle.Right, rectangle.Bottom);
				default:
					throw new InvalidOperationException(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Unexpected corner value: '{0}'.", corner));
			}
		}

		/// <summary>
		/// Cheaper than "real" distance, just the square of the distance
		/// </summary>
		static public float SquareDistance(PointF point1, PointF point2)
		{
			var deltaX = point1.X - point2.X;
			var deltaY = point1.Y - point2.Y;
			return deltaX * deltaX + deltaY * deltaY;
		}

		/// <summary>
		/// Moves the label rectangle so that it lies inside the panel bounds, keeping its size.
		/// </summary>
		/// <returns>RectangleF - label rectangle inside panel bounds </returns>
		static public RectangleF GetConstrainedRectangleInsidePanelBounds(RectangleF panelBounds, RectangleF labelRectangle)
		{
			SizeF labelSize = labelRectangle.Size;
			PointF originalLabelPoint = labelRectangle.Location;
			return new RectangleF(GetLabelPointInsidePanelBounds(panelBounds, originalLabelPoint, labelSize), labelSize);
		}

		static public PointF GetConstrainedPointInsidePanelBounds(RectangleF panelBounds, PointF labelCenterPoint)
		{
			// A zero size clamps the point itself rather than a rectangle's top-left corner.
			return GetLabelPointInsidePanelBounds(panelBounds, labelCenterPoint, new SizeF(0, 0));
		}

		private static PointF GetLabelPointInsidePanelBounds(RectangleF panelBounds, PointF originalLabelPoint, SizeF labelSize)
		{
			// As a little workaround for rounding errors we add a 2 pixels border.
			const int allowedRoundingErrorPixelsDelta = 2;
			float left = panelBounds.Left;
			float right = panelBounds.Right;
			float top = panelBounds.Top;
			float bottom = panelBounds.Bottom;
			float x = originalLabelPoint.X;
			float y = originalLabelPoint.Y;
			// Left is tested before right, so a label wider than the panel ends up against the
			// left border.
			if (x < left + allowedRoundingErrorPixelsDelta) //Beyond the left border (i.e. x is minor than left)
			{
				x = left + allowedRoundingErrorPixelsDelta;
			}
			else if (x > (right - labelSize.Width - allowedRoundingErrorPixelsDelta))
			{					//Beyond the right border (i.e. x is more than left + width) 
				// Example: panel right 200, label width 50: x is at most 200 - 50 - 2 = 148.
				x = right - labelSize.Width - allowedRoundingErrorPixelsDelta;
			}

			// Bottom is tested before top, so a label taller than the panel can end above the
			// panel top; y is not clamped to the top in that case.
			if (y > (bottom - labelSize.Height - allowedRoundingErrorPixelsDelta))
			{					//Beyond the bottom border (i.e. y is more than top + height) 
				y = bottom - labelSize.Height - allowedRoundingErrorPixelsDelta;
			}
			else if (y < top + allowedRoundingErrorPixelsDelta)//Beyond the top border (i.e. y is minor than top)
			{
				y = top + allowedRoundingErrorPixelsDelta;
			}
			return new PointF(x, y);
		}

	}
}
