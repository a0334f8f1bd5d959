/*
 * Keeps a growing assignment of colors to categories for a categorical color rule, so each
 * category keeps its color once it has one. ComputeNextValue starts from the previous assignment,
 * keeps all of its mappings, and adds colors for newly seen category keys in the order the rule
 * lists them, cycling through the rule's palette. CreateTrigger decides which model changes cause
 * that recomputation. Which changes it picks depends on whether the node sits under a color axis
 * outside a cross table plot, or under a coloring collection. The first value is an empty
 * assignment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	[Serializable]
	[PersistenceVersion(10, 10)]
	internal class AutomaticColorAssignment : StatefulRuntimeProperty<ColorAssignment>
	{
		public AutomaticColorAssignment()
			: base(EmptyColorAssignment)
		{
		}

		public AutomaticColorAssignment(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#region Internal

		public ColorAssignment LastEvaluatedValue => GetLastEvaluatedValue();

		/// <summary>
		/// Mappings are only added here, never removed or recolored, so a category's color stays
		/// put as other categories appear or disappear.
		/// </summary>
		internal override ColorAssignment ComputeNextValue(ColorAssignment oldAssignment)
		{
			// Don't try to compute the value if it isn't being used.
			if (Context.GetService<IColoringHost>() == null)
				return oldAssignment;

			CategoricalColorRule rule = Context.GetAncestor<CategoricalColorRule>();
			IEnumerable<CategoryKey> keys = rule.GetCategoryKeys(false);
			IList<Color> palette = rule.GetPalette();
			ImmutableDictionaryBuilder<CategoryKey, Color> dictionaryBuilder = new ImmutableDictionaryBuilder<CategoryKey, Color>(oldAssignment.Mapping);
			ImmutableListBuilder<CategoryKey> listBuilder = new ImmutableListBuilder<CategoryKey>(oldAssignment.OrderedCategories);

			foreach (CategoryKey key in keys)
			{
				// The cap counts mappings inherited from the previous value too, so once 256 exist
				// no further key gets a color.
				if (dictionaryBuilder.Count >= 256)
					break;

				if (!dictionaryBuilder.ContainsKey(key))
				{
					// The null-only key takes the coloring's empty color instead of a palette
					// slot, but it still adds one to the count used for later palette indices.
					if (key.Length == 1 && key.GetPart(0) == null)
					{
						// The only part of the key is null, which means the empty string. This is a special case since the color for 
						// this value has already been decided (as opposed to other categories).
						Coloring coloring = Context.GetAncestor<Coloring>();
						dictionaryBuilder.Add(key, coloring.EmptyColor);
						listBuilder.Add(key);
					}
					else
					{
						// The index is the number of mappings before this one, modulo palette
						// size: with 7 mappings and a 5-color palette, the new key gets
						// palette[2].
						dictionaryBuilder.Add(key, palette[dictionaryBuilder.Count % palette.Count]);
						listBuilder.Add(key);

					}
				}
			}

			// The ordered list records keys in the order they first got a color, after the
			// previously ordered ones.
			return new ColorAssignment(dictionaryBuilder.Build(), listBuilder.Build());
		}

		internal override Trigger CreateTrigger()
		{
			CategoricalColorRule rule = Context.GetAncestor<CategoricalColorRule>();
			ColorAxis colorAxis = Context.GetAncestor<ColorAxis>();
			CrossTablePlot crossTablePlot = Context.GetAncestor<CrossTablePlot>();
			Trigger dataConfigurationTrigger;
			// Under a color axis outside a cross table plot, the colors depend on the plot's data
			// configuration, the axis categories and the palette, so a change to any of them
			// causes recomputation.
			if (colorAxis != null && crossTablePlot == null)
			{
				dataConfigurationTrigger = Context.GetService<IPlotDataConfigurationProvider>().DataConfigurationTrigger;

				return Trigger.CreateCompositeTrigger(
					dataConfigurationTrigger, // Need to get updated when the axis values change somehow
					colorAxis.CategoriesTrigger, // Need to get updated when the color data changes somehow
					Trigger.CreatePropertyTrigger(rule, CategoricalColorRule.PropertyNames.Palette)
				);
			}

			// Otherwise, under a coloring collection, changed mappings or a changed palette cause
			// recomputation.
			ColoringCollection coloringCollection = Context.GetAncestor<ColoringCollection>();
			if (coloringCollection != null)
			{
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(coloringCollection, ColoringCollection.PropertyNames.Mappings),
					Trigger.CreatePropertyTrigger(rule, CategoricalColorRule.PropertyNames.Palette)
				);
			}

			// With neither ancestor, the value is never recomputed automatically.
			return Trigger.NeverTrigger;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Initial value with no mappings and no ordered categories, so the first computation
		/// assigns every key from scratch.
		/// </summary>
		private static readonly ColorAssignment EmptyColorAssignment = new ColorAssignment(new ImmutableDictionary<CategoryKey, Color>(), new ImmutableList<CategoryKey>(Array.Empty<CategoryKey>()));

		#endregion
	}
}
