/*
 * Computes the next category-to-marker-shape assignment for a shape axis by extending the previous
 * one rather than rebuilding it. Categories that already have a shape keep it. Each category not
 * yet mapped gets the next palette shape and is appended to the order list, until 256 categories
 * are mapped. Recomputation is triggered by a change to the axis expression, its data
 * configuration or its categories. Without an ancestor shape axis, no trigger fires and any
 * computation returns the old value unchanged.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Property that implement the logic for automatically assigning shapes to categories.
	/// </summary>
	[PersistenceVersion(11, 0)]
	[Serializable]
	internal class AutomaticShapeAssignment : StatefulRuntimeProperty<ShapeAssignment>
	{
		/// <summary>
		/// Starting value: an empty mapping and an empty order list, so the first computation hands
		/// out shapes from palette index 0.
		/// </summary>
		private static readonly ShapeAssignment EmptyShapeAssignment = new ShapeAssignment(new ImmutableDictionary<CategoryKey, MarkerShape>(), new ImmutableList<CategoryKey>(Array.Empty<CategoryKey>()));

		/// <summary>
		/// The constructor passing in an initial value to the base class constructor
		/// </summary>
		public AutomaticShapeAssignment() : base(EmptyShapeAssignment)
		{
		}

		public AutomaticShapeAssignment(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// The builders are seeded from the old mapping and order. Existing categories therefore
		/// keep their shapes and their position, and only unseen categories are added.
		/// </summary>
		internal override ShapeAssignment ComputeNextValue(ShapeAssignment oldAssignment)
		{
			var shapeAxis = Context.GetAncestor<ShapeAxis>();

			if (shapeAxis == null)
			{
                return oldAssignment;
			}

            var newCategories = shapeAxis.GetCategoryKeys();
            var availableShapes = new MarkerShapePalette();
            availableShapes.SetShapeBy();
            var newMappingBuilder = new ImmutableDictionaryBuilder<CategoryKey, MarkerShape>(oldAssignment.Mapping);
            var newOrderBuilder = new ImmutableListBuilder<CategoryKey>(oldAssignment.OrderedCategories);

            foreach (var newCategory in newCategories)
            {
                // Once 256 categories are mapped, the remaining new categories are left without a
                // shape. The loop stops instead of skipping, because the count can only grow from
                // here.
                if (newMappingBuilder.Count >= 256)
                {
                    //break out of loop if above max amount of categories.
                    break;
                }

                if (!newMappingBuilder.ContainsKey(newCategory))
                {
                    // The index is the mapping count before the add, wrapped by the palette size.
                    // For example, with a 10-shape palette the tenth category (count 9) gets
                    // Shapes[9], and the eleventh (count 10) gets Shapes[0] again.
                    newMappingBuilder.Add(newCategory, new MarkerShape(availableShapes.Shapes[newMappingBuilder.Count % availableShapes.Shapes.Count]));
                    newOrderBuilder.Add(newCategory);
                }
            }

            return new ShapeAssignment(newMappingBuilder.Build(), newOrderBuilder.Build());
		}

		internal override Trigger CreateTrigger()
		{
			var shapeAxis = Context.GetAncestor<ShapeAxis>();
			// No shape axis means there is nothing to listen to, so the property is never
			// recomputed.
			if(shapeAxis == null)
			{
				return Trigger.NeverTrigger;
			}
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(shapeAxis, Axis.PropertyNames.Expression),
				shapeAxis.DataConfigurationTrigger,
				shapeAxis.CategoriesTrigger);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
