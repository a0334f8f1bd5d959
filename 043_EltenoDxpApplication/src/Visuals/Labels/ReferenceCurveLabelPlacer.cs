using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Labels {
    /// <summary>
    /// Provides functionality to find a suitable placement location of a label along one or more curves.
    /// <para>The class has been written as an explicit mutable state state machine.</para>
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
    internal class ReferenceCurveLabelPlacer
    {
        /// <summary>
        /// Each entry wraps one input polyline of two or more points, already transposed when the
        /// plot is transposed.
        /// </summary>
        private readonly List<CurveSegment> segments;
        private readonly LabelPlacementBitmap labelPlacementBitmap;
        /// <summary>
        /// Holds the first candidate that was free in the bitmap but crossed a curve; it is used as
        /// the fallback when no fully clear spot turns up, and it is cleared after each use.
        /// </summary>
        private LabelPlacementResult labelPlacementResult;


        /// <summary>
        /// Segments longer than this many pixels are sampled at roughly this spacing; shorter ones
        /// test only their start point.
        /// </summary>
        private const float MaxLabelPlacementScanDistance = 5f;

        /// <summary>
        /// Gap in pixels between the anchor point and the nearest label corner, applied on both
        /// axes.
        /// </summary>
        private const float LabelSpacing = 8f;



        /// <summary>
        /// Represents a possible place a label can be placed.
        /// </summary>
        private class LabelPlacementResult {
            private readonly RectangleF labelBounds;
            private readonly PointF anchorPoint;
            private readonly LabelCorner tetherCorner;

            public LabelPlacementResult(RectangleF labelBounds, PointF anchorPoint, LabelCorner tetherCorner) {
                this.labelBounds = labelBounds;
                this.anchorPoint = anchorPoint;
                this.tetherCorner = tetherCorner;
            }

            /// <summary>
            /// The rectangular bounds of the label.
            /// </summary>
            public RectangleF LabelBounds {
                get { return this.labelBounds; }
            }

            /// <summary>
            /// The anchor point on the curve where the label has been tagged on.
            /// </summary>
            public PointF AnchorPoint {
                get { return this.anchorPoint; }
            }

            /// <summary>
            /// The corner of the label bounds which should be positionied at the anchor point.
            /// </summary>
            public LabelCorner TetherCorner {
                get { return this.tetherCorner; }
            }
        }


        /// <summary>
        /// A convenience type for storing a curve segment. This type also provides a convenient segment enumerator 
        /// for the purposes of iterating through a curve segment in either direction efficently.
        /// <para><see cref="Segment"/> values being enumerated are themselves guaranteed to be ordered in the 
        /// forward direction from point 1 to point 2, regardless of the underlying direction of the curve.</para>
        /// </summary>
        private class CurveSegment : IEnumerable<Segment> {

            private enum Direction {
                Forward,
                Reverse,
            }

            /// <summary>
            /// We need to enumerate over the curve segment in either direction at times, so we store the
            /// curve direction here, which helps accordingly.
            /// </summary>
            private readonly Direction direction;

            /// <summary>
            /// The curve point values in their original order as passed in the constructor
            /// </summary>
            private readonly IList<PointF> points;


            /// <summary>
            /// Creates a curve segment enumerable from a curve point array or list etc.
            /// </summary>
            /// <param name="points">The curve points to be stored and lazily enumerated from as a <see cref="Segment"/> type.</param>
            public CurveSegment(IList<PointF> points) {
                if (points.Count < 2) {
                    throw new ArgumentException(Localization.FormatInvariant("A CurveSegment must contain two points or more"), Localization.FormatInvariant("points"));
                }
                this.points = points;

                // Skips NaN or infinite points at both ends so that the direction comes from the
                // first and last finite points only.
                int index = 0;
                int endIndex = this.points.Count - 1;
                while (index < this.points.Count && !IsPointValid(this.points[index])) {
                    index++;
                }
                if (index != this.points.Count) {
                    while (endIndex >= index && !IsPointValid(this.points[endIndex])) {
                        endIndex--;
                    }
                    // If there is no finite point, or only one, the direction keeps its default
                    // value, Forward.
                    if (endIndex != index) {
                        PointF point1 = points[index];
                        PointF point2 = points[endIndex];
                        // A curve whose finite start lies left of its finite end is walked in
                        // reverse, from right to left. Equal X values fall back to comparing Y.
                        if (point1.X < point2.X) {
                            this.direction = Direction.Reverse;
                        }
                        else if (point1.X > point2.X) {
                            this.direction = Direction.Forward;
                        }
                        else {
                            direction = point1.Y < point2.Y ? Direction.Forward : Direction.Reverse;
                        }
                    }
                }
            }


            /// <summary>
            /// Returns an enumerator.
            /// </summary>
            public IEnumerator<Segment> GetEnumerator() {
                return new CurveSegmentEnumerator(this);
            }


            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }


            /// <summary>
            /// Returns a value which tells whether the specifed point is finite and not NaN valued.
            /// </summary>
            /// <param name="point">The point for which to test validity.</param>
            /// <returns><c>true</c> if the point is valid and defined, otherwise <c>false</c></returns>
            private static bool IsPointValid(PointF point) {
                return !(float.IsInfinity(point.X) || float.IsNaN(point.X) || float.IsInfinity(point.Y) || float.IsNaN(point.Y));
            }



            /// <summary>
            /// A segment enumerator which iterates over a curve segment in either direction.
            /// </summary>
            private class CurveSegmentEnumerator : IEnumerator<Segment> {
                private readonly CurveSegment curveSegment;
                private int currentIndex;


                public CurveSegmentEnumerator(CurveSegment curveSegment) {
                    this.curveSegment = curveSegment;
                    this.Reset();
                }

                /// <inheritdoc />
                public Segment Current {
                    // Forward yields (i, i+1) and Reverse yields (i, i-1). Both index pairs stay
                    // in range only because Reset and MoveNext keep currentIndex between 0 and
                    // Count-2, or between 1 and Count-1.
                    get {
                        return this.curveSegment.direction == Direction.Forward
                            ? new Segment(this.curveSegment.points[this.currentIndex], this.curveSegment.points[this.currentIndex + 1])
                            : new Segment(this.curveSegment.points[this.currentIndex], this.curveSegment.points[this.currentIndex - 1]);
                    }
                }

                /// <inheritdoc />
                public void Dispose() {
                }

                object IEnumerator.Current {
                    get { return this.Current; }
                }

                /// <inheritdoc />
                public bool MoveNext() {
                    if (this.curveSegment.direction == Direction.Forward) {
                        // Forward stops once currentIndex reaches Count-2, so the last pair is
                        // (Count-2, Count-1).
                        if (this.currentIndex + 1 >= this.curveSegment.points.Count - 1) {
                            return false;
                        }
                        this.currentIndex++;
                    }
                    else {
                        // Reverse stops once currentIndex reaches 1, so the last pair is (1, 0).
                        if (this.currentIndex <= 1) {
                            return false;
                        }
                        this.currentIndex--;
                    }
                    return true;
                }

                /// <inheritdoc />
                public void Reset() {
                    if (this.curveSegment.direction == Direction.Forward) {
                        // First 'Current' call then becomes: CurveSegment.points(0), CurveSegment.point(1); which corresponds to 'currentIndex' value 0
                        // Last call to 'Current' is segment(count-2), segment(count-1); which corresponds to 'currentIndex' value count-2
                        this.currentIndex = -1;
                    }
                    else {
                        // First 'Current' call then becomes segment.points(count-1), segment.points(count-2); which corresponds to 'currentIndex' value count-1
                        // Last call to 'Current' is segment.points(1), segment.points(0); which corresponds to 'currentIndex' value 1
                        this.currentIndex = this.curveSegment.points.Count;
                    }
                }
            }
        }



        /// <summary>
        /// Constructs a label placer capable of finding the best placement of a label along a set of  curves.
        /// </summary>
        /// <param name="segments">The curve on along which to find the best lavel placement of a label bounds..</param>
        /// <param name="labelPlacementBitmap">The label allocation bitmap used to help locate free space for label bounds.</param>
        /// <param name="isTransposed"><code>true</code> if the plot is transposed. Transposed coords are accepted and processed internally.</param>
        internal ReferenceCurveLabelPlacer(IList<IList<PointF>> segments, LabelPlacementBitmap labelPlacementBitmap, bool isTransposed) {
            Robustness.ValidateArgumentNotNull("segments", segments);
            Robustness.ValidateArgumentNotNull("labelPlacementBitmap", labelPlacementBitmap);

            this.segments = new List<CurveSegment>();
            foreach (IList<PointF> segment in segments) {
                // Polylines with fewer than two points are dropped here rather than allowed to
                // throw in the CurveSegment constructor.
                if (segment.Count >= 2) {
                    IList<PointF> curveSegment = segment;
                    if (isTransposed) {
                        // The points are copied before transposing so the caller's list is not
                        // changed.
                        PointF[] transposedPointArray = new PointF[segment.Count];
                        segment.CopyTo(transposedPointArray, 0);
                        Application.Visuals.Components.Plot2dPanel.Transpose(transposedPointArray);
                        curveSegment = new List<PointF>(transposedPointArray);
                    }
                    CurveSegment reversableSegmentEnumerable = new CurveSegment(curveSegment);
                    this.segments.Add(reversableSegmentEnumerable);
                }
            }
            this.labelPlacementBitmap = labelPlacementBitmap;
        }

        /// <summary>
        /// Places the label (if possible) at a suitable place along the curves collection. Also sets either its anchorpoint
        /// or location (both are not set.)
        /// </summary>
        /// <param name="label">The label to attempt to place</param>
        /// <returns><c>true</c> if a suitable location was found and the label bounds allocated in the label placement bitmap, otherwise <c>false</c>.</returns>
        internal bool PlaceLabel(ReferenceItemLabel label) {
            // Wall-clock start time for the one-second budget checked inside the loop.
            DateTime startTime = DateTime.UtcNow;
            this.labelPlacementResult = null;
            RectangleF inflatedLabelPlacementBounds = new RectangleF(this.labelPlacementBitmap.Bounds.Location, this.labelPlacementBitmap.Bounds.Size);
            inflatedLabelPlacementBounds.Inflate(2f, 2f); // For some reason you get better distributed lables if you scan a slightly bigger area

            // Allow a little overreach outside the panel for our scan, since things near the border will typically end up cutting through it anyway. Also -1, since our initial point
            // scanned is (1,1) rather than (0,0), as scanning corners result in delincated label too often.
            inflatedLabelPlacementBounds.Offset(-1f, -1f);

            // Curves are tried in order, and the first clear spot wins.
            foreach (CurveSegment reversableSegmentEnumerable in this.segments) {
                foreach (Segment segment in reversableSegmentEnumerable) {
                    // Time out after 1 seconds, even if none of the produced segments were ok. We will take any suboptimal location
                    // we found so far.
                    TimeSpan elapsedTime = DateTime.UtcNow.Subtract(startTime);
                    // The budget is checked once per segment. After it runs out, only a stored
                    // fallback can still be used.
                    if (elapsedTime.TotalSeconds > 1) {
                        if (this.labelPlacementResult != null) {
                            // Assign the label
                            this.SetLabelLocation(label, this.labelPlacementResult.LabelBounds, this.labelPlacementResult.AnchorPoint, this.labelPlacementResult.TetherCorner);
                            this.labelPlacementResult = null;
                            return true;
                        }
                        return false;
                    }

                    if (segment.IsValid) {
                        float segmentLength = (float) segment.Length;
                        if (segmentLength > MaxLabelPlacementScanDistance) {
                            // Try point every e.g. 5 pixels apart
                            float xDistanceBetweenPointTests = segment.P2.X - segment.P1.X;
                            float yDistanceBetweenPointTests = segment.P2.Y - segment.P1.Y;
                            // Example: a segment 23 px long gives floor(23/5) = 4 test points, at
                            // 0, 1/4, 2/4 and 3/4 of its length. The end point is left for the
                            // next segment.
                            int noOfScans = (int) Math.Floor(segmentLength / ReferenceCurveLabelPlacer.MaxLabelPlacementScanDistance);
                            float xDistance = xDistanceBetweenPointTests / noOfScans;
                            float yDistance = yDistanceBetweenPointTests / noOfScans;
                            for (int point = 0; point < noOfScans; point++) {
                                PointF testLocation1 = new PointF(segment.P1.X + point * xDistance, segment.P1.Y + point * yDistance);
                                // Test points outside the slightly enlarged panel bounds are
                                // skipped.
                                if (inflatedLabelPlacementBounds.Contains(testLocation1)) {
                                    if (this.TryPlaceLabelAtLocation(label, testLocation1)) {
                                        return true;
                                    }
                                }
                            }
                        }
                        else {
                            // Test segment start point
                            if (inflatedLabelPlacementBounds.Contains(segment.P1)) {
                                if (this.TryPlaceLabelAtLocation(label, segment.P1)) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // No fully clear spot was found, so the first partially acceptable one is used, if
            // there is one.
            if (this.labelPlacementResult != null) {
                // Assign the label
                this.SetLabelLocation(label, this.labelPlacementResult.LabelBounds, this.labelPlacementResult.AnchorPoint, this.labelPlacementResult.TetherCorner);
                this.labelPlacementResult = null;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Tries to place the label at a specific location on the panel, tethered to a particular anchor point (and X-tether side).
        /// </summary>
        /// <param name="label">The label to try to find a placement for (if placement wxists, the label location is assigned as an out parameter.)</param>
        /// <param name="location">The point where the label should be placed relative to </param>
        /// <returns>
        /// <c>true</c> if a location for the label was found, and the location of the label was assigned and the location allocated in the free space bitmap.
        /// </returns>
        private bool TryPlaceLabelAtLocation(ReferenceItemLabel label, PointF location) {
            // Test drawing bounds to the right of the segment if we can, with a little text tether,
            // or at the bottom e.g. at half the distance.
            RectangleF tentativeBounds = LabelCalculationHelper.DetermineRectangle(LabelCorner.LowerLeft, location, label.Size.Width, label.Size.Height);
            // The order of preference is: above right, above left, below right, below left. Each
            // rectangle is pushed LabelSpacing away from the anchor on both axes.
            tentativeBounds.Offset(LabelSpacing, -LabelSpacing);
            if (this.TryPlace(label, location, tentativeBounds, LabelCorner.LowerLeft)) {
                return true;
            }
            tentativeBounds = LabelCalculationHelper.DetermineRectangle(LabelCorner.LowerRight, location, label.Size.Width, label.Size.Height);
            tentativeBounds.Offset(-LabelSpacing, -LabelSpacing);
            if (this.TryPlace(label, location, tentativeBounds, LabelCorner.LowerRight)) {
                return true;
            }
            tentativeBounds = LabelCalculationHelper.DetermineRectangle(LabelCorner.UpperLeft, location, label.Size.Width, label.Size.Height);
            tentativeBounds.Offset(LabelSpacing, LabelSpacing);
            if (this.TryPlace(label, location, tentativeBounds, LabelCorner.UpperLeft)) {
                return true;
            }
            tentativeBounds = LabelCalculationHelper.DetermineRectangle(LabelCorner.UpperRight, location, label.Size.Width, label.Size.Height);
            tentativeBounds.Offset(-LabelSpacing, LabelSpacing);            if (this.TryPlace(label, location, tentativeBounds, LabelCorner.UpperRight)) {
                return true;
            }
            return false;
        }

        private bool TryPlace(ReferenceItemLabel label, PointF anchorPoint, RectangleF tentativeBounds, LabelCorner tetherCorner) {
            // A free area that still crosses a curve is not accepted now. Only the first such area
            // is kept as a fallback.
            if (!this.labelPlacementBitmap.IsAreaAllocated(tentativeBounds)) {
                if (!this.IsCurveIntersectingRectangle(tentativeBounds)) {
                    this.SetLabelLocation(label, tentativeBounds, anchorPoint, tetherCorner);
                    return true;
                }
                else {
                    if (this.labelPlacementResult == null) {
                        this.labelPlacementResult = new LabelPlacementResult(tentativeBounds, anchorPoint, tetherCorner);
                    }
                }
            }
            return false;
        }


        private void SetLabelLocation(ReferenceItemLabel label, RectangleF labelBounds, PointF anchorPoint, LabelCorner tetherCorner) {
            // Reserves the area so that later labels avoid it.
            this.labelPlacementBitmap.AllocateArea(labelBounds);
            label.Location = labelBounds.Location;
            label.AnchorPoint = anchorPoint;
            label.TetherCorner = tetherCorner;
        }


        /// <summary>
        /// Test if the provided <paramref name="rectangle"/> intersects with any segment in this <see cref="ReferenceCurveLabelPlacer"/>.
        /// </summary>
        /// <param name="rectangle">Rectangle bounds to test whether it intersects with a segment</param>
        /// <returns><c>true</c> if the rectangle bounds intersects with any segment on the curve, otherwise <c>false</c>.</returns>
        private bool IsCurveIntersectingRectangle(RectangleF rectangle) {
            // Checks every valid segment of every curve, including curves other than the one the
            // label belongs to.
            foreach (CurveSegment reversableSegmentEnumerable in this.segments) {
                foreach (Segment segment in reversableSegmentEnumerable) {
                    if (segment.IsValid) {
                        if (segment.Intersection(rectangle)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
