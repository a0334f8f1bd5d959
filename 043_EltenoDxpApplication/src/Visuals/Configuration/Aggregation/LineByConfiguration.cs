/*
 * Line-by form of the aggregation property. Search strings pair localized panel labels with the
 * axis's current expression. Set writes a new expression back onto the axis that GetGroupByAxis
 * returns for the held node.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal abstract class LineByConfiguration<TVisualization>
		: AggregationConfiguration<LineBySettings, TVisualization>
		where TVisualization : Visualization
	{
		protected LineByConfiguration(TVisualization visualization)
			: base(visualization) { }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.LineBy;

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_LineBy_Header;
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			yield return GetGroupByAxis(modelSnapshot).Expression;
		}

		public override (LineBySettings, bool) Set(LineBySettings lineBySettings)
		{
			var axis = GetGroupByAxis(Node);
			// A null expression leaves the axis untouched. The incoming settings are returned as
			// they are, with false, in every case.
			if (lineBySettings.Expression != null)
				axis.Expression = lineBySettings.Expression;

			return (lineBySettings, false);
		}

		internal override LineBySettings GetSettings(string expression)
		{
			return new LineBySettings(expression);
		}
	}
}
