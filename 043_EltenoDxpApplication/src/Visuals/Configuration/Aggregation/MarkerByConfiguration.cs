/*
 * Marker-by form of the aggregation property. Search strings pair localized panel labels with the
 * axis's current expression, and Set copies a non-null expression onto the axis picked for the
 * held node.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal abstract class MarkerByConfiguration<TVisualization>
		: AggregationConfiguration<MarkerBySettings, TVisualization>
		where TVisualization : Visualization
	{
		protected MarkerByConfiguration(TVisualization visualization)
			: base(visualization) { }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.MarkerBy;

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_MarkerBy_Header;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			// The final term is read from the snapshot passed in, not from the held node, so it
			// reflects that snapshot's expression.
			yield return GetGroupByAxis(modelSnapshot).Expression;
		}

		public override (MarkerBySettings, bool) Set(MarkerBySettings markerBySettings)
		{
			var axis = GetGroupByAxis(Node);
			// A null expression means no change. The settings go back unchanged with false.
			if (markerBySettings.Expression != null)
				axis.Expression = markerBySettings.Expression;

			return (markerBySettings, false);
		}

		internal override MarkerBySettings GetSettings(string expression)
		{
			return new MarkerBySettings(expression);
		}
	}
}
