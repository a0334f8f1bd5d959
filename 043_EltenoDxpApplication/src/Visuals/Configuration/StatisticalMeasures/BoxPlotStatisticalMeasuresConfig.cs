/*
 * Maps a box plot's statistics table to the statistical-measures settings shown in the properties
 * panel, and writes edits back. Get and GetSearchStrings both pass the table's measure list
 * through BoxPlotPointPreference.GetExactMethodList and match the names against
 * BoxPlot.AvailableAggregationMethods, so the panel and search see the same visible measures in
 * the same order. Set changes the table's Measures list, SortMode and SortMeasure.
 * GetOnChangeTrigger watches those same properties so the panel is refreshed after any of them
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.StatisticalMeasures
{
	internal class BoxPlotStatisticalMeasuresConfig : StatisticalMeasuresConfiguration<BoxPlot>
	{
		private BoxPlotStatisticalMeasuresConfig(BoxPlot visualization)
			: base(visualization)
		{
		}

		public static BoxPlotStatisticalMeasuresConfig Create(BoxPlot boxPlotVisualization)
		{
			return new BoxPlotStatisticalMeasuresConfig(boxPlotVisualization);
		}

		public override StatisticalMeasuresSettings Get(BoxPlot visualizationSnapshot)
		{
			// measures holds every measure, with visible ones first in table order and then
			// unchecked ones; visibleMeasures holds only the visible measures in order.
			IList<Measures> measures = new List<Measures>();
			IList<VisibleMeasures> visibleMeasures = new List<VisibleMeasures>();
			IList<string> exactMethodList = BoxPlotPointPreference.GetExactMethodList(visualizationSnapshot.Table.Measures);
			// Works on a copy so matched methods can be removed without touching
			// BoxPlot.AvailableAggregationMethods. Because each match is removed, a name listed
			// twice becomes visible once, and names that are not available are skipped. Example:
			// available Median, Mean, Max with list Max, Median, Max gives visible Max, Median and
			// hidden Mean.
			List<IPublicMethod> remainingMethods = new List<IPublicMethod>(BoxPlot.AvailableAggregationMethods);
			foreach (string aggregationName in exactMethodList)
			{
				IPublicMethod publicMethod = remainingMethods.FirstOrDefault((IPublicMethod x) => x.Name == aggregationName);
				if (publicMethod != null)
				{
					measures.Add(new Measures(aggregationName, publicMethod.GetDisplayName(), isVisible: true));
					visibleMeasures.Add(new VisibleMeasures(aggregationName, publicMethod.GetDisplayName()));
					remainingMethods.Remove(publicMethod);
				}
			}
			// Whatever was not matched is offered unchecked, in its order within
			// AvailableAggregationMethods.
			foreach (IPublicMethod item in remainingMethods)
			{
				measures.Add(new Measures(item.Name, item.GetDisplayName(), isVisible: false));
			}
			string sortValue = visualizationSnapshot.Table.SortMeasure;
			// Every sort mode other than Ascending maps to Descending.
			SortingOrder order = ((visualizationSnapshot.Table.SortMode == BoxPlotSortMode.Ascending) ? SortingOrder.Ascending : SortingOrder.Descending);
			// The dropdown title is the display name of the measure whose merge key equals
			// SortMeasure. If none matches, the title is null while the value still carries
			// SortMeasure.
			return new StatisticalMeasuresSettings(measures.ToArray(), visibleMeasures.ToArray(), hasMovedMeasure: false, order, new StatisticalMeasuresDropdownOption(measures.FirstOrDefault((Measures x) => x.MergeKey == sortValue)?.Title, sortValue));
		}

		public override IEnumerable<string> GetSearchStrings(BoxPlot modelSnapshot)
		{
			foreach (string searchString in base.GetSearchStrings(modelSnapshot))
			{
				yield return searchString;
			}
			// Repeats Get's matching and removal so search yields display names only for visible
			// measures, each once, in the same order.
			List<IPublicMethod> remainingItems = new List<IPublicMethod>(BoxPlot.AvailableAggregationMethods);
			IList<string> exactMethodList = BoxPlotPointPreference.GetExactMethodList(modelSnapshot.Table.Measures);
			foreach (string aggregation in exactMethodList)
			{
				IPublicMethod item = remainingItems.FirstOrDefault((IPublicMethod x) => x.Name == aggregation);
				if (item != null)
				{
					yield return item.GetDisplayName();
					remainingItems.Remove(item);
				}
			}
		}

		public override Trigger GetOnChangeTrigger()
		{
			BoxPlot boxPlot = base.Node;
			// Watches the sort properties on the table and the items of its Measures list, which
			// are the inputs Get reads.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(boxPlot.Table, BoxPlotStatisticsTable.PropertyNames.SortMeasure, BoxPlotStatisticsTable.PropertyNames.SortMode), Trigger.CreatePropertyTrigger(boxPlot.Table.Measures, DocumentNodeListBase<string>.PropertyNames.Items));
		}

		public override (StatisticalMeasuresSettings, bool) Set(StatisticalMeasuresSettings setting)
		{
			// A moved measure means the order changed, so the whole Measures list is rewritten
			// from VisibleMeasures in the given order. Otherwise each measure is toggled one at a
			// time and the existing list order is kept.
			if (setting.HasMovedMeasure.HasValue && setting.HasMovedMeasure.Value)
			{
				IEnumerable<string> mergeKeys = setting.VisibleMeasures.Select((VisibleMeasures item) => item.MergeKey);
				base.Node.Table.Measures.ReplaceAll(mergeKeys);
			}
			else
			{
				foreach (Measures availableMeasure in setting.AvailableMeasures)
				{
					HandleItemVisibility(availableMeasure);
				}
			}
			if (setting.Order.HasValue)
			{
				BoxPlotStatisticsTable table = base.Node.Table;
				SortingOrder? order = setting.Order;
				// Inside the HasValue check this reduces to Ascending versus anything else, which
				// becomes Descending.
				table.SortMode = (((order.GetValueOrDefault() == SortingOrder.Ascending) & order.HasValue) ? BoxPlotSortMode.Ascending : BoxPlotSortMode.Descending);
			}
			// A null SortBy leaves SortMeasure unchanged.
			if (setting.SortBy != null)
			{
				base.Node.Table.SortMeasure = setting.SortBy.Value;
			}
			return (setting: setting, overwrite: false);
		}

		private void HandleItemVisibility(Measures item)
		{
			// A null IsVisible means no change for this measure.
			if (!item.IsVisible.HasValue)
			{
				return;
			}
			if (item.IsVisible.Value)
			{
				// The Contains check keeps a merge key from being added twice; likewise, removal
				// only happens when the key is present.
				if (!base.Node.Table.Measures.Contains(item.MergeKey))
				{
					base.Node.Table.Measures.Add(item.MergeKey);
				}
			}
			else if (base.Node.Table.Measures.Contains(item.MergeKey))
			{
				base.Node.Table.Measures.Remove(item.MergeKey);
			}
		}
	}
}
