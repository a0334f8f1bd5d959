/*
 * Shows an image as the background of a map chart, placed in data coordinates, and maps between
 * data values, image pixels and screen points. When an image layer's XRange or YRange changes, a
 * handler rebuilds the undoable view rectangle through SetViewArea and CreateViewArea. Layout
 * turns that view, or the filtered data range when auto zoom is on, into a background-to-screen
 * matrix and a destination rectangle. Both are stored in the view context's Items, where Render,
 * TryMapValues, TryMapPoint and GetExtendedBounds read them, so Layout must run first for a given
 * view context. AutoConfigure picks numeric columns for the axes and then sets default image
 * position ranges from the data.
 */
using System;
using Point = Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// The Image background node.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class ImageBackground : DocumentNode, IMapLayer, IZoomBackground
    {
        /// <summary>
        /// Contains changeable property names associated with the <see cref="ImageBackground"/> node.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            #pragma warning disable 1591
            protected PropertyNames()
            {
            }

            /// <summary>
            /// These names key the two undoable properties in serialization, and ImageLayer also
            /// keys the change trigger on the image layer's ranges.
            /// </summary>
            public static readonly PropertyName ViewRect = CreatePropertyName("ViewRect");
            public static readonly PropertyName ImageLayer = CreatePropertyName("ImageLayer");
            #pragma warning restore 1591
        }

        #region Constructors

        /// <summary>
        /// Reads back the same two properties that GetObjectData writes, after the base constructor
        /// has restored the base node's data.
        /// </summary>
        private ImageBackground(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.ImageLayer, out imageLayer);
            DeserializeProperty(info, context, PropertyNames.ViewRect, out viewRect);
        }

        /// <summary>
        /// Called by deserialization to fill out this object by deserializing the data to an existing
        /// object instance.
        /// </summary>
        /// <param name="info">Serialized data</param>
        /// <param name="context">Describes source and destination of the given serialized stream</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, matching the deserialization constructor, which lets the
            // base read its data before this node's properties.
            base.GetObjectData(info, context);

            SerializeProperty(info, context, imageLayer);
            SerializeProperty(info, context, viewRect);
        }

        internal ImageBackground()
        {
            // No image layer at first, so IsActive is false and XRange and YRange return
            // Range.InvalidRange until one is assigned.
            CreateProperty(PropertyNames.ImageLayer, out imageLayer, null);
            // Init as invalid Range as default, this dis-enables rendering (to rendering core as being inactive/hidden)
            // and draw with a message "The Range low and high limits can not be in an invalid range"
            CreateProperty(PropertyNames.ViewRect, out viewRect,
                new BoundingBox(Range.InvalidRange, Range.InvalidRange));
        }

        #endregion

        #region Other methods and properties

        /// <inheritdoc />
        public ScaleAxis XAxis
        {
            get
            {
                // The axes are not owned by this node; they belong to the scatter layer of the
                // nearest ancestor MapChart, and the result is null when there is no such
                // ancestor.
                MapChart map = Context.GetAncestor<MapChart>();
                return map == null ? null : map.ScatterLayer.XAxis;
            }
        }

        /// <inheritdoc />
        public ScaleAxis YAxis
        {
            get
            {
                MapChart map = Context.GetAncestor<MapChart>();
                return map == null ? null : map.ScatterLayer.YAxis;
            }
        }

        /// <summary>
        /// Gets or sets the currently set image layer.
        /// </summary>
        public ImageLayer ImageLayer
        {
            get { return imageLayer.Value; }
            set
            {
                imageLayer.Value = value;
            }
        }

        /// <summary>
        /// Ensures that the map chart contains axes configuration. This method is mainly intended
        /// for use by Elteno clients at the time when adding a map chart to a document, at which
        /// time axis mode and plot expressions may need to be configured. If the document nodes
        /// have been assigned a data context prior to this method being called, the plot expressions
        /// may be configured to refer to the current data table reference of the visualization data
        /// instance provided by the visualization content node.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void AutoConfigure()
        {
            // Choosing columns, setting both axes and positioning the image all happen in one
            // transaction.
            Transactions.ExecuteTransaction(() =>
            {
                DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;

                // Reference equality means a column counts as already chosen only if it is the
                // same object; the set is passed to the second search together with the column
                // picked for X.
                HashSet<DataColumn> columnSet =
                    new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

                DataColumn xColumn = ColumnCategories.FindNumericColumn(dataTable, columnSet, null);
                if (xColumn != null)
                {
                    // Used aliasing to avoid using list
                    columnSet.Add(xColumn);
                    XAxis.AxisMode = AxisMode.Continuous;
                    XAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(xColumn.QualifiedName);
                }

                DataColumn yColumn = ColumnCategories.FindNumericColumn(dataTable, columnSet, null);
                if (yColumn != null)
                {
                    columnSet.Add(yColumn);
                    YAxis.AxisMode = AxisMode.Continuous;
                    YAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(yColumn.QualifiedName);
                }
                else if (xColumn != null)
                {
                    // Set default to same column as X
                    YAxis.AxisMode = AxisMode.Continuous;
                    YAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(xColumn.QualifiedName);
                }
                
                // Runs after the axes are set, since default position ranges are computed from
                // their plot expressions.
                SetDefaultPositionRanges();
            });
        }

        /// <summary>
        /// Assigns reasonable default X- and Y-ranges for image positioning if no such ranges have been
        /// set explicitly.
        /// </summary>
        public void SetDefaultPositionRanges()
        {
            // Does nothing without an image layer or when the layer's position settings are
            // locked.
            if (ImageLayer != null && !ImageLayer.LockPositionSettings)
            {
                Transactions.ExecuteTransaction((Executor)(() =>
                {
                    List<Range> list = GetDefaultPositionRanges();
                    // The list has exactly two entries only when both axis columns resolved to
                    // data; an empty list leaves the layer's ranges and the view unchanged.
                    if (list.Count == 2)
                    {
                        Range range1 = list[0];
                        Range range2 = list[1];

                        ImageLayer.XRange = range1;
                        ImageLayer.YRange = range2;
                        // The view rectangle is reset to cover the whole newly positioned image.
                        SetViewArea(range1.Low, range1.High, range2.Low, range2.High);
                    }
                }));
            }
        }

        internal List<Range> GetDefaultPositionRanges()
        {
            List<Range> ranges = new List<Range>();
            double sizeMargin = 0;
            // Considering the use of Tiled Markers
            MapChart map = Context.GetAncestor<MapChart>();
            if (map != null && map.ScatterLayer.IsTiledMarkersOn)
            {
                // With tiled markers, each range is widened by half a unit on both sides; for
                // example, data X from 0 to 10 becomes -0.5 to 10.5.
                sizeMargin = 0.5;
            }
            
            // get the Data table from the visualization data
            DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;

            // Check the ranges of variables.
            if (dataTable != null && ImageLayer != null
                && XAxis.PlotExpression.IsEmpty == false && YAxis.PlotExpression.IsEmpty == false)
            {
                // Only the first column of the first axis expression is used, and it is looked up
                // in the table by its unqualified name.
                string nameX = XAxis.PlotExpression.AxisExpressions[0].FirstColumnNameQualified.Name;
                string nameY = YAxis.PlotExpression.AxisExpressions[0].FirstColumnNameQualified.Name;

                if (dataTable.Columns.Contains(nameX) && dataTable.Columns.Contains(nameY))
                {
                    DataColumnValues selectedColumnX = dataTable.Columns[nameX].Values;
                    DataColumnValues selectedColumnY = dataTable.Columns[nameY].Values;
                    // Both columns need valid rows; otherwise no ranges are added.
                    if (selectedColumnX.HasValidRows && selectedColumnY.HasValidRows)
                    {
                        Range xRange = selectedColumnX.FindNumericRange();
                        xRange = new Range(xRange.Low - sizeMargin, xRange.High + sizeMargin);
                        Range yRange = selectedColumnY.FindNumericRange();
                        yRange = new Range(yRange.Low - sizeMargin, yRange.High + sizeMargin);

                        ranges.Add(xRange);
                        ranges.Add(yRange);
                    }
                }
            }

            return ranges;
        }

        #endregion

        #region Internal methods and properties

        private BoundingBox ViewRect
        {
            get { return viewRect.Value; }
            set { viewRect.Value = value; }
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Fires whenever XRange or YRange of an ImageLayer anywhere in this node's subtree
            // changes, so the view follows the image position.
            eventManager.AddEventHandler(
            InternalEventExecutionMode.ExecuteInCurrentView,
            ImageLayerChanged,
            Trigger.CreateSubTreeTrigger(this, typeof(ImageLayer), ImageLayer.PropertyNames.XRange, ImageLayer.PropertyNames.YRange));
        }

        private void ImageLayerChanged(DocumentNode node, PropertyName changedProperty)
        {
            // Invalid ranges are ignored, and the previous view rectangle is kept.
            if (ImageLayer != null && ImageLayer.XRange.IsValidRange && ImageLayer.YRange.IsValidRange)
            {
                SetViewArea(ImageLayer.XRange.Low,
                            ImageLayer.XRange.High,
                            ImageLayer.YRange.Low,
                            ImageLayer.YRange.High);
            }
        }

        /// <summary>
        /// Builds a view box from the requested limits, widening any axis narrower than one image
        /// pixel to exactly one pixel around its midpoint. For example, an XRange 100 units wide on
        /// a 200 pixel image gives 0.5 units per pixel, so a request of 10 to 10.2 becomes 9.85 to
        /// 10.35. Returns null when there is no image layer or its ranges are invalid.
        /// </summary>
        private BoundingBox CreateViewArea(double filterXMin, double filterXMax, double filterYMin, double filterYMax)
        {
            if (ImageLayer != null && ImageLayer.XRange.IsValidRange && ImageLayer.YRange.IsValidRange)
            {
                // Data units covered by one image pixel on each axis.
                double xPixSize = ImageLayer.XRange.Width / ImageLayer.Size.Width;
                double yPixSize = ImageLayer.YRange.Width / ImageLayer.Size.Height;
                Range xRange;
                if (filterXMax - filterXMin < xPixSize)
                {
                    double xcenter = filterXMin + (filterXMax - filterXMin) / 2.0;
                    xRange = new Range(xcenter - xPixSize / 2.0, xcenter + xPixSize / 2.0);
                }
                else
                {
                    xRange = new Range(filterXMin, filterXMax);
                }
                Range yRange;
                if (filterYMax - filterYMin < yPixSize)
                {
                    double ycenter = filterYMin + (filterYMax - filterYMin) / 2.0;
                    yRange = new Range(ycenter - yPixSize / 2.0, ycenter + yPixSize / 2.0);
                }
                else
                {
                    yRange = new Range(filterYMin, filterYMax);
                }

                return new BoundingBox(xRange, yRange);
            }

            return null;
        }

        private void SetViewArea(double filterXMin, double filterXMax, double filterYMin, double filterYMax)
        {
            BoundingBox view = CreateViewArea(filterXMin, filterXMax, filterYMin, filterYMax);
            // A null view leaves the stored rectangle untouched, so invalid image ranges never
            // clear the view.
            if (view != null)
            {
                ViewRect = view;
            }
        }

        #endregion

        #region IZoomBackground Members

        /// <summary>
        /// The getter returns the stored view; the setter keeps the current Y limits and goes
        /// through CreateViewArea, so the one-pixel minimum applies to zooming too.
        /// </summary>
        public Range XZoom
        {
            get
            {
                return ViewRect.X;
            }
            set
            {
                SetViewArea(value.Low, value.High, ViewRect.Y.Low, ViewRect.Y.High);
            }
        }

        public Range YZoom
        {
            get
            {
                return ViewRect.Y;
            }
            set
            {
                SetViewArea(ViewRect.X.Low, ViewRect.X.High, value.Low, value.High);
            }
        }

        /// <summary>
        /// The full extent of the image in data units, as opposed to the zoomed view in XZoom.
        /// </summary>
        public Range XRange
        {
            get
            {
                return ImageLayer == null ? Range.InvalidRange : ImageLayer.XRange;
            }
        }

        public Range YRange
        {
            get
            {
                return ImageLayer == null ? Range.InvalidRange : ImageLayer.YRange;
            }
        }

        /// <summary>
        /// Converts a screen point to data coordinates by undoing both transforms in reverse order:
        /// first the inverse of background-to-screen, then the inverse of the image layer's matrix.
        /// Clones are inverted, leaving the cached matrix and the layer's matrix as they were. The
        /// result is returned as true without any bounds check.
        /// </summary>
        public bool TryMapPoint(Plot2dViewContext viewContext, PointF screenPoint, out Point geoPoint)
        {
            Matrix2D imageToBackground = ImageLayer.Matrix.Clone();
            Matrix2D backgroundToScreen = GetBackgroundToScreenMatrix(viewContext).Clone();

            imageToBackground.Invert();
            backgroundToScreen.Invert();

            double screenX;
            double screenY;

            backgroundToScreen.TransformPointD(screenPoint.X, screenPoint.Y, out screenX, out screenY);
            imageToBackground.TransformPointD(screenX, screenY, out screenX, out screenY);

            geoPoint = new Point(screenX, screenY);
            return true;
        }

        /// <summary>
        /// Uses the background-to-screen matrix cached in the view context, which Layout builds.
        /// </summary>
        internal static PointF MapImageToScreen(PointF imagePoint, Plot2dViewContext viewContext)
        {
            Matrix2D imageToScreen = GetBackgroundToScreenMatrix(viewContext);

            return imageToScreen.TransformPointF(imagePoint);
        }

        void IMapLayer.Init(Plot2dViewContext viewContext)
        {
            // Copies the axis columns into the current map render context, where
            // TryGetInputCursors looks for them.
            MapChartRenderContext map = viewContext.Items.MapRenderContext;
            map.XColumn = XAxis.Column;
            map.YColumn = YAxis.Column;
        }

        internal static RectangleF GetExtendedBounds(Plot2dViewContext viewContext, RectangleF bounds)
        {
            // The destination rectangle is relative to the panel, so it is moved to the panel's
            // location and grown by one unit on each side; this lets points on the image edge
            // still count as inside.
            RectangleF r = viewContext.Items.MapRenderContext.DestinationRectangle;
            r.Offset(bounds.Location);
            r.Inflate(1, 1);
            return r;
        }

        void ILayer.Layout(Plot2dViewContext viewContext, RenderContext ctx, SizeF size)
        {
            MapChartRenderContext map = new MapChartRenderContext();

            BoundingBox view = new BoundingBox(XZoom, YZoom);

            // With auto zoom on, the view follows the numeric range of the rows the axes currently
            // map, instead of the stored zoom.
            IAutoZoomService autoZoomService = Context.GetService<IAutoZoomService>();
            if (autoZoomService != null && autoZoomService.AutoZoom)
            {
                Range filterXRange = Range.InvalidRange;
                Range filterYRange = Range.InvalidRange;

                // The cast fails when an axis's Continuous is not an IContinuousAxis; the ranges
                // then stay invalid and the stored zoom is used.
                try
                {
                    filterXRange = ((IContinuousAxis)XAxis.Continuous).RowMapper.NumericRange;
                    filterYRange = ((IContinuousAxis)YAxis.Continuous).RowMapper.NumericRange;
                }
                catch (InvalidCastException)
                {
                    //This happens if scatterPlot is empty. Just let the exception slide.
                }

                if (filterXRange.IsValidRange && filterYRange.IsValidRange)
                {
                    // A new view is built only when the filtered range differs from the current
                    // zoom on at least one axis.
                    if (filterXRange != XZoom || filterYRange != YZoom)
                    {
                        view = CreateViewArea(filterXRange.Low, filterXRange.High, filterYRange.Low, filterYRange.High);
                    }
                }
            }

            float destH = size.Height; float destW = size.Width;

            // The part of the image that covers the view; Render later uses it as the source
            // rectangle.
            RectangleF newImgPartBounds = this.ImageLayer.GetCoveringRect(view);
            viewContext.Items.NewImagePartBounds = newImgPartBounds;

            float tileAspect = (size.Width / size.Height);
            float imageSliceAspect = (newImgPartBounds.Width / newImgPartBounds.Height);

            // Fits the image slice into the layout size while keeping its aspect ratio, and
            // centers it. For example, a 400 by 200 size (aspect 2) with a 300 by 300 slice
            // (aspect 1) gives a 200 by 200 destination at left 100, top 0.
            if (imageSliceAspect >= tileAspect)
                destH = destW / imageSliceAspect;
            else
                destW = destH * imageSliceAspect;

            float leftPos = (size.Width - destW) / 2.0f;
            float topPos = (size.Height - destH) / 2.0f;

            Matrix2D backgroundToScreen = GetBackgroundToScreenMatrix(viewContext);
            // The matrix is cached in the view context and reused, so it is reset before each
            // layout rebuilds it from offset, scale and slice origin.
            backgroundToScreen.Reset();
            backgroundToScreen.Translate(leftPos, topPos);
            backgroundToScreen.Scale(destW / newImgPartBounds.Width, destH / newImgPartBounds.Height);
            backgroundToScreen.Translate(-newImgPartBounds.X, -newImgPartBounds.Y); 
            // Get the pixel location
            var topLeft = this.ImageLayer.TransformPoint(view.X.Low, view.Y.Low);
            var bottomRight = this.ImageLayer.TransformPoint(view.X.High, view.Y.High);
            
            // Get the pixel locations in the screen
            topLeft = backgroundToScreen.TransformPointF(topLeft.X, topLeft.Y);
            bottomRight = backgroundToScreen.TransformPointF(bottomRight.X, bottomRight.Y);
            // The top is taken from bottomRight.Y and the height is topLeft.Y minus bottomRight.Y;
            // this is positive when larger data Y values land at smaller screen Y.
            map.DestinationRectangle = new RectangleF(topLeft.X, bottomRight.Y, bottomRight.X - topLeft.X, topLeft.Y - bottomRight.Y);

            // Replaces the render context for this view; Render, TryMapValues and
            // GetExtendedBounds read it.
            viewContext.Items.MapRenderContext = map;
        }

        void ILayer.Render(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
            MapChartRenderContext map = viewContext.Items.MapRenderContext;
            // Draws nothing when Layout has not stored a render context or its destination has NaN
            // coordinates.
            if (map == null || float.IsNaN(map.DestinationRectangle.X) || float.IsNaN(map.DestinationRectangle.Y) || float.IsNaN(map.DestinationRectangle.Width) || float.IsNaN(map.DestinationRectangle.Height))
            {
                return;
            }

            System.Drawing.RectangleF destRectBase = map.DestinationRectangle;
            // The destination is stored relative to the panel, so it is moved to the panel's inner
            // bounds before drawing.
            destRectBase.Offset(panel.InnerBounds.Location);

            RectangleF? srcRect = viewContext.Items.NewImagePartBounds;
            // The image contents are opened and decoded on every render, and the decoded image is
            // disposed right after drawing.
            using (var stream = this.ImageLayer.OpenImageContents())
            {
                if (SfImage.TryCreateFromStream(stream, out var image, out var exception))
                {
                    using (image)
                    {
                        // When Layout stored no slice bounds, Rectangle.Empty is passed as the
                        // source rectangle.
                        ctx.DrawImage(image, destRectBase, srcRect ?? Rectangle.Empty);
                    }

                    return;
                }

                // On a decoding failure, the exception message is drawn in the panel instead of
                // the image.
                Maps.ImageLayer.DrawErrorMessage(ctx, exception.Message, panel.InnerBounds, viewContext.ContainerBox);
            }
        }

        /// <summary>
        /// A background image has no highlighted rows to draw.
        /// </summary>
        void ILayer.RenderHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlight)
        {
        }

        /// <summary>
        /// A background image draws no labels.
        /// </summary>
        void ILayer.RenderLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
        }

        bool ILayer.IsActive
        {
            get
            {
                // Active only with an image layer whose X and Y ranges are both valid, the same
                // test used before building a view area.
                return ImageLayer != null && ImageLayer.XRange.IsValidRange && ImageLayer.YRange.IsValidRange;
            }
        }

        [DoNotUseOutsideAssembly]
        internal static Matrix2D GetBackgroundToScreenMatrix(Plot2dViewContext viewContext)
        {
            // Created on first use and stored in the view context, so Layout, TryMapValues,
            // TryMapPoint and MapImageToScreen share one matrix per view.
            Matrix2D existingMatrix = viewContext.Items.BackgroundToScreenMatrix;
            if (existingMatrix != null)
            {
                return existingMatrix;
            }
            Matrix2D matrix = new Matrix2D();
            viewContext.Items.BackgroundToScreenMatrix = matrix;
            return matrix;
        }

        bool IMapLayer.TryGetInputCursors(Plot2dViewContext viewContext, DataRowCursorBuilder cursorBuilder, out ExpressionCursor<double> x, out ExpressionCursor<double> y)
        {
            MapChartRenderContext map = viewContext.Items.MapRenderContext;
            // Without a render context or with either axis column missing, no cursors are made and
            // false is returned.
            if (map == null || map.XColumn == null || map.YColumn == null)
            {
                x = null;
                y = null;
                return false;
            }

            x = cursorBuilder.CreateNumeric(map.XColumn);
            y = cursorBuilder.CreateNumeric(map.YColumn);
            return true;
        }

        bool IMapLayer.TryMapValues(
            RectangleF bounds,
            MapLayout mapLayout,
            Plot2dViewContext viewContext,
            bool keepPrecision,
            double xVal,
            double yVal,
            out float x,
            out float y)
        {
            // Maps a data value to image pixels, then to the screen, then offsets it by the panel
            // bounds, the same offset GetExtendedBounds applies.
            PointF imgPointLocation = ImageLayer.TransformPoint(xVal, yVal);
            PointF screenPoint = GetBackgroundToScreenMatrix(viewContext).TransformPointF(imgPointLocation.X, imgPointLocation.Y);
            screenPoint.X += bounds.X;
            screenPoint.Y += bounds.Y;
            // Points outside the image's extended destination rectangle are rejected, and both
            // outputs are set to zero.
            if (!GetExtendedBounds(viewContext, bounds).Contains(screenPoint))
            {
                x = 0;
                y = 0;
                return false;
            }

            if (keepPrecision)
            {
                x = screenPoint.X;
                y = screenPoint.Y;
            }
            else
            {
                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                x = (float)Math.Round(screenPoint.X);
                y = (float)Math.Round(screenPoint.Y);
            }

            return true;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Both properties are kept as undoable properties, so changes to the image layer and the
        /// view rectangle take part in undo and are serialized under their property names.
        /// </summary>
        private readonly UndoableProperty<ImageLayer> imageLayer;
        private readonly UndoableProperty<BoundingBox> viewRect;
        #endregion
    }
}
