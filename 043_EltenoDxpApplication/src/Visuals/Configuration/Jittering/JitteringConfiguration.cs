/*
 * Common base for the jittering configurations. It fixes the property name to Jittering, supplies
 * the search terms shared by every visual, and holds the tolerance that subclasses use to decide
 * whether their axes start locked.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Configuration.Jittering
{
	internal abstract class JitteringConfiguration<TVisualization> : ConfigurableProperty<TVisualization, JitteringSettings> where TVisualization : Visualization
	{
		/// <summary>
		/// Two jitter values closer than this, such as 0.1 and 0.1005, count as equal.
		/// </summary>
		protected const double LockValuesPrecision = 0.001;

		public override PropertyInvariantName InvariantName
		{
			get { return PropertyInvariantName.Jittering; }
		}

		protected JitteringConfiguration(TVisualization visualization) : base(visualization)
		{
		}

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Properties.Resources.VisualizationPropertiesPanel_Jittering_Card_Header;
			yield return Properties.Resources.VisualizationPropertiesPanel_Jittering_Lock_Sliders;
			yield return Properties.Resources.VisualizationPropertiesPanel_Jittering_Search_terms;
		}
	}
}
