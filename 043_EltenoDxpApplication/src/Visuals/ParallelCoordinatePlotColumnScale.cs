/*
 * Provides the horizontal, bottom-aligned axis for one column of a parallel coordinate plot, kept
 * as an undoable, serializable document node. Its settings live in undoable properties; the
 * constructor creates them and the serialization constructor restores the same set under the same
 * property names that GetObjectData writes. Each page render starts in BeginRender, which clears
 * the cached tick list and renderable scale in the view context and starts an empty rendered-label
 * list. RenderGridlines and RenderPanelAttachment then both go through PickContinuousScale, which
 * builds the tick list once per page and caches it for the other caller. Clicking a rendered label
 * toggles the plot's active column, and dragging a resize handle writes the new breadth back into
 * Span.
 */
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using System.Drawing;
using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A column axis scale for a <see cref="ParallelCoordinatePlotColumn"/>.
    /// </summary>
    [ApiVersion(ApiVersions.V2_0)]
    [Serializable]
    [PersistenceVersion(15, 0)]
    public sealed class ParallelCoordinatePlotColumnScale : DocumentNode, IScale, IFormattingHost,
        IPlot2dPanelMapperProvider, IPlot2dPageArea, IPlot2dResizeableArea
    {
        /// <summary>
        /// The Parallel Coordinate Plot column scale property names.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The orientation of the labels in the scale.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName LabelOrientation = CreatePropertyName("LabelOrientation");

            /// <summary>
            /// Whether to show labels or not.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName ShowLabels = CreatePropertyName("ShowLabels");

            /// <summary>
            /// The maximum number of ticks that will be shown in the scale.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName MaximumNumberOfTicks = CreatePropertyName("MaximumNumberOfTicks");

            /// <summary>
            /// The font.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName Font = new FontPropertyName("Font", FontCategory.ScaleLabels);

            /// <summary>
            /// Whether to show gridlines or not
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName ShowGridlines = CreatePropertyName("ShowGridlines");

            /// <summary>
            /// Whether to reverse the scale or not.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName Reverse = CreatePropertyName("Reverse");

            /// <summary>
            /// Whether to show the column or not.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName Visible = CreatePropertyName("Visible");

            /// <summary>
            /// The span (i.e. breadth) of the scale.
            /// </summary>
            [ApiVersion(ApiVersions.V2_0)]
            public static readonly PropertyName Span = CreatePropertyName("Span");
        }

        /// <summary>
        /// Holds the key under which the read-only name is persisted; it is not exposed through the
        /// public PropertyNames.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Name = CreatePropertyName("Name");
        }

        /// <summary>
        /// Returned through IScale.TickMarkSize.
        /// </summary>
        private const float tickMarkSize = 4f;
        /// <summary>
        /// Inclusive or not, these are the bounds passed to the range check in the
        /// MaximumNumberOfTicks setter; the constructor's default value does not go through that
        /// check.
        /// </summary>
        private const int MinNumberOfTicks = 2;
        private const int MaxNumberOfTicks = 1000;

        private readonly UndoableProperty<bool> visible;
        private readonly UndoableProperty<float> span;
        private readonly UndoableProperty<LabelOrientation> labelOrientation;
        private readonly UndoableProperty<bool> labels;
        private readonly UndoableProperty<int> maximumNumberOfTicks;
        private readonly UndoableProperty<bool> gridlines;
        private readonly UndoableProperty<bool> reverse;
        /// <summary>
        /// Set only by the two constructors and written back on serialization; no member of this
        /// class reads it otherwise.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Internal constructor.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ParallelCoordinatePlotColumnScale(string name)
        {
            CreateProperty(PropertyNames.Visible, out visible, true);
            // -1 is the "automatic" marker: GetAvailableSpanRange substitutes the preferred span
            // measured from the labels when Span is -1.
            CreateProperty(PropertyNames.Span, out span, -1);
            CreateProperty(PropertyNames.LabelOrientation, out labelOrientation, LabelOrientation.Horizontal);
            CreateProperty(PropertyNames.ShowLabels, out labels, true);
            CreateProperty(PropertyNames.MaximumNumberOfTicks, out maximumNumberOfTicks, ScaleBase.DefaultScaleMaximumNumberOfTicks);
            CreateProperty(PropertyNames.ShowGridlines, out gridlines, true);
            CreateProperty(PropertyNames.Reverse, out reverse, false);
            this.name = name;
        }

        #region public members

        /// <summary>
        /// Gets or sets the orientation of the labels in the scale.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public LabelOrientation LabelOrientation
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return labelOrientation.Value; }

            [ApiVersion(ApiVersions.V2_0)]
            set { labelOrientation.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether to show labels or not.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public bool ShowLabels
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return labels.Value; }

            [ApiVersion(ApiVersions.V2_0)]
            set { labels.Value = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of ticks that will be shown in the scale.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public int MaximumNumberOfTicks
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return maximumNumberOfTicks.Value; }

            [ApiVersion(ApiVersions.V2_0)]
            set
            {
                // The check runs before the assignment, so an out-of-range value throws and leaves
                // the stored tick count unchanged.
                Robustness.ValidateArgumentRange("value", MinNumberOfTicks, MaxNumberOfTicks, value);
                maximumNumberOfTicks.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the font of the scale.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use FontMetadata instead.")]
        public Font Font
        {
            // Both accessors go through FontInternal, so this reads and writes the same Font
            // property as FontMetadata.
            [ApiVersion(ApiVersions.V2_0)]
            get { return FontInternal.ConvertToSystemDrawing(); }

            [ApiVersion(ApiVersions.V2_0)]
            set { FontInternal = value.ConvertToSfFont(); }
        }

        /// <summary>
        /// Gets or sets the font of the labels.
        /// </summary>
        public FontMetadata FontMetadata
        {
            [ApiVersion(ApiVersions.Version1250)]
            get { return FontPropertyNameExtensions.GetFontInfo(this, PropertyNames.Font, ContainmentModel.VisualContent).ToMetadata(); }

            [ApiVersion(ApiVersions.Version1250)]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                FontInfo = value.ToFontInfo();
            }
        }

        SfFont IScale.Font
        {
            get { return FontInternal; }
        }

        internal SfFont FontInternal
        {
            // Round-trips through FontMetadata, so it yields the same font FontMetadata reports,
            // as a cached font object.
            get { return FontMetadata.ToFontInfo().ToCachedFont(); }

            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                FontInfo = new FontInfo(value);
            }
        }

        internal FontInfo? FontInfo
        {
            // The Font key is a FontPropertyName, and the cast is needed for the nullable property
            // accessors; Font, FontMetadata and FontInternal all end up reading or writing this
            // property.
            get { return GetNullableProperty<FontInfo>((FontPropertyName)PropertyNames.Font); }
            set { SetNullableProperty((FontPropertyName)PropertyNames.Font, value); }
        }

        /// <summary>
        /// Gets or sets whether to show gridlines or not
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public bool ShowGridlines
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return gridlines.Value; }

            [ApiVersion(ApiVersions.V2_0)]
            set { gridlines.Value = value; }
        }

        #endregion

        #region IScale Members

        ScaleModel IScale.Model
        {
            // Always Automatic; the value is forwarded to GetRenderableScale in
            // PickContinuousScale.
            get { return ScaleModel.Automatic; }
        }


        float IScale.TickMarkSize
        {
            get { return tickMarkSize; }
        }

        FontInfo? IScale.FontInfo
        {
            get { return FontInfo; }
        }


        /// <summary>
        /// Gets or sets whether to reverse the scale or not.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public bool Reverse
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return reverse.Value; }

            [ApiVersion(ApiVersions.V2_0)]
            set { reverse.Value = value; }
        }

        bool IScale.IsHorizontal
        {
            // Fixed true, matching the bottom alignment; this flag is passed to GetRenderableScale
            // as the orientation.
            get { return true; }
        }

        bool IScale.ParallelLabels
        {
            // Labels count as parallel to the axis only for horizontal orientation; any other
            // orientation yields false.
            get { return labelOrientation.Value == LabelOrientation.Horizontal; }
        }

        private static Alignment Alignment
        {
            get { return Alignment.Bottom; }
        }

        Alignment IScale.Alignment
        {
            get { return Alignment; }
        }

        ScaleLabelLayout IScale.LabelLayoutInternal
        {
            // Tick layout is driven by MaximumNumberOfTicks rather than by another layout mode.
            get { return ScaleLabelLayout.MaximumNumberOfTicks; }
        }

        bool IPlot2dArea.SupportsPlotInteraction
        {
            get { return true; }
        }

        bool IPlot2dArea.SupportsAxisMarking
        {
            // Axis marking is not supported, which matches the empty Mark method below.
            get { return false; }
        }
        #endregion

        #region IPlot2dArea Members

        /// <summary>
        /// Gets or sets whether to show the column or not.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public bool Visible
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return visible.Value; }

            [ApiVersion(ApiVersions.V2_0)]
            set { visible.Value = value; }
        }

        Alignment IPlot2dArea.Alignment
        {
            get { return Alignment; }
        }

        /// <summary>
        /// Gets the span (i.e. breadth).
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public float Span
        {
            [ApiVersion(ApiVersions.V2_0)]
            get { return span.Value; }
            // Storing -1 puts the span back into automatic mode (see GetAvailableSpanRange).
            [ApiVersion(ApiVersions.V2_0)]
            set { span.Value = value; }
        }

        float IPlot2dArea.GetPreferredSpan(RenderContext ctx)
        {
            // The scale font is applied for the whole measurement, so the preferred span is
            // computed from label sizes in that font; it is released when the using block ends.
            using (ctx.UseFont(FontInternal))
                return ContinuousTickList.GetPreferredSpan(ctx, this);
        }

        void IPlot2dPageArea.BeginRender(int pageIndex, Plot2dViewContext viewContext)
        {
            // Resets the per-page caches so PickContinuousScale recomputes once for this page, and
            // gives RenderPanelAttachment a fresh list to add to; without that list, AddRange
            // there would have nothing to append to.
            viewContext.Items.SetTickList(this, null);
            viewContext.Items.SetRenderableScale(this, null);
            viewContext.Items.SetRenderedLabels(this, new System.Collections.Generic.List<RenderedLabel>());
        }

        Styles.Box IPlot2dArea.CreateBox(Styles.Box parent)
        {
            // The box uses the ScaleArea containment model, as opposed to the VisualContent model
            // used for the font.
            return new Styles.Box(ContainmentModel.ScaleArea, parent);
        }

        void IPlot2dArea.EndRender()
        {
        }

        /// <summary>
        /// Zooming, marking, activation and end-of-render need no work for this scale, so their
        /// bodies are empty.
        /// </summary>
        void IPlot2dArea.ZoomAroundPoint(
            IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx,
            RectangleF area, PointF p, double zoomFactor)
        {
        }

        void IPlot2dArea.Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext)
        {
        }

        void IPlot2dArea.Pick(
            Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo,
            RectangleF area, DataView2 plotView, Plot2dViewContext viewContext)
        {
            // Holds only labels recorded during this page's render, so after a render with
            // ShowLabels off nothing here can be clicked.
            var labels = viewContext.Items.GetRenderedLabels(this);
            if (labels != null)
            {
                // The click handler is bound to the node resolved through a DocumentNodeHandle's
                // LiveNode rather than directly to this instance.
                ParallelCoordinatePlotColumnScale instance = new DocumentNodeHandle<ParallelCoordinatePlotColumnScale>(this).LiveNode;
                foreach (var label in labels)
                {
                    // The first label whose bounds contain the pointer wins, and the method
                    // returns right after setting that button as the result.
                    if (label.Bounds.Contains(pickInfo.Position))
                    {
                        Plot2dButton button = new Plot2dButton(label);
                        button.Click += instance.renderedLabel_Click;
                        // The label text is the key that renderedLabel_Click matches against
                        // column names.
                        button.Tag = label.Label;
                        pickInfo.SetResult(button);
                        return;
                    }
                }
            }

            // Reached when no label is hit or no label list exists; the scale itself becomes the
            // pick result.
            pickInfo.SetResult(this);
        }

        internal ResizeHandle GetResizeHandle(RangeF range, float currentWidth)
        {
            // Uses the same live-node lookup as Pick, so the OnResize callback writes Span on the
            // resolved node.
            ParallelCoordinatePlotColumnScale instance = new DocumentNodeHandle<ParallelCoordinatePlotColumnScale>(this).LiveNode;
            return new ResizeHandle(instance, currentWidth, Alignment, instance.OnResize, range);
        }

        internal RangeF GetAvailableSpanRange(Plot2dLayout layout, RenderContext ctx)
        {
            Size size = layout.RemainingSizeUntilAutoHide;
            // Example: remaining height 50 and Span -1 with a preferred span of 30 gives the range
            // 1 to 80; with Span 40 it gives 1 to 90.
            float span = Span == -1 ? ((IPlot2dArea)this).GetPreferredSpan(ctx) : Span;

            return new RangeF(1, size.Height + span);
        }

        private void renderedLabel_Click(object sender, System.EventArgs e)
        {
            // The Tag set in Pick carries the label text; the cast throws if the sender is not a
            // Plot2dButton.
            string name = (string)((Plot2dButton)sender).Tag;

            foreach (var column in Plot.Columns)
            {
                if (column.Name == name)
                {
                    // This toggles the selection: clicking the label of the already-active column
                    // clears it, and any other matching column becomes active. If no column name
                    // matches, nothing changes.
                    Plot.Columns.ActivePlotColumnReference = Equals(column, Plot.Columns.ActivePlotColumnReference) ? null : column;
                    break;
                }
            }
        }

        void IPlot2dArea.Activate(RenderContext ctx, PointF point)
        {
        }

        void IPlot2dPanelMapperProvider.RenderGridlines(
            RenderContext ctx, DeviceMapper deviceMapper, DrawArea drawArea, Plot2dViewContext viewContext)
        {
            // With gridlines off, this path does not build the tick list; RenderPanelAttachment
            // still builds it on its own call.
            if (!gridlines.Value)
                return;

            // Whichever of this method and RenderPanelAttachment runs first on a page builds the
            // tick list; the second reuses the cached one.
            PickContinuousScale(ctx, deviceMapper, GetRowMapper(), drawArea, viewContext);
            ContinuousTickList tickList = viewContext.Items.GetTickList(this);
            if (tickList != null)
                tickList.RenderGridlines(ctx, deviceMapper, drawArea.OuterBounds, true);
        }

        INumericRowMapper IPlot2dPanelMapperProvider.RowMapper
        {
            get
            {
                // With no IRowMapperProvider service in the context, the mapper is null.
                var rowMapperProvider = base.Context.GetService<IRowMapperProvider>();
                if (rowMapperProvider == null)
                    return null;

                return rowMapperProvider.GetRowMapper(this);
            }
        }

        private DiscreteValueRowMapper GetRowMapper()
        {
            INumericRowMapper rowMapper = ((IPlot2dPanelMapperProvider)this).RowMapper;
            // A null mapper also fails this type test, so a missing provider surfaces here as
            // InvalidOperationException.
            if (!(rowMapper is DiscreteValueRowMapper))
                throw new InvalidOperationException("The row mapper that is provided has to be a DiscreteValueRowMapper.");

            return rowMapper as DiscreteValueRowMapper;
        }

        private void PickContinuousScale(
            RenderContext ctx, DeviceMapper deviceMapper, INumericRowMapper rowMapper,
            DrawArea drawArea, Plot2dViewContext viewContext)
        {
            // Per-page cache: once BeginRender has cleared the entry, only the first call builds
            // the tick list, and later calls return at once.
            if (viewContext.Items.GetTickList(this) != null || rowMapper == null)
                return;

            // Both the tick list and the renderable scale derived from it are stored, so later
            // renderers and MarkActiveLabel read the same ticks.
            ContinuousTickList tickList = ContinuousScaleBenchmark.GetBestTicklist(ctx, rowMapper, deviceMapper, this, drawArea);
            viewContext.Items.SetTickList(this, tickList);

            IScale scale = this;
            ContinuousTickList.RenderableScale renderableScale = tickList.GetRenderableScale(
                ctx, rowMapper as INumericValueFormatter, deviceMapper, scale,
                scale.IsHorizontal, scale.Model, scale.ParallelLabels, CategoryKey.Empty, drawArea);
            viewContext.Items.SetRenderableScale(this, renderableScale);
        }

        DeviceMapper IPlot2dPanelMapperProvider.CreateDeviceMapper(RenderContext ctx, RangeF deviceRange)
        {
            Robustness.ValidateArgumentNotNull("ctx", ctx);

            // Maps the row mapper's numeric range onto the device range. Example: device range 0
            // to 200 with Reverse set becomes 200 to 0, so the lowest data value is drawn at 200.
            Data.Range range = GetRowMapper().NumericRange;
            if (Reverse)
                deviceRange = new RangeF(deviceRange.High, deviceRange.Low);

            return new DeviceMapper(range, deviceRange);
        }
        #endregion

        #region Serialization Ctor

        ParallelCoordinatePlotColumnScale(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The order and names mirror GetObjectData; the font has no backing field and is
            // restored straight into the property store.
            DeserializeProperty(info, context, PropertyNames.Visible, out visible);
            DeserializeProperty(info, context, PropertyNames.Span, out span);
            DeserializeProperty(info, context, PropertyNames.LabelOrientation, out labelOrientation);
            DeserializeProperty(info, context, PropertyNames.ShowLabels, out labels);
            DeserializeProperty(info, context, PropertyNames.MaximumNumberOfTicks, out maximumNumberOfTicks);
            // Restores the font under its FontPropertyName; there is no backing field for it.
            DeserializeProperty(info, context, (FontPropertyName)PropertyNames.Font);
            DeserializeProperty(info, context, PropertyNames.ShowGridlines, out gridlines);
            DeserializeProperty(info, context, PropertyNames.Reverse, out reverse);
            // The name is restored under the private key, matching SerializeReadOnlyProperty in
            // GetObjectData.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, out name);

            // The returned version is not used here.
            GetPersistedVersion(info, context, typeof(ParallelCoordinatePlotColumnScale));
        }

        #endregion

        #region ISerializable members

        /// @copydoc DocumentNode.GetObjectData
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, then each property under the same key the serialization
            // constructor reads back.
            base.GetObjectData(info, context);

            SerializeProperty(info, context, visible);
            SerializeProperty(info, context, span);
            SerializeProperty(info, context, labelOrientation);
            SerializeProperty(info, context, labels);
            SerializeProperty(info, context, maximumNumberOfTicks);
            // The font is written by property name; there is no field for it.
            SerializeProperty(info, context, (FontPropertyName)PropertyNames.Font);
            SerializeProperty(info, context, gridlines);
            SerializeProperty(info, context, reverse);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, name);
        }

        #endregion

        #region Support members

        private void OnResize(ResizeHandle resizeHandle, Size size)
        {
            // For a horizontal handle the change comes from the height, because the scale's
            // breadth runs vertically.
            int targetSize = resizeHandle.IsHorizontal ? size.Height : size.Width;

            //Depending on the alignment the visualization area should shrink or grow in different directions, we compensate with the negation
            targetSize = -targetSize;
            // Example: original width 40 and a drag of 10 give target -10, so Span becomes 30,
            // clamped into the range built by GetAvailableSpanRange.
            Span = resizeHandle.AvailableSpanRange.Clamp(resizeHandle.OriginalWidth + targetSize);
        }

        private void MarkActiveLabel(Plot2dViewContext viewContext)
        {
            // With no active column, marks from earlier are left untouched.
            var active = Plot.Columns.ActivePlotColumnReference;
            if (active == null)
                return;
            // Assumes the renderable scale is cached; the only caller runs this after checking it
            // is not null.
            var rs = viewContext.Items.GetRenderableScale(this);
            for (int i = 0; i < rs.Ticks.Count; i++)
            {
                // Only a tick whose label text equals the active column's name is marked; every
                // other tick is explicitly unmarked.
                rs.Ticks[i].Marked = rs.Ticks[i].Tick.Label == active.Name;
            }
        }

        float IPlot2dArea.AutoHidePriority
        {
            get
            {
                // A fixed priority handed to the layout's auto-hide logic.
                return 150;
            }
        }

        void IPlot2dPageArea.RenderPanelBackground(RenderContext ctx, Plot2dPanel panel) { }

        void IPlot2dPageArea.RenderPanelAttachment(
            RenderContext ctx, System.Collections.Generic.IList<Plot2dPanel> panelList, DrawArea drawArea,
            DeviceMapper deviceMapper, DataView2 plotView, Plot2dViewContext viewContext)
        {
            // A hidden column draws no scale line, ticks or labels, so its rendered-label list
            // stays empty and Pick falls back to the scale itself.
            if (!visible.Value)
                return;

            // Uses the first panel's bounds, so the panel list must hold at least one panel.
            ScaleBase.RenderScaleLine(ctx, panelList[0].OuterBounds, drawArea, Alignment);

            var origBounds = drawArea.OuterBounds;
            // The clip is widened by one unit on each side so ticks that fall exactly on the left
            // or right edge are not cut off.
            var boundsExtended = new RectangleF(origBounds.Left - 1, origBounds.Top, origBounds.Width + 2, origBounds.Height);

            //Render the ticks and labels with clipping
            using (ctx.UseClip(boundsExtended, true))
            {
                PickContinuousScale(ctx, deviceMapper, GetRowMapper(), drawArea, viewContext);
                ContinuousTickList.RenderableScale rs = viewContext.Items.GetRenderableScale(this);
                if (rs != null)
                {
                    var box = drawArea.Box;
                    // Label visibility is read from this scale's own ShowLabels. Rendered labels
                    // are only recorded when they are shown, so Pick finds nothing to click when
                    // they are hidden.
                    if (ShowLabels)
                    {
                        MarkActiveLabel(viewContext);
                        // The list appended to here was created in BeginRender; it is what Pick
                        // searches for label hits.
                        viewContext.Items.GetRenderedLabels(this).AddRange(
                            rs.RenderScale(ctx, box, deviceMapper, origBounds.Location));
                    }
                    else
                        rs.RenderScale(ctx, box, deviceMapper, origBounds.Location);
                }
            }
        }

        void IPlot2dPageArea.RenderHighlight(
            RenderContext ctx, System.Collections.Generic.IList<Plot2dPanel> panelList,
            DrawArea drawArea, DeviceMapper deviceMapper, Plot2dViewContext viewContext) { }

        void IPlot2dPageArea.RenderFullAttachment(
            RenderContext ctx, DrawArea[] panelDrawAreas,
            RectangleF firstExtension, RectangleF secondExtension) { }

        Formatting IFormattingHost.Formatting
        {
            // A new, empty Formatting is returned on every call, for both current and default
            // formatting.
            get { return new Formatting(); }
        }

        Formatting IFormattingHost.DefaultFormatting
        {
            get { return new Formatting(); }
        }

        string IFormattingHost.GetName(CategoryKey key)
        {
            // A null key yields an empty name rather than an exception.
            return key == null ? string.Empty : key.ToString();
        }

        private ParallelCoordinatePlot Plot
        {
            get
            {
                // Looked up from the document context on every access; used by renderedLabel_Click
                // and MarkActiveLabel.
                return base.Context.GetAncestor<ParallelCoordinatePlot>();
            }
        }

        string IPlot2dResizeableArea.Id
        {
            // A constant identifier that does not vary per instance.
            get { return "PcpScale"; }
        }

        ResizeHandle IPlot2dResizeableArea.CreateResizeHandle(Plot2dLayout layout, RenderContext ctx, RectangleF area)
        {
            RangeF range = GetAvailableSpanRange(layout, ctx);
            // The area's height is passed as the current width, because this horizontal,
            // bottom-aligned scale grows vertically.
            return GetResizeHandle(range, area.Height);
        }
        #endregion
    }
}
