using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An indexed property used for attributes with an int value.
    /// </summary>
    [ApiVersion("10.9.0")]
    [Facade]
    public class IndexedInt
    {
        private readonly UndoableDictionary<CategoryKey, int> dictionary;
        /// <summary>
        /// Bounds are inclusive; without explicit bounds every int is accepted.
        /// </summary>
        private readonly int min, max;

        [DoNotUseOutsideAssembly]
        internal IndexedInt(UndoableDictionary<CategoryKey, int> dictionary, int? min = null, int? max = null)
        {
            this.dictionary = dictionary;
            this.min = min ?? int.MinValue;
            this.max = max ?? int.MaxValue;
        }

        /// <summary>
        /// Runs before any write, so a rejected value changes nothing.
        /// </summary>
        private void ValidateValue(int value)
        {
            // Example: with min 0 and max 10, 11 and -1 are rejected and 0 and 10 are accepted.
            Robustness.ValidateArgumentRange("value", min, max, value);
        }

        /// <summary>
        /// Returns the value of the indexed property fitted to all given keys.
        /// </summary>
        public int this[params object[] keys]
        {
            [ApiVersion("10.9.0")]
            get
            {
                return IndexedProperty<int>.GetValue(dictionary, keys);
            }
            [ApiVersion("10.9.0")]
            set
            {
                ValidateValue(value);
                // Valid values are stored even when they equal the fallback value, so Contains
                // becomes true for this key.
                IndexedProperty<int>.SetValue(value, dictionary, keys);
            }
        }

        /// <summary>
        /// Returns the value of the indexed property fitted to all given keys.
        /// </summary>
        public int this[CategoryKey key]
        {
            [ApiVersion("10.9.0")]
            get
            {
                return IndexedProperty<int>.GetValue(dictionary, key);
            }
            [ApiVersion("10.9.0")]
            set
            {
                ValidateValue(value);
                IndexedProperty<int>.SetValue(value, dictionary, key);
            }
        }

        /// <summary>
        /// The root value for the property. When using categorized values, the root value is used as the default value when no specific category is found.
        /// </summary>
        public int RootValue
        {
            [ApiVersion("10.9.0")]
            get
            {
                return IndexedProperty<int>.GetRootValue(dictionary);
            }
            [ApiVersion("10.9.0")]
            set
            {
                // Validated first, so an out of range root keeps the existing overrides.
                ValidateValue(value);
                IndexedProperty<int>.SetRootValue(value, dictionary);
            }
        }

        /// <summary>
        /// Clear all specific values of the property (this operation does not change the root value).
        /// </summary>
        [ApiVersion("10.9.0")]
        public void Clear()
        {
            IndexedProperty<int>.Clear(dictionary);
        }

        /// <summary>
        /// Returns true if the indexed property contains a given category
        /// </summary>
        [ApiVersion("10.9.0")]
        public bool Contains(CategoryKey key)
        {
            return IndexedProperty<int>.Contains(dictionary, key);
        }

        /// <summary>
        /// Returns true if the indexed property contains a given category
        /// </summary>
        [ApiVersion("10.9.0")]
        public bool Contains(params object[] keys)
        {
            return IndexedProperty<int>.Contains(dictionary, keys);
        }

        /// <summary>
        /// True when the root is the only entry, or when every override equals the root.
        /// </summary>
        internal bool ContainsSameValue()
        {
            var rootValue = IndexedProperty<int>.GetRootValue(dictionary);
            foreach (var t in dictionary.Values)
            {
                if (rootValue != t)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
