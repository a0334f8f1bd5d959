/*
 * Exposes a KPI visualization's tile axis as the Tile by property. Get reads the axis expression,
 * and Set writes it back only when it is non-null and categorical. GetAxes registers the same axis
 * under the card header tray key.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.TileBy
{
	internal class TileByConfiguration : ConfigurableProperty<KpiVisualization, TileBySettings>
	{
		public TileByConfiguration(KpiVisualization kpiVisualization)
			: base(kpiVisualization)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.TileBy;

		public override TileBySettings Get(KpiVisualization kpiVisualization)
		{
			return new TileBySettings(kpiVisualization.TileAxis.Expression);
		}

		public override (TileBySettings, bool) Set(TileBySettings settings)
		{
			// A null or non-categorical expression is ignored and the current tile axis expression
			// is kept; the incoming settings are still returned.
			if (settings.Expression != null && settings.Expression.IsCategorical())
			{
				base.Node.TileAxis.Expression = settings.Expression;
			}
			return (setting: settings, overwrite: false);
		}

		public override Dictionary<AxisTrayKey, Axis> GetAxes()
		{
			return new Dictionary<AxisTrayKey, Axis>
			{
				[AxisTrayKey.CardHeader] = base.Node.TileAxis
			};
		}

		public override Trigger GetOnChangeTrigger()
		{
			// Returns NeverTrigger instead of a property trigger on the tile axis.
			return Trigger.NeverTrigger;
		}

		public override IEnumerable<string> GetSearchStrings(KpiVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			yield return Resources.VisualizationPropertiesPanel_Tile_By_Help_Header;
			yield return Resources.VisualizationPropertiesPanel_Tile_By_Label;
			// The current axis expression is searchable alongside the fixed captions.
			yield return modelSnapshot.TileAxis.Expression;
		}
	}
}
