using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// Data structure for quickly finding out if an area is overlapping any already placed areas.
	/// Note that we do not remove areas so if you are placing labels this will not tell you
	/// that the space under one label will become free if you remove that label from the scatter plot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LabelPlacementBitmap
	{
		/// <summary>
		/// The bounds are truncated to whole pixels; fractional edges of the panel are dropped.
		/// </summary>
		readonly int width;
		readonly int height;
		readonly int xOffset;
		readonly int yOffset;
		readonly BitMatrix bitmap;

		/// <summary>
		/// Constructor
		/// </summary>
		public LabelPlacementBitmap(RectangleF bounds)
		{
			width = (int)bounds.Width;
			height = (int)bounds.Height;
			xOffset = (int)bounds.Left;
			yOffset = (int)bounds.Top;

			bitmap = new BitMatrix(width, height);
		}

		public RectangleF Bounds
		{
			get
			{
				return new RectangleF(xOffset, yOffset, width, height);
			}
		}

		/// <summary>
		/// Translate the coordinate system to what the bitmap is using.
		/// Origo is at top left corner and unit is one pixel.
		/// </summary>
		Rectangle TranslateCoordinateToBitmap(RectangleF rectangle)
		{
			int left = (int)rectangle.Left - xOffset;
			int top = (int)rectangle.Top - yOffset;
			return new Rectangle(left, top, (int)rectangle.Width, (int)rectangle.Height);
		}

		/// <summary>
		/// Opposite of TranslateCoordinateToBitmap
		/// </summary>
		PointF TranslateCoordinateToPanel(Point point)
		{
			return new PointF(point.X + xOffset, point.Y + yOffset);
		}


		#region External methods

		/// <summary>
		/// Place the rectangle in the bitmap.
		/// </summary>
		/// <returns>true if the rectangle could be placed</returns>
		public bool TryToPlace(RectangleF rectangle)
		{
			PointF dummyCoordinate;
			return TryToPlace(rectangle, out dummyCoordinate);
		}

		/// <summary>
		/// Place the rectangle in the bitmap, reporting where an obstacle was found if it could not be placed.
		/// </summary>
		public bool TryToPlace(RectangleF rectangle, out PointF obstacleLocation)
		{
			// The 3 pixel margin on every side keeps placed labels at least that far apart; the
			// same margin must be used by AllocateArea and IsAreaAllocated.
			const int margin = 3;
			Point obstacle;
			RectangleF aboutToPlaceRectangle = InflateRectangleWithSpacing(rectangle, margin);
			bool successfulPlace = TryToPlace(TranslateCoordinateToBitmap(aboutToPlaceRectangle), out obstacle);
			// On success obstacle is Point.Empty, so the reported location is the bitmap origin
			// clamped into the rectangle and carries no meaning.
			PointF obstacleLocationPanelCoordinateSpaceRelativeToMarker = TranslateCoordinateToPanel(obstacle);

			float panelX = obstacleLocationPanelCoordinateSpaceRelativeToMarker.X;
			float panelY = obstacleLocationPanelCoordinateSpaceRelativeToMarker.Y;

			// The obstacle may lie in the margin or outside the bitmap, so it is clamped to the
			// unpadded label rectangle.
			if (panelX > rectangle.Right)
				panelX = rectangle.Right;
			else if (panelX < rectangle.Left)
				panelX = rectangle.Left;

			if (panelY < rectangle.Top)
				panelY = rectangle.Top;
			else if (panelY > rectangle.Bottom)
				panelY = rectangle.Bottom;

			obstacleLocation = new PointF(panelX, panelY);

			return successfulPlace;
		}

		private bool TryToPlace(Rectangle rectangle, out Point obstacleLocation)
		{
			if (IsAreaValidForPlacement(rectangle, out obstacleLocation))
			{
				Place(rectangle);
				return true;
			}
			return false;
		}

		/// <summary>
		/// This method indicates that an area is busy without doing the actual allocation.
		/// </summary>
		public void AllocateArea(RectangleF rectangle)
		{
			const int margin = 3;
			RectangleF aboutToPlaceRectangle = InflateRectangleWithSpacing(rectangle, margin);
			// Marks the area without checking it, so allocated areas may overlap existing ones.
			Place(TranslateCoordinateToBitmap(aboutToPlaceRectangle));
		}

		/// <summary>
		/// Answers the question if an rectangle is occupied or not
		/// </summary>
		public bool IsAreaAllocated(RectangleF rectangle)
		{
			const int margin = 3;
			RectangleF aboutToPlaceRectangle = InflateRectangleWithSpacing(rectangle, margin);
			Point obstacle;
			return !IsAreaValidForPlacement(TranslateCoordinateToBitmap(aboutToPlaceRectangle), out obstacle);
		}

		public static RectangleF InflateRectangleWithSpacing(RectangleF rectangle, float spacing)
		{
			RectangleF aboutToPlaceRectangle = rectangle;
			aboutToPlaceRectangle.Inflate(spacing, spacing);
			return aboutToPlaceRectangle;
		}

		#endregion

		#region Private methods

		private bool IsAreaValidForPlacement(Rectangle rectangle, out Point obstacleLocation)
		{
			int left = rectangle.Left;
			int right = rectangle.Right;
			int top = rectangle.Top;
			int bottom = rectangle.Bottom;

			// The four corners are tested first so an off-bitmap or occupied corner fails before
			// the full scan.
			if (!PointValidForPlacement(left, top))
			{
				obstacleLocation = new Point(left, top);
				return false;
			}
			// Right and Bottom are exclusive in Rectangle, so these checks test one pixel beyond
			// the area and reject a rectangle flush with the bitmap's right or bottom edge.
			if (!PointValidForPlacement(right, top))
			{
				obstacleLocation = new Point(right, top);
				return false;
			}
			if (!PointValidForPlacement(left, bottom))
			{
				obstacleLocation = new Point(left, bottom);
				return false;
			}
			if (!PointValidForPlacement(right, bottom))
			{
				obstacleLocation = new Point(right, bottom);
				return false;
			}

			// Full scan of every pixel; cost grows with the label area.
			for (int y = top; y < bottom; ++y)
			{
				for (int x = left; x < right; ++x)
				{
					if (!PointValidForPlacement(x, y))
					{
						obstacleLocation = new Point(x, y);
						return false;
					}
				}
			}
			obstacleLocation = Point.Empty;
			return true;
		}

		private bool PointValidForPlacement(int x, int y)
		{
			// Anything outside the bitmap counts as occupied, which keeps labels inside the
			// bounds.
			if (x < 0 || x >= width || y < 0 || y >= height)
			{
				return false;
			}
			return !bitmap.Get(x, y);
		}

		private void Place(Rectangle rectangle)
		{
			bitmap.SetRectangle(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom, true);
		}

		#endregion
	}
}
