/*
 * Configures how markers on a scatter layer rotate: the expression on its marker rotation axis and
 * the clockwise direction. Create accepts any IHasScatterLayer and binds to its ScatterLayer, so
 * Node here is the layer, not the visualization. GetAxes exposes the rotation axis under the card
 * header key, and the trigger watches both the expression and the direction on that axis.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.RotateBy
{
	internal class RotateByConfiguration : ConfigurableProperty<ScatterLayer, RotateBySettings>
	{
		public static RotateByConfiguration Create(IHasScatterLayer visualization)
			=> new RotateByConfiguration(visualization.ScatterLayer);

		private RotateByConfiguration(ScatterLayer scatterLayer)
			: base(scatterLayer)
		{ }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.RotateBy;

		public override RotateBySettings Get(ScatterLayer modelSnapshot)
		{
			var maxRotateAxis = modelSnapshot.MarkerRotationAxis;
			return new RotateBySettings(
				maxRotateAxis.Expression,
				maxRotateAxis.RotateClockwise);
		}

		public override Dictionary<AxisTrayKey, Axis> GetAxes()
			=> new Dictionary<AxisTrayKey, Axis>
			{
				{ AxisTrayKey.CardHeader, Node.MarkerRotationAxis },
			};

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node.MarkerRotationAxis,
				Axis.PropertyNames.Expression,
				MarkerRotationAxis.PropertyNames.RotateClockwise);

		public override IEnumerable<string> GetSearchStrings(ScatterLayer modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_RotateBy_Card_Header;
			yield return Properties.Resources.VisualizationPropertiesPanel_RotateBy_Clockwise;
			yield return Properties.Resources.VisualizationPropertiesPanel_RotateBy_CounterClockwise;
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Properties.Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			// The current axis expression is itself a search string, so searching for text in the
			// expression finds this card.
			yield return modelSnapshot.MarkerRotationAxis.Expression;
		}

		public override (RotateBySettings, bool) Set(RotateBySettings settings)
		{
			var maxRotateAxis = Node.MarkerRotationAxis;

			if (settings.RotateClockwise.HasValue)
			{
				maxRotateAxis.RotateClockwise = settings.RotateClockwise.Value;
			}

			// Each field is applied only when present, so a settings object that carries just the
			// direction keeps the expression as it is.
			if (settings.Expression != null)
			{
				maxRotateAxis.Expression = settings.Expression;
			}

			return (settings, false);
		}
	}
}
