/*
 * Binds the KPI formatting-axis configuration to the visualization's Y axis under the KpiY axis
 * property name, and supplies four panel labels plus the current axis expression as search terms.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	internal class KpiYAxisConfiguration : KpiFormattingAxisConfiguration<KpiYAxis>
	{
		public KpiYAxisConfiguration(KpiVisualization kpiVisualization)
			: base(kpiVisualization, kpiVisualization.YAxis)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.KpiYAxis;

		public override IEnumerable<string> GetSearchStrings(KpiVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_Kpi_Value_Axis_Label;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			yield return Resources.VisualizationPropertiesPanel_Axis_Format_Header;
			// The live expression is yielded last, so typing the expression text in the panel
			// search also finds this card.
			yield return modelSnapshot.YAxis.Expression;
		}
	}
}
