using System;
using System.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Labels {
    /// <summary>
    /// Finds a good placement of <see cref="ReferenceItemLabel"/>'s in a curve or reference line
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
    internal class ReferencePointLabelPlacer {
        private const float LabelToPointMaxDistance = 80f;
        private const float TenativeDistanceStep = 5f;
        private const float InitalDistanceFromRim = 10f;
        private const float DegToRadFactor = (float) (Math.PI / 180f);
        private LabelPlacementBitmap labelPlacementBitmap;

        /// <summary>
        /// Creates a new reference label placer based on a basis in a label placement bitmap
        /// </summary>
        public ReferencePointLabelPlacer(LabelPlacementBitmap labelPlacementBitmap) {
            Robustness.ValidateArgumentNotNull("labelPlacementBitmap", labelPlacementBitmap);
            this.labelPlacementBitmap = labelPlacementBitmap;
        }

        /// <summary>
        /// Finds suitable placement for a label located around a specific point.
        /// </summary>
        /// <param name="pointLocation">The location of the point</param>
        /// <param name="pointSize">The bounding size of the point</param>
        /// <param name="label">The label which should be placed</param>
        public bool PlaceLabel(PointF pointLocation, SizeF pointSize, ReferenceItemLabel label) {
            // We'll test every 5 pixel distance from point (except very close to the point)
            float maxSize = (float) Math.Max(pointSize.Width, pointSize.Height);
            // Example: for a 6x6 point, the tested distances are 16, 21, … 81, which are the point
            // size plus 10, up to but not including the point size plus 80.
            for (float distance = maxSize + ReferencePointLabelPlacer.InitalDistanceFromRim; distance < ReferencePointLabelPlacer.LabelToPointMaxDistance + maxSize; distance += ReferencePointLabelPlacer.TenativeDistanceStep) {
                if (this.TryPlaceLabelAtDistance(label, pointLocation, distance)) {
                    return true;
                }
            }
            return false;
        }

        private bool TryPlaceLabelAtDistance(ReferenceItemLabel label, PointF pointLocation, float distance) {
            // The diagonal directions are tried first, then straight right and left, and after
            // that a full sweep around the circle.
            if (TryPlaceLabelAtAngle(label, 315 * DegToRadFactor, distance, pointLocation) ||
                TryPlaceLabelAtAngle(label,  45 * DegToRadFactor, distance, pointLocation) ||
                TryPlaceLabelAtAngle(label, 225 * DegToRadFactor, distance, pointLocation) ||
                TryPlaceLabelAtAngle(label, 135 * DegToRadFactor, distance, pointLocation) ||
                TryPlaceLabelAtAngle(label,   0 * DegToRadFactor, distance, pointLocation) ||
                TryPlaceLabelAtAngle(label, 180 * DegToRadFactor, distance, pointLocation)) {
                return true;
            }
            double angle = 2 * Math.PI;
            double radius = 10d;
            double currentDistance = distance;
            double circumference = angle * currentDistance;
            // N is the number of steps for an arc length of about 10 px at this distance. For
            // example, distance 20 gives N ≈ 12.6 and a step of about 0.5 rad.
            double N = circumference / radius;
            if (N <= 0) {
                return false;
            }
            float delta_angle_rad = (float) (2 * Math.PI / N);
            for (float testAngle = 0; testAngle < Math.PI * 2; testAngle += delta_angle_rad) {
                if (this.TryPlaceLabelAtAngle(label, testAngle, distance, pointLocation)) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Tries to position the label at specicic distance from the center point
        /// </summary>
        /// <param name="label">The label to attempt to position</param>
        /// <param name="testAngle">The angle, in radians, at which the label is tried</param>
        /// <param name="distance">The distance from the center point, denoting tether line length</param>
        /// <param name="pointLocation">The point location which the label will be tethered to</param>
        /// <returns><c>true</c> if placement succeeds, otherwise <c>false</c>.</returns>
        private bool TryPlaceLabelAtAngle(ReferenceItemLabel label, float testAngle, float distance, PointF pointLocation) {
            double cosAngle = Math.Cos(testAngle);
            double sinAngle = Math.Sin(testAngle);
            // The tether point sits at half the given distance along the angle. The label corner
            // facing the point is fixed there.
            double testXCenter = cosAngle * distance / 2;
            double testYCenter = sinAngle * distance / 2;

            PointF tetherPoint = new PointF(
                pointLocation.X + (float) testXCenter,
                pointLocation.Y + (float) testYCenter);
            RectangleF tentativeBounds = LabelCalculationHelper.DetermineRectangle(LabelCalculationHelper.DetermineCorner((float)testXCenter, (float)testYCenter), tetherPoint, label.Size.Width, label.Size.Height);
            // TryToPlace both checks and reserves the area in the bitmap. This method sets only
            // Location; the anchor point and tether corner are left unchanged.
            if (labelPlacementBitmap.TryToPlace(tentativeBounds)) {
                label.Location = tentativeBounds.Location;
                return true;
            }
            return false;
        }
    }
}
