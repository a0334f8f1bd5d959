/*
 * Four nearly identical classes read and write the marker size of a box plot, a map marker layer,
 * a 3D scatter plot and a scatter plot, wrapping it in MarkerSizeSettings together with the
 * visualization's TypeId name. The shared abstract base supplies only the invariant name and the
 * search strings. Get, the change trigger and Set are repeated for each type because each one
 * reads a different concrete MarkerSize property and PropertyNames entry. Get converts the stored
 * size to a nullable double, and Set casts the requested double back to float.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.MarkerSize
{
	internal class BoxPlotMarkerSizeConfig : MarkerSizeConfiguration<BoxPlot>
	{
		public BoxPlotMarkerSizeConfig(BoxPlot visualization) : base(visualization)
		{
		}

		/// <summary>
		/// Get reads the snapshot that is passed in, not Node, so the returned settings reflect
		/// that snapshot.
		/// </summary>
		public override MarkerSizeSettings Get(BoxPlot visualizationSnapshot)
		{
			var value = (double?)visualizationSnapshot.MarkerSize;
			return new MarkerSizeSettings(visualizationSnapshot.TypeId.Name, value);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node,
				BoxPlot.PropertyNames.MarkerSize);

		public override (MarkerSizeSettings, bool) Set(MarkerSizeSettings settings)
		{
			// Only a present value is written, and the cast to float narrows the double, so a
			// value such as 2.5 stays exact while very fine fractions are rounded.
			if (settings.Value.HasValue)
				Node.MarkerSize = (float)settings.Value;

			return (settings, false);
		}
	}

	internal class MarkerLayerMarkerSizeConfig : MarkerSizeConfiguration<MarkerLayerVisualization>
	{
		public MarkerLayerMarkerSizeConfig(MarkerLayerVisualization visualization) : base(visualization)
		{
		}

		public override MarkerSizeSettings Get(MarkerLayerVisualization visualizationSnapshot)
		{
			var value = (double?)visualizationSnapshot.MarkerSize;
			return new MarkerSizeSettings(visualizationSnapshot.TypeId.Name, value);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node,
				MarkerLayerVisualization.PropertyNames.MarkerSize);

		public override (MarkerSizeSettings, bool) Set(MarkerSizeSettings settings)
		{
			// Same rule as the box plot: a null Value keeps the current marker size.
			if (settings.Value.HasValue)
				Node.MarkerSize = (float)settings.Value;

			return (settings, false);
		}
	}

	/// <summary>
	/// Base for the four marker-size classes: it fixes InvariantName to MarkerSize and supplies the
	/// three search strings, leaving Get, GetOnChangeTrigger and Set to each subclass.
	/// </summary>
	internal abstract class MarkerSizeConfiguration<TVisualization> : ConfigurableProperty<TVisualization, MarkerSizeSettings> where TVisualization : Visualization
	{
		protected MarkerSizeConfiguration(TVisualization visualization)
			: base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.MarkerSize;

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Properties.Resources.VisualizationPropertiesPanel_Marker_Size_Label;
			yield return Properties.Resources.VisualizationPropertiesPanel_Marker_Size_Short_Help;
		}
	}

	internal class ScatterPlot3DMarkerSizeConfig : MarkerSizeConfiguration<ScatterPlot3D>
	{
		public ScatterPlot3DMarkerSizeConfig(ScatterPlot3D visualization) : base(visualization)
		{
		}

		public override MarkerSizeSettings Get(ScatterPlot3D visualizationSnapshot)
		{
			var value = (double?)visualizationSnapshot.MarkerSize;
			return new MarkerSizeSettings(visualizationSnapshot.TypeId.Name, value);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node,
				ScatterPlot3D.PropertyNames.MarkerSize);

		public override (MarkerSizeSettings, bool) Set(MarkerSizeSettings settings)
		{
			// A null Value leaves the 3D plot's marker size as it is.
			if (settings.Value.HasValue)
				Node.MarkerSize = (float)settings.Value;

			return (settings, false);
		}
	}

	internal class ScatterPlotMarkerSizeConfig : MarkerSizeConfiguration<ScatterPlot>
	{
		public ScatterPlotMarkerSizeConfig(ScatterPlot visualization) : base(visualization)
		{
		}

		public override MarkerSizeSettings Get(ScatterPlot visualizationSnapshot)
		{
			var value = (double?)visualizationSnapshot.MarkerSize;
			return new MarkerSizeSettings(visualizationSnapshot.TypeId.Name, value);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node,
				ScatterPlot.PropertyNames.MarkerSize);

		public override (MarkerSizeSettings, bool) Set(MarkerSizeSettings settings)
		{
			// A null Value leaves the scatter plot's marker size as it is.
			if (settings.Value.HasValue)
				Node.MarkerSize = (float)settings.Value;

			return (settings, false);
		}
	}
}
