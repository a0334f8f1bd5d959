/*
 * Builds the legend entries for a 3D shape axis: one icon-and-text box per visible shape, or a
 * single "all values" entry when the axis yields no shape mapper. The explicit GetSubItemGroups is
 * the shared source: CreateSubItemSection wraps its groups for sizing and rendering, and each
 * entry carries a JSON tag for client-side interaction. On export, the axis and title are sized
 * and drawn above the entries. OnRender draws the shapes with the neutral marker colour and
 * records each drawn label in the view context, which OnCreateLegendViewContext creates with the
 * type RenderedLabel that RenderDetails later casts to.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines a legend for a 3D shape axis.
	/// </summary>
	[Serializable]
	[ApiVersion("2.2.0")]
	[PersistenceVersion(4, 0)]
    public sealed class LegendShape3DItem : LegendAxisItem, IClientRenderedLegendItem
    {
		/// <summary>
		/// Don't use this constructor. Visualizations create their own instances.
		/// </summary>
		[DoNotUseOutsideAssembly]
        internal LegendShape3DItem()
            : base(true)
        {
        }

        /// <summary>
        /// Serialization constructor; all restored state is handled by the base class.
        /// </summary>
        LegendShape3DItem(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Gets a value indicating whether the legend item can be shown horizontally when display style is <see cref="LegendAxisItemDisplayStyle.SliderBox"/>.
		/// </summary>
		public override bool CanBeHorizontal
		{
			// Always true, so a slider box display may lay this item out horizontally.
			[ApiVersion("12.0.0")]
			get { return true; }
		}

        /// <summary>
        /// RenderDetails casts the context back to LegendViewContext&lt;RenderedLabel&gt;, so
        /// returning any other context type would make that cast throw.
        /// </summary>
        internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
        {
            return new LegendViewContext<RenderedLabel>(markerSizeState);
        }

        /// <summary>
        /// Width passes through unchanged; height is the export-only axis and title height plus the
        /// sub-item section height. For example, an export with a 30 px axis area and a 90 px
        /// section gives a height of 120. With no sub-item section, the height is 0 on screen.
        /// </summary>
        internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
        {
            int h = 0;
            if (purpose == RenderPurpose.Export)
            {
                h = GetAxisAndTitleHeightForExports(graphics);
            }

            var subItemBox = CreateSubItemSection(itemBox);
            if (subItemBox != null)
            {
                h += subItemBox.GetPreferredOuterSize(proposedSize).Height;
            }

            return new Size(proposedSize.Width, h);
        }

        /// <summary>
        /// Returns null when GetSubItemGroups yields nothing, for instance when Axis is null, so
        /// callers must check for null before sizing or drawing.
        /// </summary>
        internal VerticalSequenceContainerBox CreateSubItemSection(Box itemBox)
        {
            var subItemBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, itemBox);
            // GetSubItemGroups is an iterator, so none of its work runs until ToList enumerates it
            // here. Passing a null mapper, tray callback and view context means identifiers fall
            // back to -1.
            var groupBoxes = ((IClientRenderedLegendItem)this).GetSubItemGroups(subItemBox, null, true, true, null, null).ToList();

            if (groupBoxes.Count == 0)
            {
                return null;
            }

            subItemBox.AddChildren(groupBoxes);
            subItemBox.AssignPseudoClassesInSubtree();
            return subItemBox;
        }

        /// <summary>
        /// Yields at most one group; no group when Axis is null or when no shape boxes end up in
        /// it.
        /// </summary>
        IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper, bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext)
        {
            var subItemGroupBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSectionBox);

            // A null Axis passes through this cast, but an axis of any other type throws.
            var axis = (ShapeAxis3D)Axis;

            var visualization = Context.GetAncestor<Visualization>();

            // Marked rows stay null unless both an axis and a plot data view exist; the tags are
            // built with that null value.
            var markedRows = default(IndexSet);
            if (axis != null)
            {
                var view = visualization.PlotDataModel.View;
                if (view != null)
                {
                    markedRows = view.GetMarkedRows_DoNotUseForNewCode();
                }
            }

            if (renderValues && axis != null)
            {
                var mapper = axis.CreateShapeMapper();

                var shapeBoxes = default(List<Box>);
                var maxValuesPerLegendItem = visualization.Legend.MaxValuesPerLegendItem;

                if (mapper != null)
                {
                    // Keeps at most one box more than the limit. For example, with a limit of 10
                    // and 25 visible shapes, 11 boxes are built before TruncateSubItems receives
                    // the list and the limit.
                    shapeBoxes = mapper.GetVisibleShapes().Take(maxValuesPerLegendItem + 1).Select(s =>
                    {
                        var box = new IconTextBox(ContainmentModel.SubItem, subItemGroupBox,
                            p => new Shape3DIconBox(p, s.shape, RenderIconAsBase64),
                            p => new TextValueBox(p, s.text), IconTextBox.Layout.Icon)
                        {
                            SizeIconByText = true,
                            Data = s
                        };

                        return (Box)box;
                    }).ToList();
                }
                else
                {
                    // With no mapper, a single entry stands for every value: it uses the empty
                    // key, the axis default shape and the "all values" text. Unlike mapped
                    // entries, it does not size its icon by its text.
                    var shapeInfo = new Shape3DInfo()
                    {
                        key = CategoryKey.Empty,
                        shape = axis.DefaultShape,
                        text = Resources.LegendAllValuesText
                    };

                    var box = new IconTextBox(ContainmentModel.SubItem, subItemGroupBox,
                         p => new Shape3DIconBox(p, shapeInfo.shape, RenderIconAsBase64),
                         p => new TextValueBox(p, shapeInfo.text), IconTextBox.Layout.Icon)
                    {
                        Data = shapeInfo
                    };

                    shapeBoxes = new List<Box>();
                    shapeBoxes.Add(box);
                }

                // Computed once, outside the loop, so every tag reuses the same subsets and subset
                // level.
                var subsetsAndSubsetLevel = this.GetInteractiveSubsetsAndSubsetLevel();

                foreach (var b in shapeBoxes)
                {
                    var shapeinfo = ((Shape3DInfo)b.Data);

                    // The view index set and the subset name are supplied as lambdas, leaving the
                    // bundle builder to decide whether to evaluate them.
                    var tag = CreateBaseTagJsonBundle(visualization,
                         "Shape3D",
                         shapeinfo.key,
                         () => LegendAxisItem.GetViewIndexSetForCategoryKey(shapeinfo.key, axis.Name, visualization, -1),
                         () => LegendAxisItem.GetSubsetNameForKey(shapeinfo.key, subsetsAndSubsetLevel.Item2),
                         subsetsAndSubsetLevel.Item1, markedRows, categoryKeyMapper);

                    tag["currentvalue"] = Localization.FormatInvariant("rgb(255,255,255)|{0}|{1}", (int)shapeinfo.shape.Type, Localization.FormatInvariant("Images/Legend/Shapes3D/{0}.svg", shapeinfo.shape.Type));
                    // Only the empty key, which the single "all values" entry uses, is marked as
                    // "other"; every other entry gets a null role.
                    tag["role"] = shapeinfo.key.IsEmpty ? "other" : null;
                    // Falls back to -1 when no category key mapper is supplied, as in
                    // CreateSubItemSection.
                    tag["identifier"] = categoryKeyMapper?.Invoke(shapeinfo.key) ?? -1L;
                    b.Tag = tag;
                }

                TruncateSubItems(subItemGroupBox, shapeBoxes, maxValuesPerLegendItem);

                subItemGroupBox.AddChildren(shapeBoxes);

                // After truncation the group may hold no boxes, in which case nothing is yielded.
                if (subItemGroupBox.HasChildren)
                {
                    yield return subItemGroupBox;
                }
            }
        }

		[DoNotUseOutsideAssembly]
        internal class Shape3DIconBox : Box
        {
            private readonly Func<Size, Shape3D, string> iconUrlRenderer;

            public Shape3D Shape { get; set; }

            public Shape3DIconBox(Box parent, Shape3D shape, Func<Size, Shape3D, string> iconUrlRenderer)
                : base(ContainmentModel.Icon, parent, null)
            {
                Shape = shape;
                this.iconUrlRenderer = iconUrlRenderer;
            }

            public override Size GetPreferredInnerSize(Size proposedInnerSize)
            {
                // The icon is a square whose side is the font height; a 14 px font gives a 14 by
                // 14 icon.
                int h = this.GetFontHeight();

                return new Size(h, h);
            }

            protected override void AppendToBundle(JsonBundle bundle, bool includeClasses)
            {
                base.AppendToBundle(bundle, includeClasses);
                base.AppendToBundle(bundle, includeClasses);
                // The path is built from the shape type name, so each shape type maps to its own
                // SVG file.
                bundle["svg"] = Localization.FormatInvariant("Images/Legend/Shapes3D/{0}.svg", Shape.Type.ToString());
            }
        }

        internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
        {
            // On export, the axis is drawn first and its returned rectangle replaces the bounds,
            // so the details are drawn in the space that remains.
            if (purpose == RenderPurpose.Export)
            {
                bounds = RenderAxis(graphics, bounds, itemBox);
            }

            RenderDetails(viewContext, graphics, bounds, itemBox);
        }

        void RenderDetails(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, Box itemBox)
        {
            var labels = ((LegendViewContext<RenderedLabel>)viewContext).Details;

            // Cleared on every render, so the label list holds only what the latest draw produced.
            labels.Clear();

            VerticalSequenceContainerBox subItemBox = CreateSubItemSection(itemBox);
            if (subItemBox == null)
            {
                return;
            }

            var availableArea = bounds;

            subItemBox.Position = new Point(bounds.Left, bounds.Top);
            subItemBox.PositioningMethod = BoxPositioningMethod.Global;
            // The layout is limited only by the available width; a height bound of 10000 lets the
            // section take whatever height its entries need.
            subItemBox.PerformLayout(availableArea.Width, 10000);

            // The callback draws each box and then adds extra work per box type: text boxes become
            // recorded labels with global text and icon bounds, and 3D icon boxes get the shape
            // drawn into their inner bounds.
            subItemBox.DrawSubTree(graphics, (box, g) =>
            {
                box.DrawBox(g, null);

                var iconTextBox = box as IconTextBox;
                if (iconTextBox != null)
                {
                    var shapeInfo = (Shape3DInfo)iconTextBox.Data;
                    labels.Add(new RenderedLabel<Shape3DInfo>(iconTextBox.TextBox.GetGlobalBounds(), iconTextBox.IconBox.GetGlobalBounds(), shapeInfo.text, shapeInfo));
                }

                var shape3DIconBox = box as Shape3DIconBox;
                if (shape3DIconBox != null)
                {
                    var innerBounds = shape3DIconBox.GetGlobalInnerBounds();
                    Shape3DRenderer.Render(Axis, graphics, shape3DIconBox.Shape, Elteno.Dxp.Framework.Drawing.ColorPalette.NeutralMarkerColor, innerBounds);
                }
            });
        }

        /// <summary>
        /// Draws the shape into a transparent-capable 32bpp ARGB bitmap that fills the whole inner
        /// size, then turns the bitmap into an embedded image URL. Both the graphics object and the
        /// bitmap are disposed by the using blocks.
        /// </summary>
        string RenderIconAsBase64(Size innerSize, Shape3D shape)
        {
            using (var bitmap = new SfBitmap(innerSize.Width, innerSize.Height, SfPixelFormat.Format32bppArgb))
            {
                using (var graphics = SfGraphics.FromImage(bitmap))
                {
                    Shape3DRenderer.Render(Axis, graphics, shape, Elteno.Dxp.Framework.Drawing.ColorPalette.NeutralMarkerColor, new RectangleF(0f, 0f, innerSize.Width, innerSize.Height));
                    return bitmap.ToEmbeddedImageUrl(false);
                }
            }
        }
    }
}
