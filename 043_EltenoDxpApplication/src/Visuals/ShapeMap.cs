using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// This class represents a map between categories and shapes.
	/// </summary>
	[ApiVersion("2.2.0")]
	public sealed class ShapeMap {
		/// <summary>
		/// Holds no data of its own. Every member forwards to the scheme, and this wrapper adds
		/// only argument checks and key handling.
		/// </summary>
		private ShapeScheme shapeScheme;

		internal ShapeMap(ShapeScheme shapeScheme) {
			this.shapeScheme = shapeScheme;
		}

		/// <summary>
		/// Gets and sets the <see cref="MarkerShape"/> associated with the given categories.
		/// </summary>
		/// <param name="categories">The categories.</param>
		/// <returns>The <see cref="MarkerShape"/>, or null if none exists.</returns>
		[ApiVersion("2.2.0")]
		public MarkerShape this[params object[] categories] {
			get {
				Robustness.ValidateArgumentNotNull("categories", categories);
				// A single CategoryKey argument is used as the key as it is, rather than being
				// wrapped as one category value inside a new key.
				if (categories.Length == 1 && categories[0] is CategoryKey) {
					return this[(CategoryKey)categories[0]];
				}
				return this[new CategoryKey(categories)];
			}
			set {
				// Both the category list and the shape must be non-null before anything is stored.
				Robustness.ValidateArgumentNotNull("categories", categories);
				Robustness.ValidateArgumentNotNull("value", value);

				if (categories.Length == 1 && categories[0] is CategoryKey) {
					this[(CategoryKey)categories[0]] = value;
					return;
				}
				this[new CategoryKey(categories)] = value;
			}
		}

		/// <summary>
		/// Gets and sets the <see cref="MarkerShape"/> associated with the given category.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <returns>The <see cref="MarkerShape"/>, or null if none exists.</returns>
		[ApiVersion("2.2.0")]
		public MarkerShape this[CategoryKey category] {
			get { return shapeScheme[category]; }
			set { shapeScheme[category] = value; }
		}

		/// <summary>
		/// Gets the <see cref="MarkerShape"/> associated with the <paramref name="category"/>.
		/// </summary>
		/// <param name="category">The <see cref="CategoryKey"/> associated with a <see cref="MarkerShape"/>.</param>
		/// <param name="shape"></param>
		/// <returns>True if the category exists, otherwise false.</returns>
		[ApiVersion("2.2.0")]
		public bool TryGetShape(CategoryKey category, out MarkerShape shape) {
			return shapeScheme.TryGetShape(category, out shape);
		}

		internal void Clear() {
			shapeScheme.Clear();
		}

		/// <summary>
		/// Gets the numbers of category keys in this map.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int Count {
			get { return shapeScheme.Count; }
		}

		/// <summary>
		/// Gets whether the given category exists or not.
		/// </summary>
		/// <param name="category"><see cref="CategoryKey"/> to check if it exists.</param>
		/// <returns>True if the category exists.</returns>
		[ApiVersion("2.2.0")]
		public bool Contains(CategoryKey category) {
			return shapeScheme.Contains(category);
		}

		/// <summary>
		/// Gets the category keys in this map.
		/// </summary>
		/// <returns>All the categories defined in this map.</returns>
		[ApiVersion("2.2.0")]
		public IList<CategoryKey> GetCategories() {
			return shapeScheme.GetCategories();
		}

		internal IList<MarkerShape> GetStableShapes() {
			return shapeScheme.GetStableShapes();
		}

		internal IList<KeyValuePair<CategoryKey, MarkerShape>> GetItems() {
			return shapeScheme.GetItems();
		}

		internal void Add(CategoryKey category, MarkerShape shape) {
			// Adds through the scheme's checked add, not through the indexer setter used by public
			// callers.
			shapeScheme.AddWithCheck(category, shape);
		}

		internal KeyValuePair<CategoryKey, MarkerShape> GetByIndex(int index) {
			return shapeScheme.GetByIndex(index);
		}

		internal MarkerShape[] BuildShapeArray(Data.Visuals.CategoryMapper indexMapper) {
			return shapeScheme.BuildShapeArray(indexMapper);
		}
	}
}
