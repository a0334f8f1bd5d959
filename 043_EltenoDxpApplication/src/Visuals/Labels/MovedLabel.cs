using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	///<summary>
	/// MovedLabel stores information about a label that has been moved by its position relative to its marker
	/// so that panel resizing does not kill the manual organization of markers.
	/// 
	/// Since we cannot keep a reference to the Marker itself since it is a document node we have to save the identifiers.
	/// </summary>
	[Serializable]
	[Immutable]
	[Elteno.Dxp.Framework.Persistence.NotPersisted]
	internal class MovedLabel
	{
		/// <summary>
		/// An identifier is kept instead of the marker, which is a document node.
		/// </summary>
		private readonly LabelledItemIdentifier labelledItemIdentifier;
		private readonly float xRatio;
		private readonly float yRatio;
		private readonly LabelCorner corner;

		///<summary>
		/// Constructor where the input units are all pixels.
		/// 
		/// Internally these are saved as ratios between the distance from the marker center to the label corner
		/// and the total size of the panel bounds.
		/// </summary>
		public MovedLabel(LabelledItemIdentifier labelledItemIdentifier,
			RectangleF panelBounds, RectangleF markerRectangle, RectangleF labelRectangle)
		{
			var labelCenter = LabelCalculationHelper.CenterOfRectangle(labelRectangle);
			var markerCenter = LabelCalculationHelper.CenterOfRectangle(markerRectangle);
			// The corner is chosen from the label's side of the marker so the stored offset points
			// from the marker to the corner nearest it.
			var newCorner = LabelCalculationHelper.DetermineCorner(labelCenter.X - markerCenter.X, labelCenter.Y - markerCenter.Y);
			var newCornerPosition = LabelCalculationHelper.DetermineCornerPosition(newCorner, labelRectangle);

			this.labelledItemIdentifier = labelledItemIdentifier;
			this.corner = newCorner;
			// Example: panel width 400, marker center x 200, corner x 240: xRatio = -0.1; in a
			// panel of width 800 the corner is placed at x = markerX + 80.
			this.xRatio = (markerCenter.X - newCornerPosition.X) / panelBounds.Width;
			// A panel of zero width or height gives an infinite or NaN ratio.
			this.yRatio = (markerCenter.Y - newCornerPosition.Y) / panelBounds.Height;
		}

		#region Public properties

		public LabelCorner Corner
		{
			get { return this.corner; }
		}

		public LabelledItemIdentifier LabelledItemIdentifier
		{
			get { return this.labelledItemIdentifier; }
		}

		#endregion

		/// <summary>
		/// The xRatio and yRatio saves information about what corner of the label was repositioned and
		/// how much this corner was moved in relation to the size of the panel.
		/// 
		/// The marker and corner then gives us a direction and so we can reconstruct everything by
		/// knowing the panel bounds size.
		/// 
		/// The label is expected to not be docked outside the panel bounds.
		/// </summary>
		public PointF CornerPositionOnPanel(RectangleF panelBounds, PointF markerCenter)
		{
			// The offset scales with the panel size while the label size does not, so the label
			// keeps its side of the marker.
			return new PointF(
				markerCenter.X - panelBounds.Width * xRatio,
				markerCenter.Y - panelBounds.Height * yRatio);
		}
	}
}
