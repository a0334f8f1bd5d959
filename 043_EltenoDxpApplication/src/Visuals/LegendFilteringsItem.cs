namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Data;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Properties;
    using System.Linq;

	/// <summary>
	/// Represents the legend item that shows marking/filtering limitations
	/// that are applied to a visualization. Normally, all markings and filterings
	/// that are used to limit the data for the visualization are displayed
	/// by this legend item as well as any expression based function used to limit
	/// data.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public sealed class LegendFilteringsItem : LegendItem, IClientRenderedLegendItem
	{
		[NonSerialized]
		private const int LineMargin = 2;

		internal LegendFilteringsItem(bool visible) : base(visible)
		{ }
		
		#region Public Members
		/// <summary>
		/// Returns the localized title.
		/// </summary>
		public override string Title
		{
			[ApiVersion("2.0")]
			get { return Resources.LegendFilteringsTitle; }
		}
		#endregion
		#region Protected Members

		#region Legend Rendering
		/// <summary>
		/// Called when a LegendViewContext is requested.
		/// </summary>
		/// <param name="markerSizeState">the state of the marker size.</param>
		/// <returns>a LegendViewContext for this legend item</returns>
		internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
		{
			return new LegendViewContext<RenderedLabel>(markerSizeState);
		}
		
		/// <summary>
		/// Called when the preferred size is to be measured.
		/// </summary>
		/// <param name="viewContext">The view context that was created when the view was created.</param>
		/// <param name="graphics">The renderers graphics object</param>
		/// <param name="proposedSize">The size the item will probably be rendered in.</param>
		/// <param name="purpose">The purpose of the rendering.</param>
		/// <param name="itemBox">The legend item box.</param>
		/// <returns>The preferred size.</returns>
		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			int height = 0;
			if (viewContext.ShowTitles)
			{
				SfFont font = GetFontInternal();
				// Only a one-line height is reserved for the header, measured from a sample glyph
				// plus a margin; OnRender draws the real header text.
				int textHeight = (int)Math.Ceiling(graphics.MeasureString("A", font).Height) + LineMargin;
				height += textHeight;
			}
			
			// A null box means there are no entries, so only the title height counts.
			VerticalSequenceContainerBox subItemBox = CreateSubItemSectionRender(itemBox);
			if (subItemBox != null)
			{
				height += subItemBox.GetPreferredOuterSize(proposedSize).Height;
			}
			
			return new Size(proposedSize.Width, height);
		}

		/// <summary>
		/// Does the rendering. The provided Bounds are assume to be the bounds of the item.
		/// </summary>
		/// <param name="viewContext">The view context that was created when the view was created.</param>
		/// <param name="graphics">The renderers graphics object</param>
		/// <param name="bounds">The bounds that have been assigned to this item.</param>
		/// <param name="purpose">The purpose of the rendering.</param>
		/// <param name="itemBox">The legend item box.</param>
		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			int height = 0;
			if (viewContext.ShowTitles)
			{
				SfFont font = GetFontInternal();
				string headerText = Resources.LegendFilteringsHeader + Resources.ColonWithoutSpaceStringForDisplay;
				Size textSize = Size.Ceiling(graphics.MeasureString(headerText, font));
				using (SfBrush brush = new SfSolidBrush(itemBox.Color.ToColor()))
				{
					// A one pixel inset on the left; the width shrinks by the same amount to keep
					// the right edge.
					graphics.DrawString(headerText, font, brush, new RectangleF(bounds.X + 1, bounds.Y, bounds.Width - 1, textSize.Height));
				}
				height += textSize.Height;
			}
			
			VerticalSequenceContainerBox subItemBox = CreateSubItemSectionRender(itemBox);
			if (subItemBox != null)
			{
				// The labels list is rebuilt on every render so it holds only the labels drawn
				// this time.
				List<RenderedLabel> labels = ((LegendViewContext<RenderedLabel>)viewContext).Details;
				labels.Clear();

				subItemBox.Position = new Point(bounds.Left, bounds.Top + height);
				// Global positioning with the offset below the header makes GetGlobalBounds return
				// bounds in item coordinates for the recorded labels.
				subItemBox.PositioningMethod = BoxPositioningMethod.Global;
				subItemBox.PerformLayout(bounds.Width, bounds.Height);
				
				subItemBox.DrawSubTree(graphics, (Box box, SfGraphics g) =>
				{
					box.DrawBox(g);
					
					string itemText = box.Data as string;
					if (itemText != null)
					{
						// Only boxes whose Data is a string are recorded, which covers the text
						// set on sub-items.
						labels.Add(new RenderedLabel(box.GetGlobalBounds(), itemText));
					}
				});
			}
		}


		#endregion

		#region Triggers
		internal override Trigger GetAppearanceTrigger()
		{
			// The appearance depends on marking colors and names, because these appear in the
			// icons and texts.
			DataMarkingSelectionCollection markings = base.Context.GetService<DataManager>().Markings;
			return Trigger.CreateSubTreeTrigger(markings, typeof(DataMarkingSelection), DataMarkingSelection.PropertyNames.Color, DataMarkingSelection.PropertyNames.Name);
		}
		#endregion

		
		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		private LegendFilteringsItem(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion
		#region Internal Members
		/// <summary>
		/// Helper for creating the legend subitems.
		/// </summary>
		/// <param name="itemBox">The parent box where subitems should be added.</param>
		/// <returns>The created subitem.</returns>
		internal VerticalSequenceContainerBox CreateSubItemSectionRender(Box itemBox)
		{
			// Returns null when no entries exist, so callers can skip measuring and drawing.
			VerticalSequenceContainerBox sectionBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, itemBox);
			VerticalSequenceContainerBox subItemGroupBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, sectionBox);
			subItemGroupBox = CreateSubItemSection(subItemGroupBox);
			if (subItemGroupBox == null)
			{
				return null;
			}

			sectionBox.AddChild(subItemGroupBox);
			
			return sectionBox;
		}

		/// <summary>
		/// Helper for creating the legend subitems.
		/// </summary>
		/// <param name="itemBox">The parent box where subitems should be added.</param>
		/// <returns>The created subitem.</returns>
		internal VerticalSequenceContainerBox CreateSubItemSection(VerticalSequenceContainerBox itemBox)
		{
			// Returns null without adding children when there are no entries.
			int maxSubItems = base.Context.GetAncestor<Visualization>().Legend.MaxValuesPerLegendItem;
			List<Box> subItems = CreateSubItems(itemBox, maxSubItems);
			if (subItems.Count < 1)
			{
				return null;
			}

			// One entry more than the limit is fetched so truncation can tell that entries were
			// left out.
			TruncateSubItems(itemBox, subItems, maxSubItems);
			itemBox.AddChildren(subItems);
			itemBox.AssignPseudoClassesInSubtree();
			
			return itemBox;
		}
		
		private List<Box> CreateSubItems(Box subItemGroupBox, int maxSubItems)
		{
			Visualization plot = base.Context.GetAncestor<Visualization>();
			List<Box> subItemBoxes = new List<Box>();
			// Take(maxSubItems + 1) lets TruncateSubItems see that the list overflows without
			// building every entry.
			List<object> marksAndFilters = GetDataLimitationEntries(plot).Take(maxSubItems + 1).ToList();

			int itemCount = marksAndFilters.Count;
			for (int i = 0; i < itemCount; i++)
			{
				object item = marksAndFilters[i];
				// An entry is a string, a Pair of display text and value, a DataSelection, or a
				// marking; the later casts override the earlier text.
				string text = item as string;
				string value = text;

				Pair<string, string> pair = item as Pair<string, string>;
				if (pair != null)
				{
					text = pair.First;
					value = pair.Second;
				}

				DataSelection connection = item as DataSelection;
				if (connection != null)
				{
					text = connection.Name;
					value = text;
				}

				DataMarkingSelection markingSelection = item as DataMarkingSelection;
				if (markingSelection != null)
				{
					// The OR suffix is added only when the next entry is also a marking; markings
					// come first in the entry list, so they are adjacent.
					if (plot.Data.MarkingCombinationMethod == DataSelectionCombinationMethod.Union && i < itemCount - 1 && marksAndFilters[i + 1] is DataMarkingSelection)
					{	// Show "OR" between all adjacent markings if the combination method is OR.
						text += " " + Resources.LegendMarkingCombinationMethodOR;
					}
					
					// Markings get a color icon; all other entries are text only.
					IconTextBox subItem = new IconTextBox(ContainmentModel.SubItem, subItemGroupBox, p => new ColorBox(ContainmentModel.Icon, p, ColorInfo.FromColor(markingSelection.Color)), p => new TextValueBox(ContainmentModel.TextBox, p, text), IconTextBox.Layout.Icon);
					subItem.SizeIconByText = true;
					subItem.Data = text;
					ColorBox icon = subItem.IconBox as ColorBox;
					if (icon != null)
					{
						// The tag carries styling data for client-side rendering of the sub-item.
						JsonBundle nameObj = new JsonBundle();
						nameObj["legendName"] = text;
						nameObj["type"] = "Color";
						nameObj["dimmed"] = false;
						nameObj["colorpicker"] = false;
						nameObj["currentvalue"] = icon.ColorValue.ToCssColor();

						subItem.Tag = nameObj;
					}
					subItemBoxes.Add(subItem);
				}
				else
				{
					TextValueBox subItem = new TextValueBox(ContainmentModel.SubItem, subItemGroupBox, text);
					// For a Pair the displayed text is the label and Data holds the detail value,
					// such as the where-clause expression.
					subItem.Data = value;
					JsonBundle nameObj = new JsonBundle();
					nameObj["legendName"] = text;
					nameObj["hasIcon"] = false;
					subItem.Tag = nameObj;
					subItemBoxes.Add(subItem);
				}
			}

			return subItemBoxes;
		}

		private static List<object> GetDataLimitationEntries(Visualization plot)
		{
			var dataManager = plot.Context.GetService<DataManager>();

			var filteringCollection = plot.Data.Filterings;

			// Only markings and filterings used by this plot are kept, in the data manager's
			// order.
			DataMarkingSelection[] markings = dataManager.Markings.Where(m => filteringCollection.Contains(m)).ToArray();

			DataFilteringSelection[] filterings = dataManager.Filterings.Where(f => filteringCollection.Contains(f)).ToArray();

			List<object> marksAndFilters = new List<object>(markings);

			if (filterings.Length > 0)
			{
				// With active filtering the page filtering note comes before the filterings;
				// without it the "ignored" note comes after them.
				if (plot.Data.UseActiveFiltering)
				{
					marksAndFilters.Add(Resources.DataLimitationEntryCurrentPageFiltering);
					marksAndFilters.AddRange(filterings);
				}
				else
				{
					marksAndFilters.AddRange(filterings);
					marksAndFilters.Add(Resources.DataLimitationEntryPageFilteringIgnored);
				}
			}

			// Build detailed text with expression
			string expression = plot.Data.WhereClauseExpression;
			if (!string.IsNullOrEmpty(expression))
			{
				marksAndFilters.Add(new Pair<string, string>(Resources.DataLimitationEntryExpression, expression));
			}

			if (!string.IsNullOrEmpty(plot.Data.WhenClause.Expression))
			{
				WhenClauseDisplayInfo dataLimitingDisplayInfo = plot.Data.WhenClause.GetDisplayInfo();
				// Each when-clause label becomes its own entry, and all of them share the same
				// details value.
				marksAndFilters.AddRange(dataLimitingDisplayInfo.Labels.Select(label => Pair.Create(label, dataLimitingDisplayInfo.Details)));
			}

			// With no filterings and active filtering off, a note says all filtering is ignored,
			// so the list is not empty in that case.
			if (filterings.Length == 0 && !plot.Data.UseActiveFiltering)
			{
				marksAndFilters.Add(Resources.DataLimitationEntryAllFilteringIgnored);
			}
			return marksAndFilters;
		}

		[DoNotUseOutsideAssembly]
		internal override bool GetHasContentCore()
		{
			// An item without an enclosing visualization has no content.
			Visualization plot = base.Context.GetAncestor<Visualization>();
			if (plot == null)
			{
				return false;
			}

			List<object> marksAndFilters = GetDataLimitationEntries(plot);
			return marksAndFilters.Count > 0;
		}
		#endregion

		#region Explicitly Implemented Interface Members

		[DoNotUseOutsideAssembly]
		internal override Trigger GetHasContentTriggerCore()
		{
			Visualization plot = base.Context.GetAncestor<Visualization>();
			if (plot == null)
			{
				return Trigger.NeverTrigger;
			}

			// The content trigger comes from the data limiting model alone, because the entries
			// are built from that data.
			return ((IDataLimitingModel)plot.Data).GetTrigger();
		}

		#region IClientRenderedLegendItem Members
		IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox, Func<CategoryKey, long> categoryKeyMapper, bool renderValues, bool renderAxisTrays, Action<DocumentNode, SequenceContainerBox> createAxisTray, LegendViewContext viewContext)
		{
			var subItemGroupBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSectionBox);
			// The result is ignored; with no entries the group is still yielded, but it stays
			// empty.
			CreateSubItemSection(subItemGroupBox);
			yield return subItemGroupBox;
		}
		#endregion
		#endregion
	}
}
