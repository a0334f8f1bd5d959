using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A class for adapting an IndexedProperty to IIndexedProperty.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class IndexedPropertyAdapter<T> : IIndexedProperty
	{
        /// <summary>
        /// The dictionary mapping category values to the indexed property type.
        /// </summary>
        private readonly IDictionary<CategoryKey, T> dictionary;

        /// <summary>
        /// The converter that convery the indexed property type to int.
        /// </summary>
        private readonly PropertyValueConverter<T> converter;

        /// <summary>
        /// Creates a new instance of the IndexedPropertyAdapter class for adapting the given dictionary as a IIndexedProperty.
        /// </summary>
        /// <param name="dictionary">The dictionary mapping category values to the indexed property type.</param>
        /// <param name="converter">The converter that convery the indexed property type to int.</param>
        public IndexedPropertyAdapter(IDictionary<CategoryKey, T> dictionary, PropertyValueConverter<T> converter)
        {
            // The adapter reads the live dictionary, so later changes show up in its results.
            this.dictionary = dictionary;
            this.converter = converter;
        }

        /// <summary>
        /// Should return true if the property holds more than one value, false otherwise.
        /// </summary>
        public bool HasMultipleValues
        {
            get
            {
                // The root entry counts too, so this is true as soon as one category override
                // exists next to the root.
                return dictionary.Count > 1;
            }
        }

        /// <summary>
        /// Get all values set on the property together with the corresponding category key.
        /// The default value (the root value) should not be included in the result.
        /// </summary>
        public IEnumerable<KeyValuePair<ICategoryKey, int>> GetCategoryValues()
        {
            foreach (var item in dictionary)
            {
                // The root entry is skipped here; GetCategoryDefaultValue reports it on its own.
                if (!CategoryKey.Empty.Equals(item.Key))
                    yield return new KeyValuePair<ICategoryKey, int>(item.Key, converter(item.Value));
            }
        }

        /// <summary>
        /// Gets the root value of the property.
        /// </summary>
        public int GetCategoryDefaultValue()
        {
            // Throws KeyNotFoundException if no root value has ever been set.
            return converter(dictionary[CategoryKey.Empty]);
        }
    }
}
