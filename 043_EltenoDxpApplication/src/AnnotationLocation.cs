using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents the location of the <see cref="Annotation"/> relative to the containing <see cref="Visual"/>
	/// </summary>
	[Serializable]
	[Immutable]
	[PersistenceVersion(20, 0)]
	[PersistenceCompatibilityTypeAdded(20, 0)]
	internal struct AnnotationLocation : ISerializable
	{
		private readonly PointF position;

		private readonly HorizontalAnchor horizontalAnchor;

		private readonly VerticalAnchor verticalAnchor;

		/// <summary>
		/// Creates a new instance of <see cref="AnnotationLocation"/>.
		/// </summary>
		/// <param name="position">PointF describing the relative position of the annotation on the visual.</param>
		/// <param name="horizontalAnchor">HorizontalAnchor describing which side of the containing visual that the position is 
		/// relative to.</param>
		/// <param name="verticalAnchor">VerticalAnchor describing which side of the containing visual that the position is 
		/// relative to.</param>
		public AnnotationLocation(PointF position, HorizontalAnchor horizontalAnchor, VerticalAnchor verticalAnchor)
		{
			this.position = position;
			this.horizontalAnchor = horizontalAnchor;
			this.verticalAnchor = verticalAnchor;
		}

		#region Serialization
		/// <summary>
		/// The field names must match those written in GetObjectData, or saved documents cannot be
		/// read back.
		/// </summary>
		private AnnotationLocation(SerializationInfo info, StreamingContext context)
		{
			this.position = (PointF)info.GetValue("Position", typeof(PointF));
			this.horizontalAnchor = (HorizontalAnchor)info.GetValue("HorizontalAnchor", typeof(HorizontalAnchor));
			this.verticalAnchor = (VerticalAnchor)info.GetValue("VerticalAnchor", typeof(VerticalAnchor));
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets the side of the containing visual that the position is relative to. 
		/// </summary>
		public HorizontalAnchor HorizontalAnchor
		{
			get { return this.horizontalAnchor; }
		}

		/// <summary>
		/// Gets the coordinates of the relative position of the annotation on the visual.
		/// </summary>
		public PointF Position
		{
			get { return this.position; }
		}

		/// <summary>
		/// Gets the side of the containing visual that the position is relative to. 
		/// </summary>
		public VerticalAnchor VerticalAnchor
		{
			get { return this.verticalAnchor; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates a location relative the specified parent <see cref="Rectangle"/>
		/// </summary>
		/// <param name="pagePosition">Absolute position on the page.</param>
		/// <param name="visualBounds">Bounds of the visual containing the annotation.</param>
		/// <param name="annotationSize">The size of the annotation.</param>
		/// <returns>The new <see cref="AnnotationLocation"/></returns>
		public static AnnotationLocation Create(PointF pagePosition, Rectangle visualBounds, Size annotationSize)
		{
			var topDelta = pagePosition.Y - visualBounds.Y;
			var bottomDelta = visualBounds.Bottom - (pagePosition.Y + annotationSize.Height);
			var leftDelta = pagePosition.X - visualBounds.Left;
			var rightDelta = visualBounds.Right - (pagePosition.X + annotationSize.Width);

			VerticalAnchor verticalAnchor = VerticalAnchor.Top;
			var offsetY = topDelta;
			// Anchors to whichever vertical edge is nearer; ties keep Top. Example: visual Y=0,
			// Height=200, note at Y=140 with height 50 gives top 140 and bottom 10, so it anchors
			// to Bottom at offset 10.
			if (Math.Abs(topDelta) > Math.Abs(bottomDelta))
			{
				offsetY = bottomDelta;
				verticalAnchor = VerticalAnchor.Bottom;
			}

			HorizontalAnchor horizontalAnchor = HorizontalAnchor.Left;
			var offsetX = leftDelta;
			// Ties keep Left. Offsets can be negative when the note sits partly outside the
			// visual.
			if (Math.Abs(leftDelta) > Math.Abs(rightDelta))
			{
				offsetX = rightDelta;
				horizontalAnchor = HorizontalAnchor.Right;
			}

			// Offsets are stored as fractions of the visual size so the note keeps its distance
			// from the anchored edge, in proportion, when the layout resizes. A zero width or
			// height gives infinity or NaN.
			var relativeOffsetY = offsetY / visualBounds.Height;

			// With the example above the stored Y is 10 / 200 = 0.05.
			return new AnnotationLocation(new PointF(offsetX / visualBounds.Width, relativeOffsetY), horizontalAnchor, verticalAnchor);
		}
		/// <summary>
		/// Shifts the position on the page randomly by a few pixels, so that new annotations do not end up exactly on top of each other.
		/// </summary>
		/// <param name="positionOnPage">The position on the page.</param>
		/// <returns>The position on the page.</returns>
		public static Point GetUniquePosition(Point positionOnPage)
		{
			// A new Random per call is seeded from the clock, so calls made very close together
			// can give the same shift.
			Random randomizer = new Random();

			// Next has an exclusive upper bound, so each shift is between -10 and 9 pixels.
			int offsetX = positionOnPage.X + randomizer.Next(-10, 10);
			int offsetY = positionOnPage.Y + randomizer.Next(-10, 10);

			return new Point(offsetX, offsetY);
		}
		/// <summary>
		/// Calculates a <see cref="Point"/> on the page based on the location.
		/// </summary>
		/// <param name="visualBounds">Bounds of the visual containing the annotation.</param>
		/// <param name="annotationSize">The size of the annotation.</param>
		/// <returns>The position on the page</returns>
		public Point GetPositionOnPage(Rectangle visualBounds, Size annotationSize)
		{
			var relativePositionOnVisual = GetPositionOnVisual(visualBounds, annotationSize);
			var pagePosition = new Point(visualBounds.X + relativePositionOnVisual.X, visualBounds.Y + relativePositionOnVisual.Y);

			return pagePosition;
		}

		/// <summary>
		/// Calculates a <see cref="Point"/> on the visual based on the location.
		/// </summary>
		/// <param name="visualBounds">Bounds of the visual containing the annotation.</param>
		/// <param name="annotationSize">The size of the annotation.</param>
		/// <returns>The position on the visual</returns>
		public Point GetPositionOnVisual(Rectangle visualBounds, Size annotationSize)
		{
			float x = Position.X * visualBounds.Width;
			float y = Position.Y * visualBounds.Height;

			switch (this.HorizontalAnchor)
			{
				case HorizontalAnchor.Left:
					break;
				case HorizontalAnchor.Right:
					// Reverses Create: the stored offset runs from the right edge to the note's
					// right side, so the note width is taken off again to get its left edge.
					x = visualBounds.Width - (x + annotationSize.Width);
					break;
			}

			switch (this.VerticalAnchor)
			{
				case VerticalAnchor.Top:
					break;
				case VerticalAnchor.Bottom:
					// Same for the bottom edge: the note height is taken off to get its top.
					y = visualBounds.Height - (y + annotationSize.Height);
					break;
			}

			// Convert.ToInt32 rounds halves to even, so a position can differ by one pixel from
			// the value passed to Create.
			return new Point(Convert.ToInt32(x), Convert.ToInt32(y));
		}
		#endregion

		#region ISerializable Members

		/// <summary>
		/// Implementation of the ISerializable interface.
		/// </summary>
		/// <param name="info">See <see cref="ISerializable.GetObjectData"/> for more information.</param>
		/// <param name="context">See <see cref="ISerializable.GetObjectData"/> for more information.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Position", this.position, typeof(PointF));
			info.AddValue("HorizontalAnchor", this.horizontalAnchor, typeof(HorizontalAnchor));
			info.AddValue("VerticalAnchor", this.verticalAnchor, typeof(VerticalAnchor));
		}

		#endregion
	}
}
