/*
 * Exposes whether a map chart shows its search field. Get wraps the snapshot's ShowSearchField in
 * ShowSearchFieldSettings, Set applies a non-null Show value to Node, and the trigger watches
 * ShowSearchField so a change prompts a new read.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ShowSearchField
{
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	internal class ShowSearchFieldConfiguration : ConfigurableProperty<MapChart, ShowSearchFieldSettings>
	{
		/// <summary>
		/// This constructor is public, as well as the Create factory below.
		/// </summary>
		public ShowSearchFieldConfiguration(MapChart visualization) : base(visualization)
		{
			
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.ShowSearchField;

		public static ShowSearchFieldConfiguration Create(MapChart mapChart)
		{
			return new ShowSearchFieldConfiguration(mapChart);
		}

		public override ShowSearchFieldSettings Get(MapChart visualizationSnapshot)
		{
			return new ShowSearchFieldSettings(visualizationSnapshot.ShowSearchField);
		}

		public override IEnumerable<string> GetSearchStrings(MapChart modelSnapshot)
		{
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Show_Search_Field_Help_Header;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Show_Search_Field_Label;
			// Unlike the scale toggle, this property is listed under the Configuration tab.
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
		}

		public override (ShowSearchFieldSettings, bool) Set(ShowSearchFieldSettings settings)
		{
			// When Show is null, the chart's setting is kept. The settings come back unchanged
			// with false.
			if (settings.Show != null)
			{
				Node.ShowSearchField = settings.Show.Value;
			}
			return (settings, false);
		}
		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				Node,
				MapChart.PropertyNames.ShowSearchField);
		}
	}
}
