/*
 * Builds the legend section that lists the visualization's active filter rules as text-only sub
 * items. The same box tree serves measuring, drawing on an SfGraphics surface, and handing sub
 * items to a client renderer. OnGetPreferredSize and OnRender each rebuild that tree through
 * CreateSubItemSectionRender, which wraps CreateSubItemSection, so measurement and drawing lay out
 * the same boxes. Rules are read from the ancestor Visualization on every call. OnRender clears
 * and refills the rendered-label list held in the view context. Whether the item has content, and
 * the trigger that tracks it, both depend on the visualization's filter rules.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An item in the legend that holds marker attributes for graphical elements, that are colored by a filter rule color property.
    /// This will work as a normal legend marker item, but the attributes will not appear in the marker editor, since it is decided by a filter rule.
    /// </summary>
    [Serializable, ApiVersion("5.5.0"), PersistenceVersion(12, 0)]
    public sealed class LegendFilterRuleItem : LegendItem, IClientRenderedLegendItem
    {
        internal LegendFilterRuleItem(bool visible) : base(visible)
        {
        }

        internal LegendFilterRuleItem(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Gets the name of the legend item
        /// </summary>
        [ApiVersion("5.5.0")]
        public override string Title
        {
            get
            {
                return Resources.FilterRuleLegendTitle;
            }
        }

        /// <summary>
        /// The RenderedLabel type argument matters because OnRender casts the view context to
        /// LegendViewContext&lt;RenderedLabel&gt; to record where each label was drawn.
        /// </summary>
        internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
        {
            return new LegendViewContext<RenderedLabel>(markerSizeState);
        }

        internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
        {
            // Height is the title's font height, counted only when the legend shows titles and
            // this item shows its title, plus the section's preferred outer height. Width is the
            // proposed width unchanged. For example, a font height of 14 and a section height of
            // 40 give Size(proposedWidth, 54).
            int contentHeight = 0;
            if (viewContext.ShowTitles && ShowTitle)
            {
                contentHeight += GetFontHeight(graphics);
            }

            VerticalSequenceContainerBox subItemSection = CreateSubItemSectionRender(itemBox);

            if (subItemSection != null)
            {
                contentHeight += subItemSection.GetPreferredOuterSize(proposedSize).Height;
            }

            return new Size(proposedSize.Width, contentHeight);
        }

        /// <summary>
        /// The rule group is wrapped in a SubItemSection box, so section-level containment styling
        /// applies around the group.
        /// </summary>
        private VerticalSequenceContainerBox CreateSubItemSectionRender(Box itemBox)
        {
            VerticalSequenceContainerBox subItemSectionBox = new VerticalSequenceContainerBox(Framework.Styles.ContainmentModel.SubItemSection, itemBox);
            VerticalSequenceContainerBox subItemSection = CreateSubItemSection(subItemSectionBox);

            if (subItemSection == null)
            {
                return null;
            }

            subItemSectionBox.AddChild(subItemSection);

            return subItemSectionBox;
        }

        private VerticalSequenceContainerBox CreateSubItemSection(Box itemBox)
        {
            VerticalSequenceContainerBox subItemGroupBox = new VerticalSequenceContainerBox(Framework.Styles.ContainmentModel.SubItemGroup, itemBox);

            // The per-item limit comes from the legend of the owning visualization.
            var maxValuesPerLegendItem = Context.GetAncestor<Visualization>().Legend.MaxValuesPerLegendItem;
            // One rule more than the limit is taken so TruncateSubItems can tell that more rules
            // exist than are shown. With a limit of 5 and 8 active rules, 6 boxes are built.
            List<FilterRule> activeFilterRules = GetActiveFilterRules().Take(maxValuesPerLegendItem + 1).ToList();

            // With no active rules the empty group itself is returned, not null, so callers still
            // get a section to measure and draw.
            if (activeFilterRules.Count == 0)
            {
                return subItemGroupBox;
            }

            List<Box> subItemBoxes = new List<Box>();
            foreach (FilterRule filterRule in activeFilterRules)
            {
                Box textBox = new TextValueBox(Framework.Styles.ContainmentModel.SubItem, subItemGroupBox, filterRule.DisplayNameWithValue);
                // The tag carries the client-side data for the entry: its text, the rule's
                // document node id, and hasIcon false because filter rule entries draw no marker.
                JsonBundle jsonBundle = new JsonBundle();
                jsonBundle["legendName"] = filterRule.DisplayNameWithValue;
                jsonBundle["id"] = filterRule.DocumentNodeId;
                jsonBundle["hasIcon"] = false;
                textBox.Tag = jsonBundle;
                subItemBoxes.Add(textBox);
            }

            // Truncation runs before the boxes are added to the group, so only the kept entries
            // become children.
            TruncateSubItems(subItemGroupBox, subItemBoxes, maxValuesPerLegendItem);
            subItemGroupBox.AddChildren(subItemBoxes);
            // Pseudo classes are assigned after all children are in place, so they cover the final
            // subtree.
            subItemGroupBox.AssignPseudoClassesInSubtree();
            return subItemGroupBox;
        }

        internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
        {
            SfFont font = GetFontInternal();
            int contentHeight = 0;

            if (viewContext.ShowTitles && ShowTitle)
            {
                // The drawn title gets a colon appended, which the Title property does not have.
                // It is drawn in the item box's color, inset one pixel from the left edge.
                var text = Resources.FilterRuleLegendTitle + Resources.ColonWithoutSpaceStringForDisplay;
                Size size = Size.Ceiling(graphics.MeasureString(text, font));

                using(var sfBrush = new SfSolidBrush(itemBox.Color.ToColor()))
                {
                    graphics.DrawString(text, font, sfBrush, new RectangleF(bounds.X + 1, bounds.Y, bounds.Width - 1, size.Height));
                }
                // contentHeight becomes the vertical offset at which the sub item section starts.
                contentHeight += size.Height;
            }

            VerticalSequenceContainerBox subItemSection = CreateSubItemSectionRender(itemBox);

            if (subItemSection != null)
            {
                // Labels from the previous render are cleared so the list holds only what this
                // pass draws.
                var renderedLabels = ((LegendViewContext<RenderedLabel>)viewContext).Details;
                renderedLabels.Clear();
                // The section is placed in global coordinates just below the title. With
                // bounds.Top at 100 and a title 16 high, it starts at y = 116.
                subItemSection.Position = new Point(bounds.Left, bounds.Top + contentHeight);
                subItemSection.PositioningMethod = BoxPositioningMethod.Global;
                subItemSection.PerformLayout(bounds.Width, bounds.Height);
                // Each box is drawn, and every TextValueBox is also recorded with its global
                // bounds and text.
                subItemSection.DrawSubTree(graphics, (box, g) =>
                {
                    box.DrawBox(g, null);
                    if (box is TextValueBox labelBox)
                    {
                        renderedLabels.Add(new RenderedLabel(labelBox.GetGlobalBounds(), labelBox.Value));
                    }
                });
            }
        }

        [DoNotUseOutsideAssembly]
        internal override bool GetHasContentCore()
        {
            // Without an owning visualization the item has no content.
            var visualization = Context.GetAncestor<Visualization>();
            if (visualization == null)
            {
                return false;
            }

            return visualization.HasFilterRules;
        }

        [DoNotUseOutsideAssembly]
        internal override Trigger GetHasContentTriggerCore()
        {
            // Without a visualization there is nothing to observe, so the trigger never fires.
            var visualization = Context.GetAncestor<Visualization>();
            if (visualization == null)
            {
                return Trigger.NeverTrigger;
            }
            // Without filter rules there is no appearance trigger to follow.
            if (!visualization.TryGetFilterRules(out var fr))
            {
                return Trigger.NeverTrigger;
            }
            return fr.AppearanceTrigger;
        }

        private IList<FilterRule> GetActiveFilterRules()
        {
            // Returns a new empty list, never null, when there is no visualization or it has no
            // filter rules. Otherwise it materializes the active rules for the visualization's
            // data configuration.
            var visualization = Context.GetAncestor<Visualization>();

            if (visualization != null && visualization.TryGetFilterRules(out var fr))
            {
                PlotDataConfiguration plotDataConfiguration = visualization.DataConfiguration;
                return fr.GetActiveFilterRules(plotDataConfiguration).ToList();
            }

            return new List<FilterRule>();
        }

        /// <summary>
        /// Only the rule group is yielded, placed under the caller's section box. The mapper,
        /// flags, axis-tray callback and view context are not used.
        /// </summary>
        IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper,
         bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext)
        {
            VerticalSequenceContainerBox subItemGroupBox = CreateSubItemSection(subItemSectionBox);
            yield return subItemGroupBox;
        }
    }
}
