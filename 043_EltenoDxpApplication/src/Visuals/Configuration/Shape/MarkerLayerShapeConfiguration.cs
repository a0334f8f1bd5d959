/*
 * Exposes the default marker shape of a marker-layer map visualization as a choice list. Get
 * builds one ShapeItem per shape in a default MarkerShapePalette and marks the one that matches
 * the axis's default shape. SetShape turns the chosen item's Title back into a MarkerType and
 * replaces the default shape. The item title is the enum name, so the enum's ToString and
 * Enum.TryParse have to round-trip.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Shape
{
	internal class MarkerLayerShapeConfiguration : ShapeConfiguration<MarkerLayerVisualization>
	{
		protected MarkerLayerShapeConfiguration(MarkerLayerVisualization visualization) : base(visualization)
		{
		}

		public static MarkerLayerShapeConfiguration Create(MarkerLayerVisualization visualization)
		{
			return new MarkerLayerShapeConfiguration(visualization);
		}

		public override ShapeSettings Get(MarkerLayerVisualization visualizationSnapshot)
		{
			// Closure - local function
			ShapeItem getShapeItem(MarkerType markerType)
			{
				// Every item is compared with the snapshot's current default shape. At most one
				// palette entry is selected, and none is if the current type is not in the
				// palette.
				var isSelected = markerType == visualizationSnapshot.ShapeAxis.DefaultShape.MarkerType;
				return new ShapeItem(markerType.ToString(), markerType.ToString(), isSelected);
			}

			ShapeItem[] GetStandardShapes()
			{
				var markerPalette = new MarkerShapePalette();
				// SetDefault fills the new palette, so the list comes from the default palette and
				// not from the layer's own palette.
				markerPalette.SetDefault();
				return markerPalette.Shapes
					.Select(markerType => getShapeItem(markerType))
					.ToArray();
			}

			var shapes = GetStandardShapes();
			// The current item is built with the same helper, so it always reports isSelected
			// true.
			var currentShapeItem = getShapeItem(visualizationSnapshot.ShapeAxis.DefaultShape.MarkerType);
			// The third argument is true only when the layer's MarkerClass is Simple. The runtime
			// type name is wrapped in IgnoreObject.
			return new ShapeSettings(shapes, new IgnoreObject<string>(visualizationSnapshot.GetType().ToString()), visualizationSnapshot.MarkerClass == MarkerClass.Simple, currentShapeItem);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				Node.ShapeAxis,
				ShapeAxis.PropertyNames.DefaultShape,
				Axis.PropertyNames.Expression);
		}

		public override void SetShape(ShapeSettings setting)
		{
			MarkerType GetMarkerType(string title)
			{
				if (Enum.TryParse(title, out MarkerType shape))
				{
					return shape;
				}
				// If a title is not a MarkerType name, this throws ArgumentOutOfRangeException
				// with the title as the parameter name, and the shape is left unchanged.
				throw new ArgumentOutOfRangeException(title);
			}
			var newMarkerType = GetMarkerType(setting.CurrentShape.Title);
			Node.ShapeAxis.DefaultShape = new MarkerShape(newMarkerType);
		}
	}
}
