/*
 * Binds a map chart's ShowLayerHandler flag to the panel's show-layers-control setting. Get copies
 * the flag into the settings, and Set writes it back only when a value is given. The trigger
 * re-reads the setting whenever ShowLayerHandler changes on the chart.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.LayersControl
{
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	internal class ShowLayersControlConfiguration : ConfigurableProperty<MapChart, ShowLayersControlSettings>
	{
		public ShowLayersControlConfiguration(MapChart visualization) : base (visualization)
		{
		}

		public override PropertyInvariantName InvariantName
		{
			get { return PropertyInvariantName.ShowLayersControl; }
		}

		/// <summary>
		/// Returns Node, which is already typed as MapChart.
		/// </summary>
		private MapChart MapChart => Node;

		public static ShowLayersControlConfiguration Create(MapChart visualization)
		{
			return new ShowLayersControlConfiguration(visualization);
		}

		public override ShowLayersControlSettings Get(MapChart visualizationSnapshot)
		{
			return new ShowLayersControlSettings(visualizationSnapshot.ShowLayerHandler);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(MapChart, MapChart.PropertyNames.ShowLayerHandler);
		}

		/// <summary>
		/// The search terms cover only the configuration tab and the layers control label.
		/// </summary>
		public override IEnumerable<string> GetSearchStrings(MapChart modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_Show_Layers_Control_Label;
		}

		public override (ShowLayersControlSettings, bool) Set(ShowLayersControlSettings settings)
		{
			// A null Visible leaves the chart unchanged. Either way, the settings are returned as
			// given, together with false.
			if (settings.Visible.HasValue)
			{
				MapChart.ShowLayerHandler = settings.Visible.Value;
			}

			return (settings, false);
		}
	}
}
