using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a collection mapping categories to colors.
	/// </summary>
	[ApiVersion("2.2.0")]
	[Obsolete("Use Coloring instead")]
	public sealed class ColorMap
	{
		/// <summary>
		/// The owning document node. The real map is looked up through its context on every call
		/// and is never cached here.
		/// </summary>
		private readonly DocumentNode serviceProvider;
		/// <summary>
		/// This resolves the service again on each call, so the result follows whatever the node's
		/// context provides at that moment.
		/// </summary>
		private IColorMap GetIColorMap() {
			return serviceProvider.Context.GetService<IColorMap>();
		}

		internal int GetIndexByKey(CategoryKey key) {
			return GetIColorMap().GetIndexByKey(key);
		}
		internal ColorMap(DocumentNode serviceProvider) {
			this.serviceProvider = serviceProvider;
		}

		/// <summary>
		/// Gets or sets the color associated with the given category.
		/// </summary>
		public Color this[params object[] categories] {
			[ApiVersion("2.2.0")]
			get {
				Robustness.ValidateArgumentNotNull("categories", categories);
				// A single CategoryKey passed through params is used as it is, so it is not
				// wrapped inside another CategoryKey.
				if (categories.Length == 1 && categories[0] is CategoryKey) {
					return this[(CategoryKey)categories[0]];
				} else {
					return this[new CategoryKey(categories)];
				}
			}
			[ApiVersion("2.2.0")]
			set {
				Robustness.ValidateArgumentNotNull("categories", categories);
				// Color is a struct, so this check can never fail. It is kept only to match the
				// other setter.
				Robustness.ValidateArgumentNotNull("value", value);
				if (categories.Length == 1 && categories[0] is CategoryKey) {
					this[(CategoryKey)categories[0]] = value;
				} else {
					this[new CategoryKey(categories)] = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the color associated with the specified category.
		/// </summary>
		public Color this[CategoryKey category] {
			[ApiVersion("2.2.0")]
			get {
				Robustness.ValidateArgumentNotNull("category", category);
				return GetIColorMap()[category];
			}
			[ApiVersion("2.2.0")]
			set {
				Robustness.ValidateArgumentNotNull("category", category);
				Robustness.ValidateArgumentNotNull("value", value);
				GetIColorMap()[category] = value;
			}
		}

		/// <summary>
		/// Gets the color that is mapped with the specified categoryKey.
		/// If the categoryKey is not found, False is returned.
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool TryGetColor(CategoryKey category, out Color color) {
			Color tryColor;
			// On a miss, color is set to default(Color) and false is returned. Callers must check
			// the result before using the color.
			if (GetIColorMap().TryGetColor(category, out tryColor)) {
				color = tryColor;
				return true;
			} else {
				color = default(Color);
				return false;
			}
		}

		/// <summary>
		/// This fetches the key and then looks up its color, so index must be valid for
		/// GetKeyByIndex in the underlying map.
		/// </summary>
		internal KeyValuePair<CategoryKey, Color> GetByIndex(int index) {
			IColorMap iColorMap = GetIColorMap();
			CategoryKey key = iColorMap.GetKeyByIndex(index);
			return new KeyValuePair<CategoryKey, Color>(key, iColorMap[key]);
		}

		/// <summary>
		/// Adds the specified category with the specified color.
		/// If the category already exists in the colormap the specified color will replace the old one.
		/// </summary>
		internal void Add(CategoryKey category, Color color) {
			// Replaces the color if the category is already present, so adding the same key twice
			// leaves one entry.
			GetIColorMap().Add(category, color);
		}

		/// <summary>
		/// Removes all color and category information from this colormap.
		/// </summary>
		internal void Clear() {
			GetIColorMap().Clear();
		}

		/// <summary>
		/// Determines whether the given category is defined in the colormap.
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool Contains(CategoryKey category) {
			return GetIColorMap().Contains(category);
		}

		/// <summary>
		/// Gets the number of (category-color) entries in the colormap.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int Count {
			[ApiVersion("2.2.0")]
			get {
				return GetIColorMap().Count;
			}
		}

		/// <summary>
		/// Gets all the categories in the color map. The returned list is a copy. Modifications in the list has no effect on the colormap.
		/// </summary>
		[ApiVersion("2.2.0")]
		public IList<CategoryKey> GetCategories() {
			return GetIColorMap().GetCategories();
		}

		/// <summary>
		/// Gets all the categories and there mapped colors in the color map.
		/// The returned list is a copy, modifications in the list has no effect on the colormap.
		/// </summary>
		internal IList<KeyValuePair<CategoryKey, Color>> GetItems() {
			return GetIColorMap().GetItems();
		}
	}
}
