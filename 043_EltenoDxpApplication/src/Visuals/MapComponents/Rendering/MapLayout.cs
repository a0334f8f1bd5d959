using System;
using System.Drawing;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;

using Point = Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    // Provides a mapping between GIS data within the given coordinate grid (constrained within the specific BoundingBox) to a specified
    // pixel coordinate system, while keeping the aspect ration of the data intact.
    internal sealed class MapLayout
    {
        private BoundingBox boundingBox;
        private BoundingBox viewBoundingBox;
        private Matrix2D transform;
        private Matrix2D inverseTransform;
        private Matrix2D worldTransform;
        private SizeF size;
        private FeatureLayer featureLayer;
        private Color emptyColor;
        private Color shapeColor;
        private Color borderColor;
        private float borderWidth;

        /// <summary>
        ///  Creates a new MapLayout
        ///
        ///  The boundingbox is the area of world coordinate in which the user
        ///  is interested in drawing. The size is the area in pixel to draw
        ///  this bounding box. The size determines how the map will be placed
        ///  within the boundingbox. If the aspect ratio of the boundingbox and
        ///  the size differ, the map will be centered along the axis with
        ///  greater mismatch.
        /// </summary>
        /// <param name="boundingBox">The total bounding box of the map.</param>
        /// <param name="size">The current view size.</param>
        public MapLayout(BoundingBox boundingBox, SizeF size) : this(boundingBox, size, Color.Empty, Color.Empty, 1)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="MapLayout"/> class.</summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <param name="size">The size.</param>
        /// <param name="shapeColor">The fill color.</param>
        /// <param name="borderColor">The border color.</param>
        /// <param name="borderWidth">Width of the border.</param>
        public MapLayout(BoundingBox boundingBox, SizeF size, Color shapeColor, Color borderColor, float borderWidth)
        {
            this.boundingBox = boundingBox;
            this.size = size;
            this.shapeColor = shapeColor;
            this.borderColor = borderColor;
            this.borderWidth = borderWidth;

            // The world transform flips the y axis, because map y grows upward while pixel y grows
            // downward, and shifts the box's top-left corner (X.Low, Y.High) to the origin.
            this.worldTransform = new Matrix2D();
            this.worldTransform.Scale(Scale, -Scale);
            // XTranslate and YTranslate read worldTransform, so it must be built before the pixel
            // transform below.
            this.worldTransform.Translate(this.XWorldTranslate, this.YWorldTranslate);

            // The pixel transform is the world transform plus the centering offset for the axis
            // that has spare room.
            this.transform = new Matrix2D();
            this.transform.Translate(this.XTranslate, this.YTranslate);
            this.transform.Scale(Scale, -Scale);
            this.transform.Translate(this.XWorldTranslate, this.YWorldTranslate);

            // The inverse is computed once here, since every PixelPointToGeoPoint call uses it.
            this.inverseTransform = this.transform.Clone();
            this.inverseTransform.Invert();

            // Pixel (0,0) maps to the top-left of the view and (Width, Height) to the
            // bottom-right. Because y is flipped, lowerRight.Y is the smaller map y and
            // upperLeft.Y the larger.
            Point upperLeft = this.PixelPointToGeoPoint(new PointF(0.0f, 0.0f));
            Point lowerRight = this.PixelPointToGeoPoint(new PointF(size.Width, size.Height));

            // The view box can be larger than the data box along the centered axis, since it
            // covers the whole pixel area.
            this.viewBoundingBox = new BoundingBox(upperLeft.X, lowerRight.Y, lowerRight.X, upperLeft.Y);
        }

        /// <summary>
        /// Gets the bounding box of the map.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get
            {
                return this.boundingBox;
            }
        }

        /// <summary>
        /// Gets or sets the color used outside the polygons
        /// </summary>
        public Color EmptyColor
        {
            get { return this.emptyColor; }
            set { this.emptyColor = value; }
        }

        /// <summary>
        /// Gets the fill color.
        /// </summary>
        public Color ShapeColor
        {
            get
            {
                return this.shapeColor;
            }
        }

        /// <summary>
        /// Gets the border color.
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return this.borderColor;
            }
        }

        /// <summary>
        /// Gets the width of the border.
        /// </summary>
        public float BorderWidth
        {
            get
            {
                return this.borderWidth;
            }
        }

        /// <summary>
        /// Gets the bounding box of the view
        /// </summary>
        public BoundingBox ViewBoundingBox
        {
            get
            {
                return this.viewBoundingBox;
            }
        }

        /// <summary>
        /// Gets the bounding rectangle of the view relative to the view origin (0, 0)
        /// </summary>
        public RectangleF ViewBounds
        {
            get
            {
                var pixelMin = this.GeoPointToPixelPoint(new Point(this.ViewBoundingBox.X.Low, this.viewBoundingBox.Y.Low));
                var pixelMax = this.GeoPointToPixelPoint(new Point(this.ViewBoundingBox.X.High, this.viewBoundingBox.Y.High));
                // Min and Max are taken because the y flip puts the low geo y at the larger pixel
                // y.
                var minPoint = new PointF(Math.Min(pixelMin.X, pixelMax.X), Math.Min(pixelMin.Y, pixelMax.Y));
                var maxPoint = new PointF(Math.Max(pixelMin.X, pixelMax.X), Math.Max(pixelMin.Y, pixelMax.Y));
                var size = new SizeF(maxPoint.X - minPoint.X, maxPoint.Y - minPoint.Y);
                return new RectangleF(minPoint, size);
            }
        }

        /// <summary>
        /// Converts a Map point to a pixel point.
        /// </summary>
        /// <param name="point">An S.M.G.Point describing the point to convert.</param>
        /// <returns>A PointF describing the given point in the current coordinate system.</returns>
        public PointF GeoPointToPixelPoint(Point point)
        {
            double xDevice = 0;
            double yDevice = 0;
            this.transform.TransformPointD(point.X, point.Y, out xDevice, out yDevice);
            return new PointF((float)xDevice, (float)yDevice);
        }

        /// <summary>
        /// Converts a pixel point to a Map point.
        /// </summary>
        /// <param name="point">A PointF describing the point to convert.</param>
        /// <returns>An S.M.G.Point describing the given point in the current coordinate system.</returns>
        public Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point PixelPointToGeoPoint(PointF point)
        {
            double xWorld = 0;
            double yWorld = 0;
            this.inverseTransform.TransformPointD(point.X, point.Y, out xWorld, out yWorld);
            return new Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point(xWorld, yWorld);
        }

        /// <summary>
        /// The horisontal translation needed to ensure that the boundingbox is drawn at the upper left corner
        /// when using the world transformation.
        /// </summary>
        public double XWorldTranslate
        {
            get { return -this.boundingBox.X.Low; }
        }

        /// <summary>
        /// The vertical translation needed to ensure that the boundingbox is drawn at the upper left corner
        /// when using the world transformation.
        /// </summary>
        public double YWorldTranslate
        {
            get { return -this.boundingBox.Y.High; }
        }

        /// <summary>
        /// The horisontal translation needed to center the map. Only nonzero when mapASize.Width &gt; mapASize.Height.
        /// </summary>
        public double XTranslate
        {
            get
            {
                // This is the same expression Scale uses for the height ratio, so exact equality
                // holds when height limits the scale. The width then has room to spare and the map
                // is centered horizontally.
                double xRatio = (this.size.Height - 2.0) / boundingBox.Y.Width;
                if (xRatio == Scale) // Our width is constrained
                {
                    double xProjectedHighMax, yProjectedLowMin;
                    this.worldTransform.TransformPointD(boundingBox.X.High, boundingBox.Y.Low, out xProjectedHighMax, out yProjectedLowMin);
                    // Example: size 402x202 with a 100 by 100 box gives Scale 2. X.High projects
                    // to 200, so the offset is (402 - 200) / 2 = 101.
                    return ((double)this.size.Width - xProjectedHighMax) / 2.0;
                }
                else // The height is constrained, we need no translation
                    return 0;
            }
        }

        /// <summary>
        /// The vertical translation needed to center the map. Only nonzero when mapASize.Height &gt; mapASize.Width.
        /// </summary>
        public double YTranslate
        {
            get
            {
                // Matches the width ratio in Scale. When width limits the scale, the height has
                // room to spare and the map is centered vertically.
                double yRatio = (this.size.Width - 2.0) / boundingBox.X.Width;
                if (yRatio == Scale) // Our height is constrained
                {
                    double xProjectedHighMax, yProjectedLowMin;
                    this.worldTransform.TransformPointD(boundingBox.X.High, boundingBox.Y.Low, out xProjectedHighMax, out yProjectedLowMin);
					// yProjectedLowMin is the projected height of the box, because Y.Low lands at
					// the bottom after the flip.
					return ((double)this.size.Height - yProjectedLowMin) / 2.0;
                }
                else // The width is constrained, we need no translation
                    return 0; 
            }
        }

        /// <summary>
        /// The scale used to draw the map.
        /// </summary>
        public double Scale
        {
            get
            {
                // Two pixels are taken off each dimension before fitting. The smaller ratio is
                // used so the whole box fits while keeping its aspect ratio. A zero-width box
                // divides by zero and gives infinity.
                double xRatio = (this.size.Width - 2.0) / this.boundingBox.X.Width;
                double yRatio = (this.size.Height - 2.0) / this.boundingBox.Y.Width;
                return Math.Min(xRatio, yRatio);
            }
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public SizeF Size
        {
            get
            {
                return this.size;
            }
        }


        /// <summary>
        /// The featureLayer that this Layout is for (pure convenience)
        /// </summary>
        public FeatureLayer FeatureLayer
        {
            get { return this.featureLayer; }
            set { this.featureLayer = value; }
        }
    }
}
