/*
 * Exposes the default marker shape of a 2D scatter plot as a choice list. Get turns each
 * MarkerType of a default-initialised MarkerShapePalette into a ShapeItem titled with the enum
 * name, marking the one equal to the axis's current default. SetShape parses the selected Title
 * back into a MarkerType and assigns a new MarkerShape. The trigger watches the shape axis's
 * DefaultShape and Expression.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Shape
{
	internal class ScatterPlotShapeConfiguration : ShapeConfiguration<ScatterPlot>
	{
		protected ScatterPlotShapeConfiguration(ScatterPlot scatterPlot) : base(scatterPlot)
		{
		}

		public static ScatterPlotShapeConfiguration Create(ScatterPlot visualization)
		{
			return new ScatterPlotShapeConfiguration(visualization);
		}

		public override ShapeSettings Get(ScatterPlot visualizationSnapshot)
		{
			// Closure - local function
			ShapeItem getShapeItem(MarkerType markerType)
			{
				// This compares against the snapshot's axis, not Node, so the result reflects the
				// state of the snapshot passed in.
				var isSelected = markerType == visualizationSnapshot.ShapeAxis.DefaultShape.MarkerType;
				return new ShapeItem(markerType.ToString(), markerType.ToString(), isSelected);
			}

			ShapeItem[] GetStandardShapes()
			{
				var markerPalette = new MarkerShapePalette();
				markerPalette.SetDefault();
				return markerPalette.Shapes
					.Select(markerType => getShapeItem(markerType))
					.ToArray();
			}

			var shapes = GetStandardShapes();
			// The current item goes through the same helper, so its isSelected is always true. Its
			// title is the enum name even when that type is absent from the palette.
			var currentShapeItem = getShapeItem(visualizationSnapshot.ShapeAxis.DefaultShape.MarkerType);
			// The flag is read from ScatterLayer.MarkerClass, not from the plot itself. It is true
			// only for MarkerClass.Simple.
			return new ShapeSettings(shapes, new IgnoreObject<string>(visualizationSnapshot.GetType().ToString()), visualizationSnapshot.ScatterLayer.MarkerClass == MarkerClass.Simple, currentShapeItem);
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
				// A Title that does not parse as a MarkerType ends the call with
				// ArgumentOutOfRangeException, and the axis is not modified.
				throw new ArgumentOutOfRangeException(title);
			}
			var newMarkerType = GetMarkerType(setting.CurrentShape.Title);
			Node.ShapeAxis.DefaultShape = new MarkerShape(newMarkerType);
		}
	}
}
