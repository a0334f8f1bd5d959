using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// Row provider for the scale dock list of a chart that is no combination chart: each row
	/// shows a category with its color. It owns the snapshot and disposes it with itself.
	/// </summary>
	internal sealed class ScaleDockListViewValues : CategoricalValues<CategoryKey, Color>
	{
		private readonly StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> streamingSnapshotResult;

		public ScaleDockListViewValues(StreamingSnapshotResult<ScaleAxis, List<CategoryKey>> streamingSnapshotResult)
		{
			this.streamingSnapshotResult = streamingSnapshotResult;
		}

		public override int? Count
		{
			// Null while the snapshot has no value, so the row count is unknown rather than zero.
			get => this.streamingSnapshotResult.Value?.Count;
		}

		public override void Dispose()
		{
			this.streamingSnapshotResult.Dispose();
		}

		public override CategoryKey GetEntry(int rowIndex)
		{
			return this.streamingSnapshotResult.Value[rowIndex];
		}

		public override KeyValuePair<string, Color> GetDisplayEntry(int rowIndex)
		{
			CategoryKey categoryKey = this.streamingSnapshotResult.Value[rowIndex];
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

			return new KeyValuePair<string, Color>(formattedCategoryKey, color);
		}
	}
}
