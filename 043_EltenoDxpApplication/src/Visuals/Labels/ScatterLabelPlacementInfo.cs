/*
 * Holds the placement search state for one scatter marker label: the gravity center and squared
 * distance are written by the label placer, and the marker geometry and label size are read
 * through from the wrapped label. A successful placement is passed straight back to that label.
 */
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Labels
{
    [Internal.DoNotUseOutsideAssembly]
    internal class ScatterLabelPlacementInfo
    {
        /// <summary>
        /// Centroid of the nearby markers, which sets the direction the label search starts from.
        /// </summary>
        private PointF center;
        private float squaredDistanceFromCenter;
        /// <summary>
        /// Label being placed; it supplies every geometry value below and receives the final
        /// layout.
        /// </summary>
        private readonly ScatterMarkerLabel markerLabel;

        public ScatterLabelPlacementInfo(ScatterMarkerLabel markerLabel)
        {
            this.markerLabel = markerLabel;
        }

        public void LayOut(LabelCorner corner, PointF labelCornerPosition)
        {
            markerLabel.LayOut(corner, labelCornerPosition);
        }

        public float SquaredDistanceFromCenter
        {
            get { return squaredDistanceFromCenter; }
            set { squaredDistanceFromCenter = value; }
        }

        public PointF GravityCenter
        {
            get { return center; }
            set { center = value; }
        }

        public float MarkerX => markerLabel.MarkerCenter.X;

        public float MarkerY => markerLabel.MarkerCenter.Y;

        public PointF MarkerCenter => markerLabel.MarkerCenter;

        public float MarkerSize => markerLabel.MarkerSize;

        /// <summary>
        /// Uses the layout size rather than the rendered size, so a label may be placed with a box
        /// that differs from the one it draws.
        /// </summary>
        public float LabelWidth => markerLabel.LayoutWidth;

        public float LabelHeight => markerLabel.LayoutHeight;
    }
}
