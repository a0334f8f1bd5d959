/*
 * Shared base for shape properties of different visualization types. It fixes the invariant name
 * to Shape and supplies the search strings. It routes the generic Set through the abstract
 * SetShape, leaving Get, SetShape and the change trigger to each subclass.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Shape
{
	internal abstract class ShapeConfiguration<TVisualization> : ConfigurableProperty<TVisualization, ShapeSettings>
		where TVisualization : Visualization
	{
		protected ShapeConfiguration(TVisualization visualization) : base(visualization)
		{
			
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.Shape;
		public abstract override ShapeSettings Get(TVisualization visualizationSnapshot);
		public abstract void SetShape(ShapeSettings setting);
		public abstract override Trigger GetOnChangeTrigger();

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			// The three resource strings are yielded lazily, in this order, and are the same for
			// every subclass. The snapshot argument is not used.
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Shape_Help_Header;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Shape_Label;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
		}

		public override (ShapeSettings, bool) Set(ShapeSettings settings)
		{
			// Any exception from SetShape, such as an unparseable title, propagates out of Set.
			// Otherwise the settings are returned unchanged with false.
			SetShape(settings);
			return (settings, false);
		}
	}
}
