/*
 * Places scatter marker labels on a shared occupancy bitmap so that labels avoid the markers and
 * each other. First each marker's gravity center is computed from nearby markers. The markers are
 * then sorted by distance to that center, and every marker square is reserved in the bitmap. After
 * that, each label is placed in turn by searching outward in rings around its marker, starting in
 * the direction away from its neighbors and fanning out to both sides. When the feature toggle is
 * on, the search takes coarser steps as more labels are tried, and it stops early once too many
 * placements fail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	[Internal.DoNotUseOutsideAssembly]
    internal class ScatterLabelPlacer
    {
        /// <summary>
        /// Angles are swept from 0 up to but not including π, on both sides of the start direction,
        /// which covers nearly the whole circle.
        /// </summary>
        private const double SearchMaxAngle = Math.PI;
        /// <summary>
        /// Default angular step of 4 degrees, so a ring is tried at about 90 angles.
        /// </summary>
        private const double SearchAngleStep = Math.PI / 45.0;
        private const int DistanceStepSize = 2;
        /// <summary>
        /// The neighbor radius is one tenth of the larger bitmap side.
        /// </summary>
        private const float ScreenSizeNeighborRatio = 10.0f;
        /// <summary>
        /// Under the toggle, placement stops once more than 20% of attempts have failed.
        /// </summary>
        private const double labelPlacementFailRatioLimit = 0.2;

        private readonly LabelPlacementBitmap labelPlacementBitmap;
        /// <summary>
        /// Squared so that neighbor tests compare against squared distances without a square root;
        /// for example, an 800x600 bitmap gives max(80, 60) = 80, so the stored value is 6400.
        /// </summary>
        private readonly int squaredNeighborDistance;
        /// <summary>
        /// The search radius grows until it reaches the larger bitmap side.
        /// </summary>
        private readonly float maxDistance;
        
        public ScatterLabelPlacer(LabelPlacementBitmap labelPlacementBitmap)
        {
            this.labelPlacementBitmap = labelPlacementBitmap;
            maxDistance = Math.Max(this.labelPlacementBitmap.Bounds.Width, this.labelPlacementBitmap.Bounds.Height);
            var neighborDistance = (int)Math.Max(this.labelPlacementBitmap.Bounds.Width / ScreenSizeNeighborRatio, this.labelPlacementBitmap.Bounds.Height / ScreenSizeNeighborRatio);
            squaredNeighborDistance = neighborDistance*neighborDistance;
        }
        
        /// <summary>
        /// The order matters here: gravity centers and sort keys must exist before sorting, and
        /// every marker area must be reserved before any label is placed.
        /// </summary>
        public void PlaceLabels(List<ScatterMarkerLabel> markers)
        {
            var placementInfo = markers.ConvertAll(markerLabel => new ScatterLabelPlacementInfo(markerLabel));
            ComputeGravityCentersForMarkers(placementInfo);
            // Sorts ascending, so markers closest to the centroid of their neighbors get first
            // pick of free space; near-equal distances compare as equal.
            placementInfo.Sort((marker1, marker2) =>
                                   marker1.SquaredDistanceFromCenter < marker2.SquaredDistanceFromCenter
                                       ? -1
                                       : FloatingPoint.AlmostEqual(marker1.SquaredDistanceFromCenter, marker2.SquaredDistanceFromCenter)
                                             ? 0
                                             : 1);
            // Every marker square is reserved, so no label can cover any marker, including markers
            // whose own label fails.
            foreach (var markerInfo in placementInfo)
            {
                var markerRect = new RectangleF(markerInfo.MarkerX - (markerInfo.MarkerSize/2), markerInfo.MarkerY - (markerInfo.MarkerSize/2), markerInfo.MarkerSize, markerInfo.MarkerSize);
                labelPlacementBitmap.AllocateArea(markerRect);
            }
            using (Timing.BeginBlock("Place marker labels"))
            {
                var attempts = 0;
                var failures = 0;
                var numberOfFailsInARow = 0;
                foreach (var marker in placementInfo)
                {

                    // The count is passed before it is incremented, so the first label sees 0; the
                    // toggled step size grows with this count.
                    if (TryToPlaceLabel(marker, attempts++))
                    {
                        numberOfFailsInARow = 0;
                    }
                    else
                    {
                        ++failures;
                        ++numberOfFailsInARow;
                    }
                    // The ratio is checked after every attempt, so under the toggle a failure on
                    // the very first label gives 1/1 = 1.0 > 0.2, and all remaining labels are
                    // left unplaced.
                    if (FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels)
                    {
                        double failRatio = failures/(double) attempts;
                        if (failRatio > labelPlacementFailRatioLimit)
                        {
                            return;
                        }
                    }
                    // Polls for user cancellation once every 20 labels.
                    if (attempts % 20 == 0)
                    {
                        Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel();
                    }
                }
            }
        }

        /// <summary>
        /// The work is quadratic in the marker count, because each marker is tested against all
        /// markers, itself included.
        /// </summary>
        private void ComputeGravityCentersForMarkers(List<ScatterLabelPlacementInfo> labelPlacementInfos)
        {
            foreach (var marker in labelPlacementInfos)
			{
				float centerX = 0;
				float centerY = 0;
                var neighborCount = 0;
                foreach (var neighbor in labelPlacementInfos)
                {
                    // A marker is always its own neighbor (distance 0), so a count of 1 means it
                    // has no real neighbors.
                    if (!AreNeigbors(marker, neighbor)) continue;
                    ++neighborCount;
                    centerX += neighbor.MarkerX;
                    centerY += neighbor.MarkerY;
                }

                float tmpX;
                float tmpY;

                // For an isolated marker, the center is put one marker size below and to the right
                // (+x, +y). The search then starts toward -x, -y, at a distance of √2 times the
                // size.
                if (neighborCount <= 1)
                {
                    tmpX = marker.MarkerX + marker.MarkerSize;
                    tmpY = marker.MarkerY + marker.MarkerSize;
                }
                else
                {
                    tmpX = centerX/neighborCount;
                    tmpY = centerY/neighborCount;
                }


                marker.GravityCenter = new PointF(tmpX, tmpY);
                // Stored squared, and used both as the sort key and to derive the starting
                // direction.
                marker.SquaredDistanceFromCenter = LabelCalculationHelper.SquareDistance(marker.MarkerCenter, marker.GravityCenter);
            }
        }

        /// <summary>
        /// The cosine and sine give a unit direction. The label corner that faces the marker is put
        /// at that direction times the distance from the marker center, and the rectangle is built
        /// out from that corner.
        /// </summary>
        private bool TryToPlaceLabelAtSpecifiedAngleAndDistance(ScatterLabelPlacementInfo marker, double cosAngle, double sinAngle, double distance)
        {
            var labelPosX = marker.MarkerX + (distance*cosAngle);
            var labelPosY = marker.MarkerY + (distance*sinAngle);
            var labelCorner = LabelCalculationHelper.DetermineCorner(cosAngle, sinAngle);
            var labelArea = LabelCalculationHelper.DetermineRectangle(labelCorner, new PointF((float)labelPosX, (float)labelPosY), marker.LabelWidth, marker.LabelHeight);

            // An edge overflow is rejected here only when the direction points toward that edge or
            // runs parallel to it; any other overflow is left to the bitmap's TryToPlace.
            if (labelArea.Top < labelPlacementBitmap.Bounds.Top && sinAngle <= 0.0) return false;
            if (labelArea.Bottom > labelPlacementBitmap.Bounds.Bottom && sinAngle >= 0.0) return false;
            if (labelArea.Left < labelPlacementBitmap.Bounds.Left && cosAngle <= 0.0) return false;
            if (labelArea.Right > labelPlacementBitmap.Bounds.Right && cosAngle >= 0.0) return false;

            PointF distanceFromCenter;
            // TryToPlace decides whether the area is free; on success, the label is laid out at
            // the unrounded corner point, which LayOut then rounds.
            if (labelPlacementBitmap.TryToPlace(labelArea, out distanceFromCenter))
            {
                marker.LayOut(labelCorner, new PointF((float)labelPosX, (float)labelPosY));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches rings of growing radius starting just outside the marker. Within each ring,
        /// angles alternate between +θ and -θ around the start direction, so the first free spot
        /// closest to that direction wins. Returns false if no ring up to maxDistance has room.
        /// </summary>
        private bool TryToPlaceLabel(ScatterLabelPlacementInfo marker, int placedLabelCount)
        {
            var distance = (float)Math.Sqrt(LabelCalculationHelper.SquareDistance(marker.MarkerCenter, marker.GravityCenter));
			float cosAngle;
			float sinAngle;
            // If the marker sits on its gravity center, there is no direction to use, so the
            // search starts from the negative y direction.
            if (FloatingPoint.AlmostEqual(distance, 0))
            {
                cosAngle = 0;
                sinAngle = -1;
            } else
            {
                // Unit vector pointing from the gravity center to the marker, which moves the
                // label away from crowded neighbors.
                cosAngle = (marker.MarkerX - marker.GravityCenter.X)/distance;
                sinAngle = (marker.MarkerY - marker.GravityCenter.Y)/distance;
            }

            int distanceStepSize = DistanceStepSize;
            var smallestLabelDimension = Math.Min(marker.LabelHeight, marker.LabelWidth);
            if (FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels)
            {
                // Grows the step with the count, capped at 1.2 times the smaller label side and
                // truncated to int. For example, count 50 with a 12-pixel-high label gives
                // min(max(2, 5), 14.4) = 5.
                distanceStepSize = (int)Math.Min(Math.Max(DistanceStepSize, placedLabelCount / 10), smallestLabelDimension * 1.2);
            }

            // Begins at half the marker size, which is the marker's edge.
            for (double d = marker.MarkerSize/2; d < maxDistance; d += distanceStepSize)
            {

                var angleRadStepSize = SearchAngleStep;
                if (FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels)
                {
                    // For d up to twice the smaller label side, this gives asin(0.5) = π/6 (30°);
                    // at d = 4 times that side it gives asin(0.25) ≈ 0.253 rad. The arc step
                    // therefore stays near one label dimension as the ring grows.
                    angleRadStepSize = Math.Asin(smallestLabelDimension / Math.Max(smallestLabelDimension * 2 , d));
                }
                for (double angleRad = 0; angleRad < SearchMaxAngle; angleRad += angleRadStepSize)
                {

                    //positive angle
                    double xx = (cosAngle * Math.Cos(angleRad)) - (sinAngle * Math.Sin(angleRad));
                    // Rotates the start direction by angleRad using the standard 2D rotation
                    // matrix.
                    double yy = (cosAngle * Math.Sin(angleRad)) + (sinAngle * Math.Cos(angleRad));

                    if (TryToPlaceLabelAtSpecifiedAngleAndDistance(marker, xx, yy, d))
                    {
                        return true;
                    }

                    // Angle 0 has no mirror image, so it is tried only once.
                    if (!FloatingPoint.AlmostEqual(angleRad, 0.0))
                    {
                        //negative angle
                        xx = (cosAngle * Math.Cos(-angleRad)) - (sinAngle * Math.Sin(-angleRad));
                        yy = (cosAngle * Math.Sin(-angleRad)) + (sinAngle * Math.Cos(-angleRad));

                        if (TryToPlaceLabelAtSpecifiedAngleAndDistance(marker, xx, yy, d))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool AreNeigbors(ScatterLabelPlacementInfo marker1, ScatterLabelPlacementInfo marker2)
        {
            // The comparison is inclusive, so markers exactly at the neighbor radius count as
            // neighbors.
            return LabelCalculationHelper.SquareDistance(marker1.MarkerCenter, marker2.MarkerCenter) <= squaredNeighborDistance;
        }
    }
}
