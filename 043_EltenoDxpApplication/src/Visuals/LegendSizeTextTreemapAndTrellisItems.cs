/*
 * Defines several legend items: one for the size axis, shared text items for the description and
 * title, two treemap items and one for trellis axes. The size item runs the same chain for both
 * native drawing and client bundles: PerformSetup makes a size mapper, SetupTicks picks boundary
 * values from the axis range, and CreateItem turns each tick into an icon-and-label row. Native
 * rendering lays the rows out in a vertical box tree, draws a marker or 3D shape in each icon box,
 * and records label bounds in the view context. The text items measure and draw clipped text,
 * reserving the same optional section gap in both steps. The trellis item stacks a title and each
 * visible trellis axis, using one visibility test for sizing and drawing.
 */
using System;
using Shape = Elteno.Dxp.Application.Visuals.Components.Shape;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using ColorPalette = Elteno.Dxp.Framework.Drawing.ColorPalette;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a legend item that displays the value ranges of the size axis.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(1, 1)]
	public sealed class LegendSizeItem : LegendAxisItem, IClientRenderedLegendItem
	{
		/// <summary>
		/// Pairs a size-axis value with the comparison sign shown before it in the label, such as
		/// "≥" or "=".
		/// </summary>
		private class LabelTick
		{
			public LabelTick(double value, string text)
			{
				Value = value;
				Text = text;
			}
			
			public string Text { get; private set; }
			public double Value { get; private set; }
		}

		/// <summary>
		/// Holds what one legend row needs: the label text, the icon edge length in pixels and
		/// whether a 3D shape is drawn.
		/// </summary>
		private class MarkerSizeItem
		{
			private float markerSize;

			public bool Is3D { get; set; }
			public string Label { get; set; }

			public float MarkerSize
			{
				get
				{
					return markerSize;
				}

				// The clamp only applies when Is3D is already true, so Is3D must be assigned
				// before MarkerSize. The object initializer in CreateItem does this.
				set
				{
					// For 3D rows, sizes are kept within 5 to 80. For example, 2 becomes 5 and 120
					// becomes 80, while 2D sizes are stored unchanged.
					if (Is3D)
						value = Math.Max(5, Math.Min(80, value));

					markerSize = value;
				}
			}
		}

		/// <summary>
		/// Icon box for one size row. It sizes itself from the row's marker size and describes its
		/// icon to the client as an SVG path.
		/// </summary>
		private class SizeIconBox : Box {
			  
			public SizeIconBox(Box parent, MarkerSizeItem sizeItem, INodeContext context)
			  : base(ContainmentModel.Icon, parent)
			{
			  SizeItem = sizeItem;
			  Context = context;
			}

			public MarkerSizeItem SizeItem { get; }

			private INodeContext Context { get; }

			public override Size GetPreferredInnerSize(Size proposedInnerSize)
			{
			  // Rounds up so a fractional marker is not cut off. For example, a size of 12.3 gives
			  // a 13 by 13 inner box.
			  var preferredSize = (int) Math.Ceiling(SizeItem.MarkerSize);
			  return new Size(preferredSize,preferredSize);
			}

			protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
			{
				base.AppendToBundle(bundle, includeClasses);
				if (SizeItem.Is3D) {
					// Falls back to a cube when the context offers no Shape3D service, the same
					// default RenderIcon3D uses.
					Shape3D shape = Context.GetService<Shape3D>() ?? new Shape3D(Shape3DType.Cube);
					bundle["svg"] = string.Concat("Images/Legend/Shapes3D/", shape.Type, ".svg");
				} else {
					// Falls back to a square marker, matching the default in RenderIcon2D.
					MarkerShape markerShape = Context.GetService<MarkerShape>() ?? new MarkerShape(MarkerType.Square);
					bundle["svg"] = LegendShapeUtilities.GetMarkerUrl(markerShape.MarkerType);
				}
				// The client gets the neutral marker color, so size icons carry no category color.
				bundle["currentColor"] = Elteno.Dxp.Framework.Drawing.ColorPalette.NeutralMarkerColor.ToCssColor();
			}
		}

        internal LegendSizeItem(bool visible)
            : base(visible)
        {
        }

        private LegendSizeItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the title of the legend item.
        /// </summary>
        public override string Title
        {
            get { return Resources.DisplayName_Size; }
        }

        private SizeAxis SizeAxis
        {
            get
            {
                // Null if the base axis is not a SizeAxis. Every member that reads SizeAxis
                // assumes it is.
                return Axis as SizeAxis;
            }
        }

        internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
        {
            // The context's Details list holds the RenderedLabel entries that OnRender fills for
            // each row.
            return new LegendViewContext<RenderedLabel>(markerSizeState);
        }

        /// <summary>
        /// Rebuilds the whole row box tree to measure it, and OnRender builds it again, so both see
        /// the same ticks. The width is passed through unchanged, and only the height is computed.
        /// </summary>
        internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
        {
            int height = 0;
            // Exports add the axis and title height, matching the space RenderAxis takes from the
            // bounds in OnRender.
            if (purpose == RenderPurpose.Export)
                height += GetAxisAndTitleHeightForExports(graphics);
            
            VerticalSequenceContainerBox itemSectionBox = CreateSubItemSectionRender(viewContext, itemBox);
            // A null section means the size axis is disabled. Only the export header height is
            // then reported.
            if (itemSectionBox != null)
            {
                height += itemSectionBox.GetPreferredOuterSize(proposedSize).Height; 
            }
            return new Size(proposedSize.Width, height);
        }

        internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
        {
            // RenderAxis returns the remaining bounds, so the rows start below the axis text.
            if (purpose == RenderPurpose.Export)
                bounds = RenderAxis(graphics, bounds, itemBox);

            VerticalSequenceContainerBox itemSectionBox = CreateSubItemSectionRender(viewContext, itemBox);
            if (itemSectionBox == null)
                return;

            var labels = (viewContext as LegendViewContext<RenderedLabel>).Details;
            // Clears labels from any earlier render so the list only matches the rows drawn now.
            labels.Clear();
            Rectangle global = bounds;
            itemSectionBox.AssignPseudoClassesInSubtree();
            itemSectionBox.Position = new Point(bounds.Left, bounds.Top);
            // Global positioning lets every box report global bounds, which are stored in the
            // labels below.
            itemSectionBox.PositioningMethod = BoxPositioningMethod.Global;
            itemSectionBox.PerformLayout(global.Width, 10000);
            // The callback runs for each box in the subtree. It draws the box itself, then records
            // the label and icon bounds of each row and paints the icon inside each size icon box.
            itemSectionBox.DrawSubTree(graphics, (box, g) =>
            {
                box.DrawBox(g);
                if (box is IconTextBox iconTextBox)
                {
                    MarkerSizeItem item = (MarkerSizeItem)iconTextBox.Data;
                    labels.Add(new RenderedLabel(iconTextBox.TextBox.GetGlobalBounds(), iconTextBox.IconBox.GetGlobalBounds(), item.Label));
                }
                if (box is SizeIconBox sizeIconBox)
                {
                    Rectangle iconBounds = sizeIconBox.GetGlobalInnerBounds();
                    // Icons are drawn on the method's own graphics object rather than the
                    // callback's, using the icon box's inner bounds.
                    RenderIcon(graphics, sizeIconBox.SizeItem, iconBounds);
                }
            });
        }
        /// <summary>
        /// Builds one row with the icon first. Data keeps the MarkerSizeItem so OnRender can read
        /// the label back from the box.
        /// </summary>
        private IconTextBox CreateIconTextBox(MarkerSizeItem item, VerticalSequenceContainerBox parentBox)
        {
            return new IconTextBox(
            ContainmentModel.SubItem,
            parentBox,
            p => new SizeIconBox(p, item, Context),
            p => new TextValueBox(p, item.Label),
            IconTextBox.Layout.Icon
            )
            {
                Data = item
            };
        }

        /// <summary>
        /// Maps a tick value to a device size and label. The label is the sign, a space and the
        /// formatted value, for example "≥ 10".
        /// </summary>
        private MarkerSizeItem CreateItem(LegendViewContext viewContext, SizeAxis.SizeMapper mapper, LabelTick tick)
        {
            var value = tick.Value;
            float mappedValue = mapper.MapToDeviceValue(value);

            string fullName = tick.Text + " " + mapper.GetFormattedValue(value);

            bool is3D = false;
            float iconSize;
            // When the mapper works in pixels, the mapped value is used directly as the icon size
            // in a 2D row.
            if (mapper.SizeIsPixels)
            {
                iconSize = mappedValue;
            }
            else
            {
                is3D = true;

                // For 3D shapes, the mapped value can be thought as a size percentage of an 1800x1800 pixel icon. 
                // (3D shape rendering bounds is hardcoded to a 1.8x1.8 unit square)
                // 
                // Now take the mapped value, go from 1800 to actual plot height and scale down to 80 because no 
                // shape in 3D Scatter Plot can be larger than that.
                float plotHeight = viewContext.MarkerSizeState.PlotBounds.Height;
                // Example: a mapped value of 50 with a plot height of 360 gives 50 * 360 / 1800 =
                // 10. The int cast truncates, and the MarkerSize setter then clamps the result to
                // 5..80.
                iconSize = (int)(mappedValue * plotHeight / 1800.0f);
            }

            // Is3D comes before MarkerSize here so the 3D clamp in the setter applies.
            var item = new MarkerSizeItem() { Is3D = is3D, MarkerSize = iconSize, Label = fullName };
            return item;
        }

        /// <summary>
        /// Returns null when the size axis is disabled. Otherwise returns a section containing one
        /// group, with one row per tick in SetupTicks order.
        /// </summary>
        private VerticalSequenceContainerBox CreateSubItemSectionRender(LegendViewContext viewContext, Box itemBox)
        {
            var mapper = PerformSetup(viewContext);
            if (mapper == null)
                return null;

            var subItemSection = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, itemBox);
            var subItemGroup = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSection);
            subItemSection.AddChild(subItemGroup);

            var ticks = new List<LabelTick>();
            SetupTicks(ticks);

            foreach (var tick in ticks)
            {
                var sizeItem = CreateItem(viewContext, mapper, tick);
                var iconTextBox = CreateIconTextBox(sizeItem, subItemGroup);
                subItemGroup.AddChild(iconTextBox);
            }
            subItemSection.AssignPseudoClassesInSubtree();
            return subItemSection;
        }

        /// <summary>
        /// Client-side counterpart of CreateSubItemSectionRender. As an iterator, nothing runs
        /// until the result is enumerated, and it always yields exactly one group, which stays
        /// empty when the axis is disabled.
        /// </summary>
        IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(
            Box subItemSectionBox, 
            Func<CategoryKey, long> categoryKeyMapper,
            bool renderValues,
            bool renderAxisTrays,
            Action<DocumentNode, SequenceContainerBox> createAxisTray,
            LegendViewContext viewContext)
        {
            var subItemGroup = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSectionBox);

            var mapper = PerformSetup(viewContext);
            if (mapper != null)
            {
                var ticks = new List<LabelTick>();
                SetupTicks(ticks);

                var items = new List<Box>();

                var visualization = Context.GetAncestor<Visualization>();

                var subsets = GetInteractiveSubsetsAndSubsetLevel();
                IndexSet markedRows = null;
                var sizeAxis = (SizeAxis)Axis;
                var view = visualization.PlotDataModel.View;
                if (view != null)
                {
                    // Marked rows are read once and shared by every row's bundle. They stay null
                    // when the plot has no view.
                    markedRows = view.GetMarkedRows_DoNotUseForNewCode();
                }
                // All rows share one default category key, because size rows do not stand for
                // categories. The index-set and subset-name lambdas are handed over uncalled.
                var nullCategoryKey = new CategoryKey();
                foreach (var tick in ticks)
                {
                    var sizeItem = CreateItem(viewContext, mapper, tick);
                    var iconTextBox = CreateIconTextBox(sizeItem, subItemGroup);
                    var bundle = CreateBaseTagJsonBundle(
                            visualization,
                            sizeItem.Is3D ? "Size3D" : "Size",
                            nullCategoryKey,
                            () => GetViewIndexSetForCategoryKey(nullCategoryKey, sizeAxis.Name, visualization, -1),
                            () => GetSubsetNameForKey(nullCategoryKey, subsets.Item2),
                            subsets.Item1,
                            markedRows,
                            categoryKeyMapper);

                    // The flags describe a static row: it has an icon, but no color picker, no
                    // dimming and no interaction.
                    bundle["legendName"] = sizeItem.Label;
                    bundle["hasIcon"] = true;
                    bundle["colorpicker"] = false;
                    bundle["dimmed"] = false;
                    bundle["interactive"] = false;
                    iconTextBox.Tag = bundle;
                    items.Add(iconTextBox);
                }

                // Truncation to the legend's per-item limit runs before the rows are added, and
                // only when at least one row exists.
                if (items.Count >= 1)
                {
                    var maxValuesPerLegendItem = Context.GetAncestor<Visualization>().Legend.MaxValuesPerLegendItem;
                    TruncateSubItems(subItemGroup, items, maxValuesPerLegendItem);
                    subItemGroup.AddChildren(items);
                    subItemGroup.AssignPseudoClassesInSubtree();
                }
            }
            yield return subItemGroup;
        }

        /// <summary>
        /// Returns null when the size axis is disabled. Both the rendering and the client paths
        /// treat null as "no rows".
        /// </summary>
        private SizeAxis.SizeMapper PerformSetup(LegendViewContext viewContext)
        {            
            if (!SizeAxis.Enabled)
            {
                return null;
            }

            SizeAxis.SizeMapper mapper = SizeAxis.CreateSizeMapper(viewContext.MarkerSizeState);
            return mapper;
        }

        private void RenderIcon(SfGraphics graphics, MarkerSizeItem item, Rectangle iconBounds)
        {
            if (item.Is3D)
                RenderIcon3D(graphics, iconBounds);
            else
                RenderIcon2D(graphics, iconBounds);
        }

        /// <summary>
        /// Draws a single marker centered in the icon bounds, with a size equal to the bounds
        /// height, through a one-shape marker renderer.
        /// </summary>
        private void RenderIcon2D(SfGraphics graphics, Rectangle iconBounds)
        {
            MarkerShape markerShape = Context.GetService<MarkerShape>();
            if (markerShape == null)
            {
                markerShape = new MarkerShape(MarkerType.Square);
            }

            float markerSize = iconBounds.Height;

            using (var context = new RenderContext(graphics, false, iconBounds, null, RenderPurpose.Export))
            {
                // The single shape is index 0, which is the ShapeIndex the marker uses below.
                IList<Shape> shapes = ScatterLayer.MapMarkerShapesToShapes(new [] {markerShape}, markerSize);
                using (MarkerRenderer renderer = context.CreateMarkerRenderer(1, shapes, new RangeF(markerSize, markerSize)))
                {
                    var marker = new ScatterLayer.Marker(renderer, null)
                    {
                        X = (iconBounds.Left + iconBounds.Right) / 2,
                        Y = (iconBounds.Bottom + iconBounds.Top) / 2,
                        Size = markerSize,
                        Color = Elteno.Dxp.Framework.Drawing.ColorPalette.NeutralMarkerColor,
                        ShapeIndex = 0
                    };

                    marker.Draw(context);
                }
            }
        }

        private void RenderIcon3D(SfGraphics graphics, Rectangle bounds)
        {
            Shape3D shape = Context.GetService<Shape3D>();
            if (shape == null)
            {
                shape = new Shape3D(Shape3DType.Cube);
            }

            // Draws the context's 3D shape, or a cube if none is set, in the neutral marker color
            // filling the given bounds.
            Shape3DRenderer.Render(this, graphics, shape, Elteno.Dxp.Framework.Drawing.ColorPalette.NeutralMarkerColor, bounds);
        }

        /// <summary>
        /// Fills ticks from largest to smallest, clamping the active range to the numeric range of
        /// the row data.
        /// </summary>
        private void SetupTicks(List<LabelTick> ticks)
        {
            // Each clamp uses the row data's numeric range, so a tick never goes below its low or
            // above its high.
            var maxRange = SizeAxis.Continuous.RowMapper.NumericRange;
            Range range = SizeAxis.Continuous.ActiveRange;

            if (SizeAxis.ScaleType == ContinuousScaleType.IntervalScale)
            {
                // A single-value interval gets just one "=" tick instead of two equal ones.
                if (range.Low == range.High)
                {
                    ticks.Add(new LabelTick(Math.Max(maxRange.Low, range.Low), "="));
                }
                else
                {
                    ticks.Add(new LabelTick(Math.Max(maxRange.Low, range.Low), "≤"));
                    ticks.Add(new LabelTick(Math.Min(maxRange.High, range.High), "≥"));
                }
            }
            else
            {
                // Other scales always include a zero tick. A low tick is added only for a negative
                // range start, and a high tick only for a positive end. For example, -5..10 gives
                // ≤ -5, = 0, ≥ 10, and 3..10 gives = 0 and ≥ 10.
                if (range.Low < 0)
                {
                    ticks.Add(new LabelTick(Math.Max(maxRange.Low, range.Low), "≤"));
                }

                ticks.Add(new LabelTick(0, "="));

                if (range.High > 0)
                {
                    ticks.Add(new LabelTick(Math.Min(maxRange.High, range.High), "≥"));
                }
            }

            // Reversing puts the largest value first. For example, an interval of 2..8 is listed
            // as "≥ 8" and then "≤ 2".
            ticks.Reverse();
        }
    }

    /// <summary>
    /// Represents a legend item that displays any text content of the visualization.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public abstract class LegendTextItem : LegendItem
    {
        /// <summary>
        /// Gets the text that should appear in the legend item.
        /// </summary>
        public abstract string Text
        {
            [ApiVersion("2.0")]
            get;
        }

        internal LegendTextItem(bool visible)
            : base(visible)
        {   
        }

        /// <exclude/>
        protected LegendTextItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {   
        }

        /// <exclude/>
        [SuppressMessage("Microsoft.Performance", "CA1804")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// The size comes from measuring the clipped text at the proposed width, plus padding and
        /// the optional section gap.
        /// </summary>
        internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
        {
            return ComputeGetPreferredSizeHeader(this, graphics, proposedSize, IsNewSection);
        }

        internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
        {
            bool isNewSection = IsNewSection;
            string text = Text;

            SfFont font = GetFontInternal();
            if (isNewSection)
            {
                // The gap is one and a half font heights. For example, a font height of 14 gives
                // 14 * 3 / 2 = 21 pixels, the same amount that ComputeGetPreferredSizeHeader adds.
                int sectionGap = GetFontHeight(graphics) * 3 / 2;

                int newTop = bounds.Y + sectionGap;
                int newHeight = bounds.Height - sectionGap;

                // The gap only applies if some height remains. Otherwise the text is drawn in the
                // original bounds.
                if (newHeight > 0)
                {
                    bounds.Height = newHeight;
                    bounds.Y = newTop;
                }
            }

            using (var sf = new SfStringFormat())
            {
                using (var foreBrush = new SfSolidBrush(itemBox.Color.ToColor()))
                {
                    // Drawing uses the same clipped string that was measured, so the layout fits
                    // the drawn text.
                    graphics.DrawString(ClipStringForDisplay(text), font, foreBrush, bounds, sf);
                }
            }
        }

        internal override object OnPick(LegendViewContext viewContext, Point point)
        {
            // A pick anywhere on the item returns a zero-sized rectangle at the pick point with
            // the full, unclipped text.
            return new RenderedLabel(new Rectangle(point, Size.Empty), Text);
        }

        /// <summary>
        /// Text over 1000 characters keeps its first 1000 and gets "..." added, giving 1003
        /// characters.
        /// </summary>
        private static string ClipStringForDisplay(string value)
        {
            if (value.Length > 1000)
            {
                return value.Substring(0, 1000) + "...";
            }

            return value;
        }

        private static Size ComputeGetPreferredSizeHeader(LegendTextItem legendTextItem, SfGraphics graphics, Size proposedSize, bool isNewSection)
        {
            string text = legendTextItem.Text;

            SfFont font = legendTextItem.GetFontInternal();
            Size preferredSize = Size.Round(graphics.MeasureString(ClipStringForDisplay(text), font, proposedSize.Width));

            // Sometimes there are rounding errors calculating virtual pixels which end up 
            // being one pixel too short. Taking an extra pixel is a defensive approach 
            // that is better than truncating text.
            preferredSize.Width++;
            // The extra 4 pixels of height pad the measured text, and the width gets one extra
            // pixel to cover rounding.
            preferredSize.Height += 4;

            // The section gap formula matches the one in OnRender, so the reserved height matches
            // the space the text is drawn into.
            if (isNewSection)
            {
                preferredSize.Height += legendTextItem.GetFontHeight(graphics) * 3 / 2;
            }

            return preferredSize;
        }

        internal override bool GetHasContentCore()
        {
            string text = Text;
            // Null or empty text counts as no content.
            return !string.IsNullOrEmpty(text);
        }
    }

	/// <summary>
	/// Represents a legend item that displays the visualization description (not the title). 
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class LegendDescriptionItem : LegendTextItem
	{
		internal LegendDescriptionItem(bool visible)
			: base(visible)
		{            
		}

		/// <inheritdoc />
		/// <remarks>Gets the value of the <see cref="Elteno.Dxp.Application.Visuals.Visualization.Description"/> Property.</remarks> 
		public override string Text
		{
			[ApiVersion("2.0")]
			get
			{
				// Read whenever it is requested, so the item always shows the current description.
				Visualization visualization = Context.GetAncestor<Visualization>();
				return visualization.Description;
			}
		}

		/// <inheritdoc />
		public override string Title
		{
			[ApiVersion("2.0")]
			get
			{
				return Resources.LegendDescriptionTitle;
			}
		}

        private LegendDescriptionItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Ties content changes to the visualization's Description property. Without an ancestor
        /// visualization, the trigger never fires.
        /// </summary>
        internal override Trigger GetHasContentTriggerCore()
        {
            Visualization visualization = Context.GetAncestor<Visualization>();
            if (visualization == null)
            {
                return Trigger.NeverTrigger;
            }
            // The property named here has to be the one the Text getter reads, or the legend would
            // not update when it changes.
            return Trigger.CreatePropertyTrigger(visualization, Visualization.PropertyNames.Description);
        }
	}

    /// <summary>
    /// Represents a legend item that displays the title text of the visualization.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public sealed class LegendTitleItem : LegendTextItem
    {
        internal LegendTitleItem(bool visible)
            : base(visible)
        {
        }
        
        /// <summary>
        /// Gets the value of the <see cref="P:Elteno.Dxp.Application.Visuals.VisualContent.Title" /> property. This is the  
        /// visible title text of the parent <see cref="T:Elteno.Dxp.Application.Visuals.Visualization" />.
        /// </summary>
        public override string Text
        {
            [ApiVersion("2.0")]
            get
            {
                // Read whenever it is requested, so the item always shows the current
                // visualization title.
                Visualization visualization = Context.GetAncestor<Visualization>();
                return visualization.Title;
            }
        }

        /// <inheritdoc/>
        public override string Title
        {
            [ApiVersion("2.0")]
            get
            {
                return Resources.LegendTitleItemTitle;
            }
        }

        private LegendTitleItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Ties content changes to the Title property that the Text getter reads. Without an
        /// ancestor visualization, the trigger never fires.
        /// </summary>
        internal override Trigger GetHasContentTriggerCore()
        {
            Visualization visualization = Context.GetAncestor<Visualization>();
            if (visualization == null)
            {
                return Trigger.NeverTrigger;
            }
            return Trigger.CreatePropertyTrigger(visualization, VisualContent.PropertyNames.Title);
        }
    }

    /// <summary>
    /// Represents a legend item that displays the hierarchy axis in a treemap visualization.
    /// </summary>
    [Serializable]
    [ApiVersion("3.0.0")]
    [PersistenceVersion(5, 0)]
    public sealed class LegendTreemapHierarchyItem : LegendAxisItem
    {
        [NonSerialized]
        private const int margin = 4;

        [DoNotUseOutsideAssembly]
        internal LegendTreemapHierarchyItem(bool visible)
            : base(visible)
        {
        }

        /// <inheritdoc/>
        public override string Title
        {
            get
            {
                // Only the title is defined here, and all other behavior comes from the axis item
                // base.
                return Resources.TreemapLegendHierarchyTitle;
            }
        }

        private LegendTreemapHierarchyItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Represents a legend item that displays the size axis in a treemap visualization.
    /// </summary>
    [Serializable]
    [ApiVersion("3.0.0")]
    [PersistenceVersion(5, 0)]
    public sealed class LegendTreemapSizeItem : LegendAxisItem
    {
        [NonSerialized]
        private const int margin = 4;

        internal LegendTreemapSizeItem(bool visible)
            : base(visible)
        {
        }

        /// <inheritdoc/>
        public override string Title
        {
            get 
            {
                // Only the title is defined here, and all other behavior comes from the axis item
                // base.
                return Resources.TreemapLegendSizeByTitle;
            }
        }

        private LegendTreemapSizeItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Represents a legend item that displays the axes of a trellis visualization.
    /// </summary>
    [Serializable]
    [ApiVersion("7.0.0")]
    [PersistenceVersion(18, 0)]
    public sealed class LegendTrellisItem : LegendItem
	{
		[DoNotUseOutsideAssembly]
		internal LegendTrellisItem(bool visible)
			: base(visible)
		{
		}
		
        private LegendTrellisItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <inheritdoc/>
        public override string Title
        {
            get { return Resources.LegendTrellisItemTitle; }
        }

        /// <summary>
        /// Fires when the trellis mode changes or when the plot expression of any Axis in the
        /// trellis subtree changes. These are the two inputs to GetHasContentCore and to layout.
        /// </summary>
        internal override Trigger GetAppearanceTrigger()
        {
            Trellis trellis = Context.GetAncestor<Trellis>();

            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(trellis, Trellis.PropertyNames.TrellisMode),
                Trigger.CreateSubTreeTrigger(trellis, typeof(Axis), Axis.PropertyNames.PlotExpression));
        }

        internal override bool GetHasContentCore()
        {
            Trellis trellis = Context.GetAncestor<Trellis>();

			// In rows/columns mode, any one of the row, column or page axes makes the item
			// non-empty. In other modes, only the panel axis counts.
			if (trellis.TrellisMode == TrellisMode.RowsColumns)
				return IsVisible(trellis.RowAxis) || IsVisible(trellis.ColumnAxis) || IsVisible(trellis.PageAxis);

			return IsVisible(trellis.PanelAxis);
		}

        internal override Trigger GetHasContentTriggerCore()
        {
            // Content depends on the same mode and expressions as appearance, so the same trigger
            // is reused.
            return GetAppearanceTrigger();
        }

        /// <summary>
        /// An axis counts as visible when its expression is non-empty or invalid, so an invalid
        /// expression still takes up legend space.
        /// </summary>
        private static bool IsVisible(TrellisAxis trellisAxis)
        {
            PlotExpressionParsed plotExpression = trellisAxis.PlotExpression;
            return !plotExpression.IsEmpty || !plotExpression.IsValid;
        }

        internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
        {
            // An item without content reports zero height but keeps the proposed width.
            if (!HasContent)
            {
                return new Size(proposedSize.Width, 0);
            }

            int height = 0;
            if (ShowTitle)
            {
                height += GetTitleHeight(graphics);
            }

            // The closure adds to the local height and skips axes that fail IsVisible, using the
            // same filter OnRender uses.
            Action<TrellisAxis> addAxisHeight = axis =>
            {
                if (!IsVisible(axis))
                {
                    return;
                }

                height += GetAxisHeight(axis, graphics);
            };

            // Axes are added in the same order and under the same mode test as in OnRender and
            // GetHasContentCore, so the measured height matches what is drawn.
            Trellis trellis = Context.GetAncestor<Trellis>();
            if (trellis.TrellisMode == TrellisMode.RowsColumns)
            {
                addAxisHeight(trellis.RowAxis);
                addAxisHeight(trellis.ColumnAxis);
                addAxisHeight(trellis.PageAxis);
            }
            else
            {
                addAxisHeight(trellis.PanelAxis);
            }

            return new Size(proposedSize.Width, height);
        }

        internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
        {
            DataTable dataTable = Context.GetService<VisualizationData>().DataTableReference;

            SfFont font = GetFontInternal();
            using (var textBrush = new SfSolidBrush(itemBox.Color.ToColor()))
            {
                // yOffset is the top of the next block. RenderTitle and each RenderAxis call draw
                // at it and return the position below what they drew.
                int yOffset = bounds.Top;
                if (ShowTitle)
                {
                    yOffset = RenderTitle(graphics, bounds, font, textBrush, yOffset);
                }

                Action<TrellisAxis> renderAxis = axis =>
                {
                    if (!IsVisible(axis))
                    {
                        return;
                    }

                    // Passes a null third argument and the full bounds, with only yOffset moving
                    // down from one axis to the next.
                    yOffset = LegendItem.RenderAxis(axis, dataTable, null, graphics, font, textBrush, bounds, yOffset);
                };
                Trellis trellis = Context.GetAncestor<Trellis>();
                // Same mode split and axis order as OnGetPreferredSize, so drawing follows the
                // measured height.
                if (trellis.TrellisMode == TrellisMode.RowsColumns)
                {
                    renderAxis(trellis.RowAxis);
                    renderAxis(trellis.ColumnAxis);
                    renderAxis(trellis.PageAxis);
                }
                else
                {
                    renderAxis(trellis.PanelAxis);
                }
            }
        }
    }
}
