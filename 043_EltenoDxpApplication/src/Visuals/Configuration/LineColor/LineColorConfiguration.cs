/*
 * Binds a sparkline miniature's line colour to the panel as an HTML colour string. Get converts
 * the stored Color with ColorTranslator.ToHtml, and Set parses the string back with FromHtml. The
 * trigger fires when LineColor changes.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Configuration.LineColor
{
	internal class LineColorConfiguration : ConfigurableProperty<SparklineMiniatureVisualization, LineColorSettings>
	{
		public LineColorConfiguration(SparklineMiniatureVisualization visualization) : base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName
		{
			get { return PropertyInvariantName.LineColor; }
		}

		public override LineColorSettings Get(SparklineMiniatureVisualization visualizationSnapshot)
		{
			// ToHtml gives a name for named colours and a #RRGGBB form for others, so the panel
			// may see either form.
			return new LineColorSettings(ColorTranslator.ToHtml(visualizationSnapshot.LineColor));
		}

		public override IEnumerable<string> GetSearchStrings(SparklineMiniatureVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Line_Color_Label;
			yield return Resources.VisualizationPropertiesPanel_Line_Color_Help_Header;
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
		}

		public override (LineColorSettings, bool) Set(LineColorSettings settings)
		{
			// Any parse failure is swallowed. The node keeps its previous colour, and the settings
			// are still returned unchanged with false.
			try
			{
				#pragma warning disable ELTENO002 // Visual-specific pull request exception.
				Node.LineColor = ColorTranslator.FromHtml(settings.Color);
				#pragma warning restore ELTENO002 // Visual-specific pull request exception.
			}
			catch
			{ } //silent fail. Color object will be null in the case of user going back while in configuration window.
			return (settings, false);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(Node, SparklineMiniatureVisualization.PropertyNames.LineColor);
		}
	}
}
