/*
 * Shared base for bar orientation properties on any Visualization type. It fixes the invariant
 * name and the search terms, and implements Set by delegating to SetOrientation. Each chart type
 * supplies SetOrientation, Get and the change trigger for its own orientation field.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BarOrientation
{
	/// <summary>
	/// Base property model for BarOrientation property
	/// </summary>
	internal abstract class BarOrientationConfiguration<TVisualization> : ConfigurableProperty<TVisualization, BarOrientationSettings> where TVisualization : Visualization
	{
		protected BarOrientationConfiguration(TVisualization visualization) : base(visualization) { }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.BarOrientation;

		public abstract override BarOrientationSettings Get(TVisualization visualizationSnapshot);

		public abstract void SetOrientation(BarOrientationSettings setting);

		public abstract override Trigger GetOnChangeTrigger();

		/// <summary>
		/// Search terms: the appearance tab, the orientation label and both option names.
		/// </summary>
		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Resources.VisualizationPropertiesPanel_Bar_Orientation_Label;
			yield return Resources.VisualizationPropertiesPanel_Bar_Orientation_Horizontal;
			yield return Resources.VisualizationPropertiesPanel_Bar_Orientation_Vertical;
		}

		/// <summary>
		/// The subclass's SetOrientation does the write. The result is the same settings object
		/// paired with false.
		/// </summary>
		public override (BarOrientationSettings, bool) Set(BarOrientationSettings settings)
		{
			SetOrientation(settings);
			return (settings, false);
		}
	}
}
