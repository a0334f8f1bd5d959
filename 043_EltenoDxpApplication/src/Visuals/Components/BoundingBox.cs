using System;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Persistence;
using Point = Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Two-dimensional structure representing a geographic area, defined by minimum and maximum points. Often used as viewport area.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal class BoundingBox : IDataCacheValueType
    {
        private readonly Range xRange;
        private readonly Range yRange;
        private readonly Range zRange;
        private readonly Range mRange;

        /// <summary>
        /// The default box holds invalid x and y ranges, not an empty box at the origin.
        /// </summary>
        public BoundingBox()
            : this(Range.InvalidRange, Range.InvalidRange)
        {
        }

        public BoundingBox(Range xRange, Range yRange)
        {
            this.xRange = xRange;
            this.yRange = yRange;
            // Two-axis boxes get default z and m ranges.
            zRange = new Range();
            mRange = new Range();
        }

        public BoundingBox(double xMin, double yMin, double xMax, double yMax)
            : this(new Range(xMin, xMax), new Range(yMin, yMax))
        {
        }

        public BoundingBox(Point minPoint, Point maxPoint)
            : this(new Range(minPoint.X, maxPoint.X), new Range(minPoint.Y, maxPoint.Y))
        {
        }

        public BoundingBox(Range xRange, Range yRange, Range zRange, Range mRange)
        {
            this.xRange = xRange;
            this.yRange = yRange;
            this.zRange = zRange;
            this.mRange = mRange;
        }

        /// <summary>
        /// The x-axis range.
        /// </summary>
        public Range X
        {
            get { return this.xRange; }
        }

        /// <summary>
        /// The y-axis range.
        /// </summary>
        public Range Y
        {
            get { return this.yRange; }
        }

        /// <summary>
        /// The z-axis range.
        /// </summary>
        public Range Z
        {
            get { return this.zRange; }
        }

        /// <summary>
        /// The m-axis range.
        /// </summary>
        public Range M
        {
            get { return this.mRange; }
        }

        public override string ToString()
        {
            return this.xRange.ToString() + " " + this.yRange.ToString();
        }

        /// <summary>
        /// Returns the center of the bounding box.
        /// </summary>
        internal Point Center
        {
            get
            {
                return new Point(this.xRange.Midpoint, this.yRange.Midpoint);
            }
        }

        /// <summary>
        /// Returns the area of the bounding box.
        /// </summary>
        internal double Area
        {
            get
            {
                // With an invalid range the width or height can be negative or meaningless, so the
                // area is reliable only for valid ranges.
                return (this.X.High - this.X.Low) * (this.Y.High - this.Y.Low);
            }
        }

        /// <summary>
        /// Returns the rectangle that the bounding box has been projected to using a transformation.
        /// </summary>
        internal RectangleF ToProjectedRectangle(CrsTransformation crsTransformation)
        {
            // Both corners are projected and the min and max are taken again, because the
            // projection can swap the order of either axis.
            if (crsTransformation != null)
            {
                var topLeft = new PointD(X.Low, Y.Low);
                var bottomRight = new PointD(X.High, Y.High);

                PointD projectedTopLeft;
                crsTransformation.Transform(topLeft, out projectedTopLeft);
                PointD projectedBottomRight;
                crsTransformation.Transform(bottomRight, out projectedBottomRight);
                return RectangleF.FromLTRB(Math.Min((float)projectedTopLeft.X, (float)projectedBottomRight.X), //Fixing issue where sometimes the X axis gets inverted after the CRS transformation
                    Math.Min((float)projectedTopLeft.Y, (float)projectedBottomRight.Y), //Fixing issue where sometimes the Y axis gets inverted after the CRS transformation
                    Math.Max((float)projectedTopLeft.X, (float)projectedBottomRight.X), //Fixing issue where sometimes the X axis gets inverted after the CRS transformation
                    Math.Max((float)projectedTopLeft.Y, (float)projectedBottomRight.Y)); //Fixing issue where sometimes the Y axis gets inverted after the CRS transformation
            }

            return RectangleF.FromLTRB((float)this.X.Low, (float)this.Y.Low, (float)this.X.High, (float)this.Y.High);
        }

        /// <summary>
        /// Determines if two bounding boxes in the same coordinate reference system intersects. Other may not be null.
        /// </summary>
        internal bool Intersects(BoundingBox other)
        {
            // Strict comparisons mean boxes that only touch at an edge do not intersect.
            return this.xRange.Low < other.xRange.High && this.xRange.High > other.xRange.Low && this.yRange.Low < other.yRange.High && this.yRange.High > other.yRange.Low;
        }

        /// <summary>
        /// Determines if this bounding box is inside another. The other box may not be null.
        /// </summary>
        internal bool Inside(BoundingBox other)
        {
            // Edges may coincide; a box is inside itself.
            return this.xRange.Low >= other.xRange.Low && this.xRange.High <= other.xRange.High && this.yRange.Low >= other.yRange.Low && this.yRange.High <= other.yRange.High;
        }

        /// <summary>
        /// Returns the intersection between this bounding box and another one. Other may not be null.
        /// </summary>
        internal BoundingBox GetIntersection(BoundingBox other)
        {
            if (Intersects(other))
            {
                return new BoundingBox(Math.Max(this.X.Low, other.X.Low),
                    Math.Max(this.Y.Low, other.Y.Low),
                    Math.Min(this.X.High, other.X.High),
                    Math.Min(this.Y.High, other.Y.High));
            }

            // With no overlap the result is a zero-size box at the origin, not an invalid box.
            return new BoundingBox(0, 0, 0, 0);
        }

        #region IDataCacheValueType Members

        int IDataCacheValueType.ByteSize
        {
            // The cache is given a fixed size estimate of 100 bytes; the fields are readonly,
            // which backs the immutable flag.
            get { return 100; }
        }

        bool IDataCacheValueType.Immutable
        {
            get { return true; }
        }

        int IDataCacheValueType.SizeWithChildren
        {
            get { return ((IDataCacheValueType)this).ByteSize; }
        }

        #endregion
    }
}
