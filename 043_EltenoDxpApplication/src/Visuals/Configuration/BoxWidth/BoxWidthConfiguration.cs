/*
 * Box width property for a BoxPlot. It reads BoxWidth into BoxWidthSettings, writes it back
 * narrowed to float when a value is present, and watches BoxWidth for changes.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BoxWidth
{
	internal class BoxWidthConfiguration : ConfigurableProperty<BoxPlot, BoxWidthSettings>
	{
		private BoxWidthConfiguration(BoxPlot boxPlot) : base(boxPlot) {}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.BoxWidth;

		public static BoxWidthConfiguration Create(BoxPlot boxPlot)
		{
			return new BoxWidthConfiguration(boxPlot);
		}

		public override BoxWidthSettings Get(BoxPlot boxPlot)
		{
			return new BoxWidthSettings(boxPlot.BoxWidth);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node, BoxPlot.PropertyNames.BoxWidth);
		}

		/// <summary>
		/// Search terms: the appearance tab and the box width label.
		/// </summary>
		public override IEnumerable<string> GetSearchStrings(BoxPlot modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Resources.VisualizationPropertiesPanel_Box_Width_Label;
		}

		/// <summary>
		/// An empty value leaves BoxWidth unchanged. The incoming settings are returned with false.
		/// </summary>
		public override (BoxWidthSettings, bool) Set(BoxWidthSettings settings)
		{
			if (settings.Value.HasValue)
			{
				Node.BoxWidth = (float)settings.Value.Value;
			}
			return (settings, false);
		}
	}
}
