/*
 * Binds a pie chart's sector size axis expression to SectorSizeBySettings. Get and Set read and
 * write the expression, GetAxes exposes the axis under the card header key, and the trigger fires
 * when the expression changes.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.SectorSizeBy
{
	internal sealed class SectorSizeByConfiguration : ConfigurableProperty<PieChart, SectorSizeBySettings>
	{
		private SectorSizeByConfiguration(PieChart pieChart)
			: base(pieChart)
		{ }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.SectorSizeBy;

		public static SectorSizeByConfiguration Create(PieChart pieChart)
			=> new SectorSizeByConfiguration(pieChart);

		public override SectorSizeBySettings Get(PieChart pieChart)
			=> new SectorSizeBySettings(pieChart.SectorSizeAxis.Expression);

		public override Dictionary<AxisTrayKey, Axis> GetAxes()
			=> new Dictionary<AxisTrayKey, Axis> { { AxisTrayKey.CardHeader, Node.SectorSizeAxis } };

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(Node.SectorSizeAxis, Axis.PropertyNames.Expression);

		public override IEnumerable<string> GetSearchStrings(PieChart modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Properties.Resources.VisualizationPropertiesPanel_SectorSizeBy_Card_Header;
			yield return Properties.Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			// The current expression is also returned as a search term, so the card can be found
			// by its content.
			yield return modelSnapshot.SectorSizeAxis.Expression;
		}

		public override (SectorSizeBySettings, bool) Set(SectorSizeBySettings settings)
		{
			// A null expression keeps the current one; any non-null string, including an empty
			// one, replaces it.
			if (settings.Expression != null)
				Node.SectorSizeAxis.Expression = settings.Expression;

			return (settings, false);
		}
	}
}
