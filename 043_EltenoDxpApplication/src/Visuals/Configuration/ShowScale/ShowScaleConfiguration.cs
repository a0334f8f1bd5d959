/*
 * Exposes a map chart's ShowScale flag as a settings object. Get copies ShowScale into IsVisible,
 * Set writes a non-null IsVisible back to Node, and GetOnChangeTrigger watches that same property.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ShowScale
{
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	internal class ShowScaleConfiguration : ConfigurableProperty<MapChart, ShowScaleSettings>
	{
		/// <summary>
		/// Unlike most sibling configurations, this constructor is public, so instances can be made
		/// without Create.
		/// </summary>
		public ShowScaleConfiguration(MapChart mapChart) : base(mapChart)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.ShowScale;

		public static ShowScaleConfiguration Create(MapChart mapChart)
		{
			return new ShowScaleConfiguration(mapChart);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				Node,
				MapChart.PropertyNames.ShowScale);
		}

		public override IEnumerable<string> GetSearchStrings(MapChart modelSnapshot)
		{
			// The help header, the label and the Appearance tab title all lead to this property in
			// a search.
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Show_Scale_Help_Header;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Show_Scale_Label;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
		}

		public override (ShowScaleSettings, bool) Set(ShowScaleSettings setting)
		{
			// A null IsVisible means no change. Either way the incoming settings are echoed back
			// with false.
			if (setting.IsVisible != null)
			{
				Node.ShowScale = setting.IsVisible.Value;
			}
			return (setting, false);
		}

		public override ShowScaleSettings Get(MapChart visualizationSnapshot)
		{
			return new ShowScaleSettings()
			{
				IsVisible = visualizationSnapshot.ShowScale
			};
		}
	}
}
