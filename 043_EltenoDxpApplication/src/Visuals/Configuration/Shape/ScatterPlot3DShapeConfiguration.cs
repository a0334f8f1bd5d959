/*
 * Exposes the default 3D shape of a ScatterPlot3D as a choice list. Get lists every shape from
 * Shapes3D.CreateListOfAllShapes as a ShapeItem whose title is its Shape3DType name, and flags the
 * one whose Type equals the axis default. SetShape parses the chosen Title back into a Shape3DType
 * and installs a new Shape3D built from it.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Shape
{
	internal class ScatterPlot3DShapeConfiguration : ShapeConfiguration<ScatterPlot3D>
	{
		protected ScatterPlot3DShapeConfiguration(ScatterPlot3D scatterPlot3D) : base(scatterPlot3D)
		{
		}

		public static ScatterPlot3DShapeConfiguration Create(ScatterPlot3D visualization)
		{
			return new ScatterPlot3DShapeConfiguration(visualization);
		}

		public override ShapeSettings Get(ScatterPlot3D visualizationSnapshot)
		{
			// Closure - local function
			ShapeItem getShapeItem(Shape3D markerType)
			{
				// Shapes are matched by their Type value alone, not by object identity.
				var isSelected = markerType.Type == visualizationSnapshot.ShapeAxis.DefaultShape.Type;
				return new ShapeItem(markerType.Type.ToString(), markerType.Type.ToString(), isSelected);
			}

			ShapeItem[] GetStandardShapes()
			{
				return Shapes3D.CreateListOfAllShapes()
					.Select(markerType => getShapeItem(markerType))
					.ToArray();
			}

			var shapes = GetStandardShapes();
			var currentShapeItem = getShapeItem(visualizationSnapshot.ShapeAxis.DefaultShape);
			// Unlike the marker-based shape configurations, this passes true for the third
			// argument no matter what the plot's state is.
			return new ShapeSettings(shapes, new IgnoreObject<string>(visualizationSnapshot.GetType().ToString()), true, currentShapeItem);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				Node.ShapeAxis,
				ShapeAxis3D.PropertyNames.DefaultShape,
				Axis.PropertyNames.Expression);
		}

		public override void SetShape(ShapeSettings setting)
		{
			Shape3DType GetMarkerType(string title)
			{
				if (Enum.TryParse(title, out Shape3DType shape))
				{
					return shape;
				}
				// An unknown title throws ArgumentOutOfRangeException before DefaultShape is
				// touched.
				throw new ArgumentOutOfRangeException(title);
			}
			var newMarkerType = GetMarkerType(setting.CurrentShape.Title);
			// A new Shape3D is built from the type alone, so only the Type carries over from the
			// selection.
			Node.ShapeAxis.DefaultShape = new Shape3D(newMarkerType);
		}
	}
}
