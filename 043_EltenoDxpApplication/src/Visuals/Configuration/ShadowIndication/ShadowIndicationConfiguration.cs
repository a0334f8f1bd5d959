/*
 * Exposes a bar chart's shadow-bar switch as a configurable property. Get reads ShowShadowBars
 * from a snapshot into a ShadowIndicationSettings, Set writes it back to Node, and
 * GetOnChangeTrigger watches that same property so the settings can be read again after a change.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.ShadowIndication
{
	internal sealed class ShadowIndicationConfiguration : ConfigurableProperty<BarChart, ShadowIndicationSettings>
	{
		public static ShadowIndicationConfiguration Create(BarChart barChart)
		{
			return new ShadowIndicationConfiguration(barChart);
		}
		private ShadowIndicationConfiguration(BarChart barChart) : base(barChart)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.ShadowIndication;

		public override ShadowIndicationSettings Get(BarChart barChart)
		{
			return GetSettings(barChart);
		}

		public override Trigger GetOnChangeTrigger()
		{
			// Only the ShowShadowBars property of Node is watched, so changes elsewhere on the
			// chart do not fire this trigger.
			return Trigger.CreatePropertyTrigger(Node, BarChart.PropertyNames.ShowShadowBars);
		}

		public override IEnumerable<string> GetSearchStrings(BarChart modelSnapshot)
		{
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_ShadowIndication_Card_Header;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_ShadowIndication_Search_Terms;
		}

		public override (ShadowIndicationSettings, bool) Set(ShadowIndicationSettings settings)
		{
			// A null IsEnabled means "no value given", and the chart keeps its current setting.
			// The settings are always returned as passed, with false.
			if (settings.IsEnabled != null)
			{
				Node.ShowShadowBars = settings.IsEnabled.Value;
			}
			return (settings: settings, false);
		}

		private ShadowIndicationSettings GetSettings(DocumentNode visualizationSnapshot)
		{
			// The explicit cast throws InvalidCastException if the node is not a BarChart. Callers
			// here always pass a BarChart.
			var barChartSnapshot = (BarChart)visualizationSnapshot;
			return new ShadowIndicationSettings(barChartSnapshot.ShowShadowBars);
		}
	}
}
