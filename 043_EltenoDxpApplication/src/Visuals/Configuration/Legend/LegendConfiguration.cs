/*
 * Translates a visualization's legend into panel settings and back. Get lists every legend item as
 * available, with its visibility, and lists only the visible ones as visible items. Each item
 * carries extra options when its kind allows them. Set matches incoming items to legend items by
 * title and applies only the values that are present. The dock side and the per-item value cap
 * travel with the settings. The trigger covers the legend, its item collection and the item
 * properties the panel shows.
 */
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Configuration.Legend
{
	internal class LegendConfiguration : ConfigurableProperty<Visualization, LegendSettings>
	{
		public LegendConfiguration(Visualization visualization) : base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName
		{
			get { return PropertyInvariantName.Legend; }
		}

		public override LegendSettings Get(Visualization modelSnapshot)
		{
			var legend = modelSnapshot.Legend;

			// Both arrays keep the order of legend.Items. An item hidden in the legend still
			// appears in the available list, with IsVisible false.
			var availableLegendItems = legend.Items
				.Select(ToAvailableLegendItem)
				.ToArray();

			var visibleLegendItems = legend.Items
				.Where(x => x.Visible)
				.Select(ToVisibleLegendItem)
				.ToArray();

			VisibleLegendItem ToVisibleLegendItem(LegendItem legendItem)
			{
				// This stays null for text, filtering and fitting model collection items, so the
				// panel offers them no extra options.
				ExtraConfiguration extraConfiguration = null;

				if (IsConfigurable(legendItem))
				{
					#pragma warning disable ELTENO002 // Visual-specific pull request exception.
					extraConfiguration = new ExtraConfiguration(legendItem.ShowTitle);
					#pragma warning restore ELTENO002 // Visual-specific pull request exception.

					var asAxisItem = legendItem as LegendAxisItem;
					// Only axis items with a main or additional axis selector get
					// ShowAxisSelector. For other items it stays unset.
					if (SupportsAxisConfiguration(asAxisItem))
					{
						extraConfiguration.ShowAxisSelector = asAxisItem?.ShowAxisSelector;
					}

					// ShowValuesHorizontally is filled only for items that can be shown
					// horizontally.
					if (legendItem.CanBeHorizontal)
					{
						#pragma warning disable ELTENO002 // Visual-specific pull request exception.
						extraConfiguration.ShowValuesHorizontally = legendItem.ShowSubItemsInHorizontalLegend;
						#pragma warning restore ELTENO002 // Visual-specific pull request exception.
					}
				}

				return new VisibleLegendItem(
					legendItem.Title,
					legendItem.Title,
					extraConfiguration
				);
			}

			AvailableLegendItem ToAvailableLegendItem(LegendItem legendItem)
			{
				// Reuses the visible-item conversion, then adds the item's current visibility.
				var to = ToVisibleLegendItem(legendItem);
				to.IsVisible = legendItem.Visible;
				return to;
			}

			return new LegendSettings(
				legend.Visible,
				availableLegendItems,
				visibleLegendItems,
				legend.Dock == LegendDock.Left ? LegendPosition.Left : LegendPosition.Right,
				legend.MaxValuesPerLegendItem
			);
		}

		public override (LegendSettings, bool) Set(LegendSettings settings)
		{
			var legend = Node.Legend;

			LegendItem GetLegendItem(string title)
			{
				// Titles are the matching key. With duplicate titles only the first item is found,
				// and an unknown title yields null.
				return legend.Items.FirstOrDefault(x => x.Title == title);
			}
			void SetLegendItem(VisibleLegendItem item)
			{
				var legendItem = GetLegendItem(item.Title);
				// Items without extra configuration, and items whose title no longer exists, are
				// skipped.
				if (legendItem != null && item.ExtraConfiguration != null)
				{
					if (item.ExtraConfiguration.ShowTitle.HasValue)
					{
						#pragma warning disable ELTENO002 // Visual-specific pull request exception.
						legendItem.ShowTitle = item.ExtraConfiguration.ShowTitle.Value;
						#pragma warning restore ELTENO002 // Visual-specific pull request exception.
					}

					// ShowAxisSelector is applied to any axis item that receives a value.
					if (legendItem is LegendAxisItem asAxisItem)
					{
						if (item.ExtraConfiguration.ShowAxisSelector.HasValue)
						{
							asAxisItem.ShowAxisSelector = item.ExtraConfiguration.ShowAxisSelector.Value;
						}
					}

					if (item.ExtraConfiguration.ShowValuesHorizontally.HasValue)
					{
						#pragma warning disable ELTENO002 // Visual-specific pull request exception.
						legendItem.ShowSubItemsInHorizontalLegend = item.ExtraConfiguration.ShowValuesHorizontally.Value;
						#pragma warning restore ELTENO002 // Visual-specific pull request exception.
					}
				}
			}

			// Legend visibility is always assigned, unlike the optional fields below.
			legend.Visible = settings.IsVisible;

			if (settings.Position.HasValue)
			{
				legend.Dock = settings.Position == LegendPosition.Left ? LegendDock.Left : LegendDock.Right;
			}

			// Visibility is applied before the per-item options. Entries with no IsVisible, or
			// with an unmatched title, are ignored.
			foreach (var availableItem in settings.AvailableLegendItems)
			{
				var legendItem = GetLegendItem(availableItem.Title);
				if (availableItem.IsVisible.HasValue && legendItem != null)
				{
					legendItem.Visible = availableItem.IsVisible.Value;
				}
			}

			foreach (var visibleItem in settings.VisibleLegendItems)
			{
				SetLegendItem(visibleItem);
			}

			// Values outside 1 to 250 are dropped without error. For example, 250 is stored, while
			// 251 or 0 leaves the current cap.
			if (settings.MaxNumberOfValues.HasValue)
			{
				var minValue = 1;
				var maxValue = 250;
				if (settings.MaxNumberOfValues.Value >= minValue && settings.MaxNumberOfValues.Value <= maxValue)
				{
					legend.MaxValuesPerLegendItem = settings.MaxNumberOfValues.Value;
				}
			}

			return (settings, false);
		}

		public static LegendConfiguration Create(Visualization visualization)
		{
			return new LegendConfiguration(visualization);
		}

		private static bool IsConfigurable(LegendItem legendItem)
		{
			// Text, filtering and fitting model collection items are the only kinds excluded.
			// Every other legend item is configurable.
			if (legendItem is LegendTextItem)
				return false;

			if (legendItem is LegendFilteringsItem)
				return false;

			#pragma warning disable ELTENO002 // Visual-specific pull request exception.
			if (legendItem is LegendFittingModelCollectionItem)
			#pragma warning restore ELTENO002 // Visual-specific pull request exception.
				return false;

			return true;
		}

		private static bool SupportsAxisConfiguration(LegendAxisItem legendAxisItem)
		{
			return legendAxisItem != null && (legendAxisItem.HasAxisSelector || legendAxisItem.HasAdditionalAxisSelectors);
		}

		public override Trigger GetOnChangeTrigger()
		{
			// Three triggers are combined. Item visibility and horizontal display are watched
			// across the visualization's subtree. The legend's visibility, dock and cap are
			// watched on the legend itself. Changes to the item collection are watched through its
			// Items property.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(Node, typeof(LegendItem), LegendItem.PropertyNames.Visible, LegendItem.PropertyNames.ShowSubItemsInHorizontalLegend),
				Trigger.CreatePropertyTrigger(Node.Legend, Visuals.Legend.PropertyNames.Visible, Visuals.Legend.PropertyNames.Dock, Visuals.Legend.PropertyNames.MaxValuesPerLegendItem),
				Trigger.CreatePropertyTrigger(Node.Legend.Items, Visuals.Legend.LegendItemCollection.PropertyNames.Items));
		}

		public override IEnumerable<string> GetSearchStrings(Visualization modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Properties.Resources.VisualizationPropertiesPanel_Legend_Header;
			yield return Properties.Resources.VisualizationPropertiesPanel_Legend_Position_Label;
			yield return Properties.Resources.VisualizationPropertiesPanel_Legend_Following_Legend_Items;

			// Each legend item's title is also searchable, so searching for an item title finds
			// this card.
			foreach (LegendItem legendItem in modelSnapshot.Legend.Items)
			{
				yield return legendItem.Title;
			}
		}
	}
}
