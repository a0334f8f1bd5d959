/*
 * Supplies the rows of a categorical list for a combination chart's scale axis. Each row is a
 * category key from a streamed snapshot list, shown as formatted text plus a series type and
 * color. Display entries read the scale axis inside the snapshot's Read callback to find its color
 * axis.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	internal sealed class CombinationChartScaleDockListViewValues : CategoricalValues<CategoryKey, SeriesAttributes>
	{
		private readonly CombinationChart combinationChart;
		/// <summary>
		/// Owned by this instance, and released in Dispose.
		/// </summary>
		private readonly StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> streamingSnapshotResult;

		public CombinationChartScaleDockListViewValues(CombinationChart combinationChart, StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> streamingSnapshotResult)
		{
			this.combinationChart = combinationChart;
			this.streamingSnapshotResult = streamingSnapshotResult;
		}

		public override int? Count
		{
			// Null, not zero, while the snapshot holds no list.
			get => this.streamingSnapshotResult.Value?.Count;
		}

		public override void Dispose()
		{
			this.streamingSnapshotResult.Dispose();
		}

		public override CategoryKey GetEntry(int rowIndex)
		{
			CategoryKey entry = this.streamingSnapshotResult.Value[rowIndex];
			return entry;
		}

		public override KeyValuePair<string, SeriesAttributes> GetDisplayEntry(int rowIndex)
		{
			CategoryKey categoryKey = this.streamingSnapshotResult.Value[rowIndex];
			// These defaults stay when the axis has no ColorAxis service or no categorical rule:
			// empty text and Color.Empty.
			string formattedCategoryKey = string.Empty;
			Color color = Color.Empty;
			this.streamingSnapshotResult.Read(scaleAxis =>
			{
				ColorAxis colorAxis = scaleAxis.Context.GetService<ColorAxis>();
				if (colorAxis != null)
				{
					formattedCategoryKey = colorAxis.FormatCategoryKey(categoryKey);
					CategoricalColorRule rule = colorAxis.Coloring.GetCategoricalColorRule();
					if (rule != null)
					{
						color = rule[categoryKey];
					}
				}
			});

			// The series type is looked up by the same key in the chart, outside the Read
			// callback.
			SeriesAttributes value = new SeriesAttributes(this.combinationChart.IndexedSeriesType[categoryKey], color);
			return new KeyValuePair<string, SeriesAttributes>(formattedCategoryKey, value);
		}
	}
}
