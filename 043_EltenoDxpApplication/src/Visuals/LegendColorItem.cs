/*
 * Builds the color legend entry: one sub-item group per coloring reported by the IColoringHost
 * service, each holding an optional axis selector tray and one colored swatch per legend color,
 * tagged with a JSON bundle that tells the client its coloring, rule, role and interactivity.
 * GetSubItemGroups produces the groups; CreateSubItemSection calls it with values enabled and no
 * tray callback, and both OnGetPreferredSize and OnRender go through that section. For exports the
 * axis and title are measured and drawn above the section first. Without a coloring host the
 * coloring list is empty, so no content is reported and no groups are produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a color item in a <see cref="Legend"/>.
	/// </summary>
	[Serializable]
	[Elteno.Dxp.Internal.ApiVersion("2.0")]
    [PersistenceVersion(1, 1)]
    public sealed class LegendColorItem : LegendAxisItem, IClientRenderedLegendItem
    {
	    internal LegendColorItem(bool visible, bool hasAxisSelector)
			: base(visible, hasAxisSelector)
		{
		}

		/// <summary>
		/// Gets the title of the <see cref="LegendItem"/>.
		/// </summary>
        public override string Title
        {
            [Elteno.Dxp.Internal.ApiVersion("2.0")]
            get
            {
                // The title differs depending on whether the item shows an axis selector.
                if (HasAxisSelector)
                {
                    return Elteno.Dxp.Application.Properties.Resources.DisplayName_Color;
                }
	            else
	            {
		            return Elteno.Dxp.Application.Properties.Resources.DisplayName_Color_Tables;
	            }
            }
        }

		/// <summary>
		/// Gets if additional axis selectors are enabled or not for color item.
		/// </summary>
		internal override bool HasAdditionalAxisSelectors => GetColorings().Any(kvp => kvp.First.ColorByOther?.Enabled ?? false);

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
		/// Gets a value indicating if this legend item can reside in a horizontal position when docked.
		/// </summary>
		public override bool CanBeHorizontal
		{
			[Elteno.Dxp.Internal.ApiVersion("12.0.0")]
			get => true;
		}

		/// <summary>
		/// Only exports add the axis and title height; for other purposes the height is just the
		/// sub-item section, so it is 0 when there are no groups.
		/// </summary>
		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box box)
		{
			var height = 0;
			if (purpose == RenderPurpose.Export)
			{
				height += GetAxisAndTitleHeightForExports(graphics);
			}
			var itemsSection = CreateSubItemSection(box);
			if (itemsSection != null)
			{
				height += itemsSection.GetPreferredOuterSize(proposedSize).Height;
			}
			return new Size(proposedSize.Width, height);
		}

		/// <summary>
		/// For exports RenderAxis draws the axis and its returned rectangle replaces bounds, so the
		/// section is placed below it. The section is then given a global position at the top-left
		/// of bounds, laid out to the bounds size, and each box in its subtree is drawn.
		/// </summary>
		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box innerBox)
		{
			if (purpose == RenderPurpose.Export)
			{
				bounds = RenderAxis(graphics, bounds, innerBox);
			}
			var itemGroupBox = CreateSubItemSection(innerBox);
			if (itemGroupBox != null)
			{
				itemGroupBox.Position = new Point(bounds.Left, bounds.Top);
				itemGroupBox.PositioningMethod = BoxPositioningMethod.Global;
				itemGroupBox.PerformLayout(bounds.Width, bounds.Height);
				itemGroupBox.DrawSubTree(graphics, (box, g) => box.DrawBox(g));
			}
		}

		/// <summary>
		/// Returns a fresh empty list when no IColoringHost service is found, so callers can count
		/// and iterate without null checks.
		/// </summary>
		internal List<Pair<Coloring, RuleResultKey>> GetColorings()
		{
			IColoringHost host = Context.GetService<IColoringHost>();
			if(host == null)
			{
				return new List<Pair<Coloring, RuleResultKey>>();
			}
			return host.GetColoringsAndKeys();
		}

		#region Serialization
		private LegendColorItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		/// <summary>
		/// With no axis, content exists as soon as there is at least one coloring.
		/// </summary>
		internal override bool GetHasContentForNoAxisCore()
		{
			return GetColorings().Count > 0;
		}

		/// <summary>
		/// Lazily yields the ColorByOther column of each non-null coloring where it is enabled;
		/// yields nothing when the IColorRuleVisualization service is absent.
		/// </summary>
		internal IEnumerable<ExpressionColumn> GetExpressionColumns()
		{
			var coloringService = Context.GetService<IColorRuleVisualization>();
			if (coloringService == null)
			{
				yield break;
			}

			foreach (var coloring in coloringService.GetColoring())
			{
				if (coloring?.ColorByOther != null && coloring.ColorByOther.Enabled)
				{
					yield return coloring.ColorByOther;
				}
			}
		}

        /// <summary>
        /// Returns null when no group survives, so callers skip drawing; since the tray callback
        /// passed is null, no axis trays are created here even though renderAxisTrays is true.
        /// </summary>
        internal VerticalSequenceContainerBox CreateSubItemSection(Box itemBox)
        {
            var itemSection = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, itemBox);
            // ToList runs the iterator to completion so the count check sees every yielded group.
            var subItemGroups = ((IClientRenderedLegendItem)this).GetSubItemGroups(itemSection, null, true, true, null, null).ToList();
            if (subItemGroups.Count == 0)
            {
                return null;
            }
            itemSection.AddChildren(subItemGroups);
            itemSection.AssignPseudoClassesInSubtree();
            return itemSection;
        }

        IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper, bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext)
        {
            var visualization = Context.GetAncestor<Visualization>();

            // Marked rows are collected only for a color axis or for table, cross table and heat
            // map visualizations, preferring the inner view; otherwise they stay null.
            IndexSet markedRows = null;
            if (Axis is ColorAxis || visualization is TablePlot || visualization is CrossTablePlot || visualization is HeatMap)
            {
	            var dataView = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;
                if (dataView != null)
                {
                    markedRows = dataView.GetMarkedRows_DoNotUseForNewCode();
                }
            }

            var combinedSubsetData = GetInteractiveSubsetsAndSubsetLevel();

            // Starts at -1 so the increment at the top of the loop makes the first coloring index
            // 0.
            int subItemGroupIndex = -1;

            var coloringAndKeys = GetColorings();
            foreach (var coloringAndKey in coloringAndKeys)
            {
                subItemGroupIndex++;
                var subItemGroup = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSectionBox);

                var subItems = new List<Box>();
                var coloring = coloringAndKey.First;

                // Render the color by other item if that is the one 
                if (renderAxisTrays && ShowAxisSelector && coloring.ColorByOther != null && coloring.ColorByOther.Enabled && createAxisTray != null)
                {
                    // The else-if means a single coloring gets only "first", never "last"; middle
                    // groups get neither.
                    if (subItemGroupIndex == 0)
                    {
                        subItemGroup.AddPseudoClass("first");
                    }
                    else if (subItemGroupIndex == coloringAndKeys.Count - 1)
                    {
                        subItemGroup.AddPseudoClass("last");
                    }
                    createAxisTray(coloring.ColorByOther, subItemGroup);
                }

                int maxValues = visualization.Legend.MaxValuesPerLegendItem;
                if (renderValues)
                {
                    int i = 0;
                    foreach (var item in coloring.GetLegendColors(coloringAndKey.Second))
                    {

                        // Create the colored item
                        var color = ColorInfo.FromColor(item.Color);
                        var itemBox = new IconTextBox(
                            ContainmentModel.SubItem, 
                            subItemGroup, 
                            b => new ColorBox(ContainmentModel.Icon, b, color), 
                            b => new TextValueBox(ContainmentModel.TextBox, b, item.Text), 
                            IconTextBox.Layout.Icon)
                        {
                            SizeIconByText = true
                        };

                        // Both callbacks return null for non-interactive items, so such items
                        // carry no view index set and no subset name.
                        var bundle = CreateBaseTagJsonBundle(visualization, "Color", item.Key, 
                            () => 
                            {
                                if (item.IsInteractive == false)
                                {
                                    return null;
                                }
                                return GetViewIndexSetForSubItem(visualization, coloring, Axis as ColorAxis, item);
                            },
                            () =>
                            {
                                if (item.IsInteractive == false)
                                {
                                    return null;
                                }
                                return GetSubsetNameForColoring(coloring, item, combinedSubsetData.Item2);
                            },                                
                            combinedSubsetData.Item1, markedRows, categoryKeyMapper);

                        bundle["currentvalue"] = color.ToCssColor();
                        bundle["coloringid"] = coloringAndKey.First.Id;
                        if (item.RuleId != Guid.Empty)
                        {
                            bundle["ruleid"] = item.RuleId;
                        }
                        if (item.DetailId != Guid.Empty)
                        {
                            bundle["detailid"] = item.DetailId;
                        }
                        bundle["index"] = item.RuleIndex;
                        // Role is "other" for the other item, "empty" for the empty item and null
                        // for ordinary values; "other" wins if both flags are set.
                        bundle["role"] = item.IsOtherItem ? "other" : item.IsEmptyItem ? "empty" : null;
                        // The item is interactive only if the base bundle already said so and the
                        // legend color itself is interactive; a missing key counts as false.
                        bundle["interactive"] = bundle.GetBool("interactive", false) && item.IsInteractive;

                        itemBox.Tag = bundle;

                        subItems.Add(itemBox);

                        if (++i == maxValues + 1)
                        {
                            // We need one more than the max value since then we know that there is too many
                            break;
                        }
                    }
                }

                // Receives at most maxValues + 1 sub-items, which lets truncation detect that the
                // limit was passed.
                TruncateSubItems(subItemGroup, subItems, maxValues);

                subItemGroup.AddChildren(subItems);

                // Groups with neither a tray nor values are dropped, so callers can receive fewer
                // groups than there are colorings.
                if (subItemGroup.HasChildren)
                {
                    yield return subItemGroup;
                }
            }
        }
    }
}
