using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Contans static methods to simplify implementing indexed properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class IndexedProperty<T>
	{
        /// <summary>
        /// Adapts an indexed property to the IIndexedProperty interface.
        /// </summary>
        /// <param name="dictionary">The indexed property in the form of a dictionary.</param>
        /// <param name="converter">A method that converts the indexed property type to int.</param>
        /// <returns>The indexed property adapted as an IIndexedProperty interface.</returns>
        public static IIndexedProperty AsIIndexedProperty(IDictionary<CategoryKey, T> dictionary, PropertyValueConverter<T> converter)
        {
            return new IndexedPropertyAdapter<T>(dictionary, converter);
        }

		/// <summary>
		/// Gets the value of an indexed property using the given dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary representing the indexed property.</param>
		/// <param name="keys">The keys used for indexing.</param>
		/// <returns>The value of the indexed property for the given keys.</returns>
		public static T GetValue(IDictionary<CategoryKey, T> dictionary, params object[] keys)
		{
			Robustness.ValidateArgumentNotNull("keys", keys);
			// A single CategoryKey argument is used as it is, rather than being wrapped as one
			// category value inside a new key.
			if (keys.Length == 1 && keys[0] is CategoryKey)
				return GetValue(dictionary, (CategoryKey) keys[0]);
			var categoryKey = new CategoryKey(keys);
			return GetValue(dictionary, categoryKey);
		}


        /// <summary>
        /// Gets the value of an indexed property using the given dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary representing the indexed property.</param>
        /// <param name="key">The CategoryKey used for indexing.</param>
        /// <returns>The value of the indexed property for the given key.</returns>
        /// <remarks>The lookup considers partial searches. If no value is found for a specific CategoryKey, a less specific search will be done.</remarks>
        public static T GetValue(IDictionary<CategoryKey, T> dictionary, CategoryKey key)
        {
            T value;
            // Falls back by dropping the last category each time. For example, a miss on (A, B, C)
            // tries (A, B), then (A), then the root.
            while(!dictionary.TryGetValue(key, out value))
            {
                // At length 1 the next step is the root, so length 0 is never passed to GetSubKey.
                if(key.Length > 1)
                {
                    key = key.GetSubKey(key.Length - 1);
                }
                else
                {
                    // Requires a root entry; without one this throws KeyNotFoundException.
                    return dictionary[CategoryKey.Empty];
                }
            }
            return value;
        }

        /// <summary>
        /// Gets the value of an indexed property using the given dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary representing the indexed property.</param>
        /// <param name="key">The ICategoryKey used for indexing.</param>
        /// <returns>The value of the indexed property for the given key.</returns>
        /// <remarks>The lookup considers partial searches. If no value is found for a specific ICategoryKey, a less specific search will be done.</remarks>
		public static T GetValue(IDictionary<CategoryKey, T> dictionary, ICategoryKey key)
		{
            T value;
            // Copied into a CategoryKey so the lookup hashes and compares the same way as the
            // stored keys.
            var categoryKey = CategoryKey.CreateCopy(key);
            while (!dictionary.TryGetValue(categoryKey, out value))
            {
                if (categoryKey.Length > 1)
                {
                    categoryKey = categoryKey.GetSubKey(categoryKey.Length - 1);
                }
                else
                {
                    return dictionary[CategoryKey.Empty];
                }
            }
            return value;
		}


		/// <summary>
		/// Sets the value of a category key specific indexed property using the given dictionary.
		/// </summary>
		/// <param name="value">The property value to set.</param>
		/// <param name="dictionary">The dictionary representing the indexed property.</param>
		/// <param name="keys">The keys used for indexing.</param>
		public static void SetValue(T value, UndoableDictionary<CategoryKey, T> dictionary, params object[] keys)
		{
			Robustness.ValidateArgumentNotNull("keys", keys);
			if (keys.Length == 1 && keys[0] is CategoryKey)
			{
				SetValue(value, dictionary, (CategoryKey) keys[0]);
                return;
			}
			var categoryKey = new CategoryKey(keys);
			SetValue(value, dictionary, categoryKey);
		}


        /// <summary>
        /// Sets the value of a category key specific indexed property using the given dictionary.
        /// </summary>
        /// <param name="value">The property value to set.</param>
        /// <param name="dictionary">The dictionary representing the indexed property.</param>
        /// <param name="key">The ICategoryKey used for indexing.</param>
        public static void SetValue(T value, UndoableDictionary<CategoryKey, T> dictionary, ICategoryKey key)
        {
            // Stores a copy of the key, so the stored entry keeps the key it was set with even if
            // the ICategoryKey passed in changes later.
            dictionary[CategoryKey.CreateCopy(key)] = value;
        }


        /// <summary>
        /// Sets the value of a category key specific indexed property using the given dictionary.
        /// </summary>
        /// <param name="value">The property value to set.</param>
        /// <param name="dictionary">The dictionary representing the indexed property.</param>
        /// <param name="key">The CategoryKey used for indexing.</param>
        public static void SetValue(T value, UndoableDictionary<CategoryKey, T> dictionary, CategoryKey key)
        {
            dictionary[key] = value;
        }

		/// <summary>
		/// Clears the value of a category key specific indexed property using the given dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary representing the indexed property.</param>
		/// <param name="keys">The keys used for indexing.</param>
		/// <returns>True if the property is cleared, otherwise false.</returns>
        public static bool ClearValue(UndoableDictionary<CategoryKey, T> dictionary, params object[] keys)
		{
			Robustness.ValidateArgumentNotNull("keys", keys);
			if (keys.Length == 1 && keys[0] is CategoryKey)
                return ClearValue(dictionary, (CategoryKey) keys[0]);
			var categoryKey = new CategoryKey(keys);
            return ClearValue(dictionary, categoryKey);
		}

        /// <summary>
        /// Clears the value of a category key specific indexed property using the given dictionary.
        /// </summary>
        /// <param name="dictionary">The dictionary representing the indexed property.</param>
        /// <param name="key">The CategoryKey used for indexing.</param>
        /// <returns>True if the property is cleared, otherwise false.</returns>
        public static bool ClearValue(UndoableDictionary<CategoryKey, T> dictionary, CategoryKey key)
        {
            // Returns false when the key has no entry; removing CategoryKey.Empty also removes the
            // root, and GetValue then throws when it falls back to it.
            Robustness.ValidateArgumentNotNull("key", key);
            return dictionary.Remove(key);
        }


		/// <summary>
		/// Returns true if the indexed property contains the given category key.
		/// </summary>
		/// <param name="dictionary">The dictionary representing the indexed property.</param>
		/// <param name="keys">The keys used for category key.</param>
		/// <returns>True if the dictionary contains the given category key.</returns>
		public static bool Contains(IDictionary<CategoryKey, T> dictionary, params object[] keys)
		{
			Robustness.ValidateArgumentNotNull("keys", keys);
			// Unlike GetValue and SetValue, a single CategoryKey argument is not unwrapped here;
			// it becomes a category value inside a new key.
			var categoryKey = new CategoryKey(keys);
            return Contains(dictionary, categoryKey);
		}

        /// <summary>
        /// Returns true if the indexed property contains the given category key.
        /// </summary>
        /// <param name="dictionary">The dictionary representing the indexed property.</param>
        /// <param name="key">The CategoryKey used for indexing.</param>
        /// <returns>True if the dictionary contains the given category key.</returns>
        public static bool Contains(IDictionary<CategoryKey, T> dictionary, CategoryKey key)
        {
            // Exact match only, with no fallback to less specific keys or the root.
            return dictionary.ContainsKey(key);
        }


		/// <summary>
		/// Returns the count of an indexed property using a dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary representing the indexed property.</param>
		/// <returns>The count of the indexed property.</returns>
		public static int Count(IDictionary<CategoryKey, T> dictionary)
		{
			return dictionary.Values.Count;
		}


		/// <summary>
		/// Gets the root value of an indexed property using the given dictionary.
		/// </summary>
		/// <param name="dictionary">The dictionary representing the indexed property.</param>
		/// <returns>The root value of the indexed property.</returns>
		public static T GetRootValue(IDictionary<CategoryKey, T> dictionary)
		{
			// Throws KeyNotFoundException when no root has been set.
			return dictionary[CategoryKey.Empty];
		}


		/// <summary>
		/// Sets the root value of an indexed property using the given dictionary.
		/// </summary>
		/// <param name="value">The property value to use for the root.</param>
		/// <param name="dictionary">The dictionary representing the indexed property.</param>
		public static void SetRootValue(T value, UndoableDictionary<CategoryKey, T> dictionary)
		{
			// Nothing exists yet to replace, so the first root is written directly.
			if (dictionary.Count == 0)
			{
				// first index property, no need to record
				dictionary[CategoryKey.Empty] = value;
			}
			else
			{
				// Setting the root to the value it already has keeps all category specific values
				// and records no change.
				if (object.Equals(dictionary[CategoryKey.Empty], value) == false)
				{
					// a changed root value replaces all category specific values in one internal transaction
					dictionary.NodeInternals.InternalTransaction(delegate
					{
						// Clear and re-add run in one internal transaction, so undo restores the
						// old root and the overrides together.
						dictionary.Clear();
						dictionary[CategoryKey.Empty] = value;
					});
				}
			}
		}
		
		/// <summary>
		/// Clear all specific values of the property (this operation does not change the root value).
		/// </summary>
		public static void Clear(UndoableDictionary<CategoryKey, T> dictionary)
		{
			// With only the root, or nothing, there are no overrides to remove and no change is
			// recorded.
			if (dictionary.Count > 1)
            {
				// Store root value
				T rootValue = dictionary[CategoryKey.Empty];

                // Clear everything
                dictionary.NodeInternals.InternalTransaction(delegate
                {
                    // Clearing removes the root too, so the saved root is written back inside the
                    // same transaction.
                    dictionary.Clear();
                    dictionary[CategoryKey.Empty] = rootValue;
                });
            }
		}
	}
}
