/*
 * Common base for bar width properties. It fixes the invariant name to BarWidth and the search
 * terms to the appearance tab and width label, leaving Get, Set and the change trigger to each
 * chart type.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarWidth
{
	/// <summary>
	/// Base bar width property,
	/// </summary>
	internal abstract class BarWidthConfiguration<TVisualization> : ConfigurableProperty<TVisualization, BarWidthSettings> where TVisualization : Visualization
	{
		protected BarWidthConfiguration(TVisualization visualization) : base(visualization) { }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.BarWidth;

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Resources.VisualizationPropertiesPanel_Bar_Width_Label;
		}
	}
}
