/*
 * Maps a summary table's aggregation columns to the statistical-measures settings and applies
 * edits back to that column list. Get lists the current columns as visible measures keyed by
 * method name, then appends every available aggregation as hidden. Set either reorders the column
 * list or adds and removes single columns. GetOnChangeTrigger watches the items of the
 * Aggregations list.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.StatisticalMeasures
{
	internal class SummaryTableStatisticalMeasuresConfig : StatisticalMeasuresConfiguration<SummaryTable>
	{
		private SummaryTableStatisticalMeasuresConfig(SummaryTable visualization)
			: base(visualization)
		{
		}

		public static SummaryTableStatisticalMeasuresConfig Create(SummaryTable summaryTableVisualization)
		{
			return new SummaryTableStatisticalMeasuresConfig(summaryTableVisualization);
		}

		public override StatisticalMeasuresSettings Get(SummaryTable visualizationSnapshot)
		{
			IList<Measures> measures = new List<Measures>();
			IList<VisibleMeasures> visibleMeasures = new List<VisibleMeasures>();
			foreach (SummaryTableAggregationColumn aggregation in visualizationSnapshot.Aggregations)
			{
				// Display names come from the column's method name together with its own
				// DisplayName, so the visible list shows the same caption as search.
				measures.Add(new Measures(aggregation.MethodName, PublicMethodExtensions.GetDisplayName(aggregation.MethodName, aggregation.DisplayName), isVisible: true));
				visibleMeasures.Add(new VisibleMeasures(aggregation.MethodName, PublicMethodExtensions.GetDisplayName(aggregation.MethodName, aggregation.DisplayName)));
			}
			foreach (IPublicMethod availableAggregation in visualizationSnapshot.AvailableAggregations)
			{
				// Every entry of AvailableAggregations is appended as hidden. No sort order or
				// sort dropdown is offered, hence the two nulls below.
				measures.Add(new Measures(availableAggregation.Name, availableAggregation.GetDisplayName(), isVisible: false));
			}
			return new StatisticalMeasuresSettings(measures.ToArray(), visibleMeasures.ToArray(), hasMovedMeasure: false, null, null);
		}

		public override IEnumerable<string> GetSearchStrings(SummaryTable modelSnapshot)
		{
			foreach (string searchString in base.GetSearchStrings(modelSnapshot))
			{
				yield return searchString;
			}
			foreach (SummaryTableAggregationColumn aggregation in modelSnapshot.Aggregations)
			{
				// Yields the same captions Get uses for visible measures, after the base header
				// strings.
				yield return PublicMethodExtensions.GetDisplayName(aggregation.MethodName, aggregation.DisplayName);
			}
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(base.Node.Aggregations, DocumentNodeListBase<SummaryTableAggregationColumn>.PropertyNames.Items);
		}

		public override (StatisticalMeasuresSettings, bool) Set(StatisticalMeasuresSettings setting)
		{
			if (setting.HasMovedMeasure.HasValue && setting.HasMovedMeasure.Value)
			{
				// Each visible merge key is resolved to the existing column with that method name,
				// so ReplaceAll reorders the same column objects rather than building new ones.
				IEnumerable<SummaryTableAggregationColumn> aggregations = setting.VisibleMeasures.Select((VisibleMeasures item) => base.Node.Aggregations.Find(delegate(SummaryTableAggregationColumn col)
				{
					string mergeKey = col.MethodName;
					return mergeKey == item.MergeKey;
				}));
				base.Node.Aggregations.ReplaceAll(aggregations);
			}
			else
			{
				// Without a move, visibility changes are applied measure by measure.
				foreach (Measures availableMeasure in setting.AvailableMeasures)
				{
					HandleItemVisibility(availableMeasure);
				}
			}
			return (setting: setting, overwrite: false);
		}

		private void HandleItemVisibility(Measures item)
		{
			// The column is looked up before IsVisible is checked; the lookup result decides
			// between adding and removing.
			SummaryTableAggregationColumn summaryTableAggregationColumn = base.Node.Aggregations.Find(delegate(SummaryTableAggregationColumn col)
			{
				string mergeKey = col.MethodName;
				return mergeKey == item.MergeKey;
			});
			if (!item.IsVisible.HasValue)
			{
				return;
			}
			if (item.IsVisible.Value)
			{
				// A new column is created only when none exists for this method, so a repeated
				// visible flag adds nothing.
				if (summaryTableAggregationColumn == null)
				{
					base.Node.Aggregations.AddNew(item.MergeKey);
				}
			}
			else if (summaryTableAggregationColumn != null)
			{
				// Hiding removes the found column; hiding a measure that has no column changes
				// nothing.
				base.Node.Aggregations.Remove(summaryTableAggregationColumn);
			}
		}
	}
}
