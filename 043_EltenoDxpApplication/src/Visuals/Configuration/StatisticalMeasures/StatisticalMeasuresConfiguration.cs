/*
 * Base for the statistical-measures configurations. It fixes the property's invariant name and
 * yields the header and configuration-tab captions as search strings, which subclasses extend with
 * their own visible measure names.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.StatisticalMeasures
{
	internal abstract class StatisticalMeasuresConfiguration<TVisualization> : ConfigurableProperty<TVisualization, StatisticalMeasuresSettings> where TVisualization : Visualization
	{
		public override PropertyInvariantName InvariantName => PropertyInvariantName.StatisticalMeasures;

		protected StatisticalMeasuresConfiguration(TVisualization visualization)
			: base(visualization)
		{
		}

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_StatisticalMeasures_Header;
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
		}
	}
}
