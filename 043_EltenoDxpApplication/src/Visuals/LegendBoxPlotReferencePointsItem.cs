/*
 * Builds the legend entry that lists a box plot's reference points, measuring and drawing it on
 * the server and also handing sub-item groups to client rendering. GetDrawableItems walks the
 * reference points of the nearest BoxPlot ancestor, skips any that are unavailable or hidden, and
 * sorts each one into a marker shape or a line style depending on ShowAsLine.
 * CreateSubItemSectionRender wraps those into one section holding a shape group and a line group,
 * each capped through TruncateSubItems at the legend's MaxValuesPerLegendItem. OnGetPreferredSize
 * and OnRender both rebuild that section on every call and reserve title space above it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The box plot reference points legend item.
	/// </summary>
	[Serializable]
	[Elteno.Dxp.Internal.ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    [Elteno.Dxp.Framework.Persistence.Extension("Box plot reference points legend")]
    public sealed class LegendBoxPlotReferencePointsItem : LegendItem, IClientRenderedLegendItem
	{
		[DoNotUseOutsideAssembly]
		internal LegendBoxPlotReferencePointsItem(bool visible) : base(visible)
		{
		}

		/// <summary>
		/// Gets the title of the <see cref="LegendItem"/>.
		/// </summary>
        public override String Title
        {
            get
            {
                return Resources.LegendBoxPlotReferencePointsTitle;
            }
        }

		/// <summary>
		/// The method is called when the item is created into a context
		/// </summary>
		/// <param name="markerSizeState"></param>
		/// <returns></returns>
		internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
        {
	        return new LegendViewContext<RenderedLabel>(markerSizeState);
        }

		/// <summary>
		/// Height is the title height plus the sub-item section's preferred outer height at the
		/// proposed size, and width is always the proposed width; with no drawable reference points
		/// only the title counts, so the result is 0 high when titles are hidden.
		/// </summary>
		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			var titleHeight = GetTitleHeight(graphics, viewContext);

			var itemsSection = CreateSubItemSectionRender(itemBox);

			if (itemsSection != null)
			{
				titleHeight += itemsSection.GetPreferredOuterSize(proposedSize).Height;
			}

			return new Size(proposedSize.Width, titleHeight);
		}

        /// <summary>
        /// Returns null when there is neither a shape nor a line, so callers skip the section
        /// entirely; otherwise both group boxes are added even if one list is empty, in which case
        /// that group stays an empty child because the helper returns early without filling it.
        /// </summary>
        internal VerticalSequenceContainerBox CreateSubItemSectionRender(Box itemBox)
        {
			IList<ShapeInfo> shapes;
			IList<LegendShapeUtilities.LineAttributes> lineStyles;
			
			GetDrawableItems(out shapes, out lineStyles, itemBox);

            if (shapes.Count == 0 && lineStyles.Count == 0)
            {
                return null;
            }

            var subItemSection = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, itemBox);
            var shapeGroupBox = new VerticalSequenceContainerBox(
				ContainmentModel.SubItemGroup, 
				subItemSection);
			CreateShapeSubItemGroup(shapeGroupBox, shapes);
            subItemSection.AddChild(shapeGroupBox);

            var lineGroupBox = new VerticalSequenceContainerBox(
				ContainmentModel.SubItemGroup,
				subItemSection);
            CreateLineSubItemGroup(lineGroupBox, lineStyles);				
			subItemSection.AddChild(lineGroupBox);

			// Runs after both groups are attached so pseudo classes are assigned over the complete
			// subtree.
			subItemSection.AssignPseudoClassesInSubtree();

            return subItemSection;
        }

        /// <summary>
        /// Fills itemBox with one sub-item per shape, each tagged with a JSON bundle for the client
        /// legend. It builds at most max + 1 boxes, so TruncateSubItems can see the list went past
        /// the limit; e.g. with max 10 and 15 shapes, 11 boxes reach TruncateSubItems. An empty
        /// list returns null and leaves itemBox untouched.
        /// </summary>
        internal VerticalSequenceContainerBox CreateShapeSubItemGroup(VerticalSequenceContainerBox itemBox, IList<ShapeInfo> shapes)
        {
            if (shapes.Count == 0)
            {
                return null;
            }

            int max = Context.GetAncestor<Visualization>().Legend.MaxValuesPerLegendItem;
            var subItems = new List<Box>();

            foreach (var shape in shapes.Take(max + 1))
            {
                var box = LegendShapeUtilities.CreateShapeSubItem(itemBox, shape);
                // Every shape entry gets fixed flags: shown with an icon, not dimmed, no color
                // picker and full opacity.
                box.Tag = new JsonBundle
                {
                    ["legendName"] = shape.text,
                    ["hasIcon"] = true,
                    ["dimmed"] = false,
                    ["colorpicker"] = false,
                    ["overrideOpacity"] = 1.0,
                };
                subItems.Add(box);
            }
            TruncateSubItems(itemBox, subItems, max);
            itemBox.AddChildren(subItems);
            itemBox.AssignPseudoClassesInSubtree();
            return itemBox;
        }

        /// <summary>
        /// Mirrors CreateShapeSubItemGroup for line-style reference points, with the same max + 1
        /// limit, but the tag carries no overrideOpacity entry.
        /// </summary>
        internal VerticalSequenceContainerBox CreateLineSubItemGroup(VerticalSequenceContainerBox itemBox, IList<LegendShapeUtilities.LineAttributes> lines)
        {
	        if (lines.Count == 0)
	        {
		        return null;
	        }

	        int max = Context.GetAncestor<Visualization>().Legend.MaxValuesPerLegendItem;
	        var subItems = new List<Box>();

	        foreach (var line in lines.Take(max + 1))
	        {
		        var box = LegendShapeUtilities.CreateLineSubItem(itemBox, line);
		        box.Tag = new JsonBundle
		        {
			        ["legendName"] = line.Label,
			        ["hasIcon"] = true,
			        ["dimmed"] = false,
			        ["colorpicker"] = false,
		        };
		        subItems.Add(box);
	        }
	        TruncateSubItems(itemBox, subItems, max);
	        itemBox.AddChildren(subItems);
	        itemBox.AssignPseudoClassesInSubtree();
	        return itemBox;
        }

        /// <summary>
        /// Returns 0 unless both this item's ShowTitle and the view context's ShowTitles are set;
        /// adding 0.5 before the int cast rounds the font height to the nearest pixel, e.g. 13.6
        /// becomes 14 and 13.4 becomes 13.
        /// </summary>
        private int GetTitleHeight(SfGraphics graphics, LegendViewContext viewContext)
		{
			int titleHeight = 0;
			if (ShowTitle && viewContext.ShowTitles)
			{
				// Measuring in this way ensures same height as for other legend items
				titleHeight = (int)(GetFontInternal().GetHeight(graphics) + 0.5f);
			}
			return titleHeight;
		}

        /// <summary>
        /// Both lists come back in the box plot's reference point order, so the legend shows
        /// entries in that order within each group.
        /// </summary>
        private void GetDrawableItems(out IList<ShapeInfo> shapes, out IList<LegendShapeUtilities.LineAttributes> lineStyles, Box itemBox)
        {
		    shapes = new List<ShapeInfo>();
		    lineStyles = new List<LegendShapeUtilities.LineAttributes>();

		    foreach (var item in Context.GetAncestor<BoxPlot>().ReferencePoints)
		    {
			    if (!item.Available || !item.Visible)
			    {
				    continue;
			    }
			    // A reference point without its own color falls back to the item box color, so
			    // uncolored points match the legend text.
			    ColorInfo currentReferencePointColor = item.ColorInfo ?? itemBox.Color;
			    if (item.ShowAsLine)
			    {
				    // The numeric argument is 3 for double lines and 2 for every other line style;
				    // the method's display name becomes the entry's label.
				    lineStyles.Add(new LegendShapeUtilities.LineAttributes(item.LineStyle, item.LineStyle == LineStyle.Double ? 3 : 2, currentReferencePointColor, item.Method.DisplayName));
			    }
			    else
			    {
				    shapes.Add(new ShapeInfo(new MarkerShape(item.MarkerType), item.Method.DisplayName, currentReferencePointColor));
			    }
		    }
        }

		/// <summary>
		/// Called when the legend item is to be rendered.
		/// </summary>
		/// <param name="viewContext">The view context</param>
		/// <param name="graphics">The graphics to draw on.</param>
		/// <param name="bounds">The bounds to be drawn within.</param>
		/// <param name="purpose">The rendering purpose</param>
		/// <param name="itemBox">The item box to paint.</param>
		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			// The header is drawn first and its measured height is cut from the top of bounds, so
			// sub-items start just below it; when the title is hidden Size.Empty leaves bounds
			// unchanged.
			Size titleSize = RenderHeaderAndGetHeaderSize(graphics, viewContext, GetFontInternal(), bounds, itemBox);
			Rectangle remainingBounds = new Rectangle(bounds.Left, bounds.Top + titleSize.Height, bounds.Width, bounds.Height - titleSize.Height);

			var itemGroupBox = CreateSubItemSectionRender(itemBox);

			if (itemGroupBox != null)
			{
				LegendShapeUtilities.RenderSubItemSection(viewContext, graphics, remainingBounds, itemGroupBox);
			}
		}

        /// <summary>
        /// Draws the title plus the colon resource in the box color, inset one pixel from the left,
        /// and returns the measured size rounded up to whole pixels.
        /// </summary>
        private Size RenderHeaderAndGetHeaderSize(SfGraphics graphics, LegendViewContext viewContext, SfFont font, Rectangle bounds, Box box)
        {
            if (ShowTitle && viewContext.ShowTitles)
	        {
		        string title = Title + Resources.ColonWithoutSpaceStringForDisplay;

                var textSize = Size.Ceiling(graphics.MeasureString(title, font));
                using (var brush = new SfSolidBrush(box.Color.ToColor()))
		        {
			        graphics.DrawString(title, font, brush, new RectangleF(bounds.X + 1,
			                                                               bounds.Y,
			                                                               bounds.Width - 1, 
			                                                               textSize.Height));
		        }
		        return textSize;
	        }
	        return System.Drawing.Size.Empty;
        }

        #region Serialization

		private LegendBoxPlotReferencePointsItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
        #endregion

        [DoNotUseOutsideAssembly]
        internal override bool GetHasContentCore()
        {
            var boxplot = Context.GetAncestor<BoxPlot>();
            // Uses the same available-and-visible filter as GetDrawableItems, so content is
            // reported exactly when at least one entry would be drawn.
            return boxplot.ReferencePoints.Any(p => p.Available && p.Visible);
        }

        [DoNotUseOutsideAssembly]
        internal override Trigger GetHasContentTriggerCore()
        {
            // With no BoxPlot ancestor the trigger never fires; otherwise it fires when the
            // reference point list's items change or any reference point's Visible property
            // changes.
            var boxplot = Context.GetAncestor<BoxPlot>();
            if (boxplot == null)
            {
                return Trigger.NeverTrigger;
            }

            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(boxplot.ReferencePoints, DocumentNodeListBase<BoxPlotReferencePoint>.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(boxplot, typeof(BoxPlotReferencePoint), BoxPlotReferencePoint.PropertyNames.Visible));
        }


        /// <summary>
        /// Client-rendered path: returns the shape and line group boxes directly without adding
        /// them to subItemSectionBox, includes both even when they are empty, and does not use the
        /// mapper, flags, tray callback or view context.
        /// </summary>
        IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper, bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext)
        {
            IList<ShapeInfo> shapes;
            IList<LegendShapeUtilities.LineAttributes> lineStyles;

            GetDrawableItems(out shapes, out lineStyles, subItemSectionBox);

            var result = new List<VerticalSequenceContainerBox>();

            var shapeGroupBox = new VerticalSequenceContainerBox(
				ContainmentModel.SubItemGroup, 
				subItemSectionBox);
			CreateShapeSubItemGroup(shapeGroupBox, shapes);
            result.Add(shapeGroupBox);

            var lineGroupBox = new VerticalSequenceContainerBox(
				ContainmentModel.SubItemGroup,
				subItemSectionBox);
            CreateLineSubItemGroup(lineGroupBox, lineStyles);
            result.Add(lineGroupBox);

            return result;            
        }
    }
}
