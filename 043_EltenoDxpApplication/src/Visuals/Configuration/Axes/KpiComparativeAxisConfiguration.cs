/*
 * Configures the KPI comparative axis by binding the shared KPI formatting configuration to the
 * visualization's comparative axis.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	internal sealed class KpiComparativeAxisConfiguration : KpiFormattingAxisConfiguration<KpiComparativeAxis>
	{
		public KpiComparativeAxisConfiguration(KpiVisualization kpiVisualization)
			: base(kpiVisualization, kpiVisualization.ComparativeAxis)
		{
		}

		public override PropertyInvariantName InvariantName
		{
			get
			{
				return PropertyInvariantName.KpiComparativeAxis;
			}
		}

		/// <summary>
		/// Yields the terms that let a panel search find this property. The last term is the
		/// comparative axis expression taken from the given snapshot.
		/// </summary>
		public override IEnumerable<string> GetSearchStrings(KpiVisualization modelSnapshot)
		{
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_KpiComparativeAxis_Header;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			yield return modelSnapshot.ComparativeAxis.Expression;
		}
	}
}
