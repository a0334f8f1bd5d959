using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// This class represents a map between categories and shapes.
	/// </summary>
	[ApiVersion("2.2.0")]
	public sealed class ShapeMap3D {
		/// <summary>
		/// This is the axis's own undoable dictionary, so reads and writes here act directly on the
		/// saved document state.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, Shape3D> dictionary;

		internal ShapeMap3D(UndoableDictionary<CategoryKey, Shape3D> dictionary) {
			this.dictionary = dictionary;
		}

		/// <summary>
		/// Gets and sets <see cref="Shape3D"/> associated with the given categories.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <returns>The <see cref="Shape3D"/>, or null if none exists.</returns>
		[ApiVersion("2.2.0")]
		public Shape3D this[params object[] categories] {
			get { return IndexedProperty<Shape3D>.GetValue(dictionary, categories); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				IndexedProperty<Shape3D>.SetValue(value, dictionary, categories);
			}
		}

		/// <summary>
		/// Gets and sets <see cref="Shape3D"/> associated with the given category.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <returns>The <see cref="Shape3D"/>, or null if none exists.</returns>
		[ApiVersion("2.2.0")]
		public Shape3D this[CategoryKey category] {
			get { return IndexedProperty<Shape3D>.GetValue(dictionary, category); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				IndexedProperty<Shape3D>.SetValue(value, dictionary, category);
			}
		}

		/// <summary>
		/// Gets the category keys in this map.
		/// </summary>
		[ApiVersion("2.2.0")]
		public IEnumerable<CategoryKey> Categories {
			// Returns the live key collection, so it reflects later changes to the map.
			get { return dictionary.Keys; }
		}

		/// <summary>
		/// Gets whether the provided <paramref name="category"/> exists or not.
		/// </summary>
		/// <param name="category"><see cref="CategoryKey"/> to check if it exists.</param>
		/// <returns>True if the category exists.</returns>
		[ApiVersion("2.2.0")]
		public bool Contains(CategoryKey category) {
			return dictionary.ContainsKey(category);
		}

		/// <summary>
		/// Gets the <see cref="Shape3D"/> associated with the <paramref name="category"/>.
		/// </summary>
		/// <param name="category">The <see cref="CategoryKey"/> associated with a <see cref="Shape3D"/>.</param>
		/// <param name="shape"></param>
		/// <returns>True if the category exists, otherwise false.</returns>
		[ApiVersion("2.2.0")]
		public bool TryGetShape(CategoryKey category, out Shape3D shape) {
			return dictionary.TryGetValue(category, out shape);
		}

		/// <summary>
		/// Gets the numbers of category keys in this map.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int Count {
			get { return dictionary.Count; }
		}
	}
}
