using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Class used to hold a series type for an indexed property on CombinationChart. On this class we may get and set a <see cref="CombinationChartSeriesType"/> using a <see cref="CategoryKey"/>.
    /// </summary>
    [ApiVersion("3.1.0")]
    [Facade]
    public class IndexedCombinationChartSeriesType
    {
        /// <summary>
        /// Owned by the chart that creates this facade; reads and writes here act directly on that
        /// chart's state.
        /// </summary>
        private readonly UndoableDictionary<CategoryKey, CombinationChartSeriesType> dictionary;

        [DoNotUseOutsideAssembly]
        internal IndexedCombinationChartSeriesType(UndoableDictionary<CategoryKey, CombinationChartSeriesType> dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// The default value for <see cref="CombinationChartSeriesType"/> that will be returned when no value is set in the indexed property.
        /// </summary>
        [ApiVersion("3.1.0")]
        public CombinationChartSeriesType RootValue
        {
            get { return IndexedProperty<CombinationChartSeriesType>.GetRootValue(dictionary); }
            set { IndexedProperty<CombinationChartSeriesType>.SetRootValue(value, dictionary); }
        }

        /// <summary>
        /// Gets or sets the <see cref="CombinationChartSeriesType"/> for the specified <paramref name="keys"/>.
        /// </summary>
        /// <param name="keys">An array containing the keys to use for the lookup.</param>
        /// <returns>Returns the <see cref="CombinationChartSeriesType"/> for the specified <paramref name="keys"/> if an explicit value has been set using the setter; otherwise returns <see cref="RootValue"/>.</returns>
        [ApiVersion("3.1.0")]
        public CombinationChartSeriesType this[params object[] keys]
        {
            get { return IndexedProperty<CombinationChartSeriesType>.GetValue(dictionary, keys); }
            set { IndexedProperty<CombinationChartSeriesType>.SetValue(value, dictionary, keys); }
        }

        /// <summary>
        /// Gets or sets the <see cref="CombinationChartSeriesType"/> for the specified <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The key to use for the lookup.</param>
        /// <returns>Returns the <see cref="CombinationChartSeriesType"/> for the specified <paramref name="key"/> if an explicit value has been set using the setter; otherwise returns <see cref="RootValue"/>.</returns>
        [ApiVersion("3.1.0")]
        public CombinationChartSeriesType this[CategoryKey key]
        {
            get { return IndexedProperty<CombinationChartSeriesType>.GetValue(dictionary, key); }
            set { IndexedProperty<CombinationChartSeriesType>.SetValue(value, dictionary, key); }
        }

        /// <summary>
        /// Clears all explicit values so that all lookups return <see cref="RootValue"/>.
        /// </summary>
        [ApiVersion("3.1.0")]
        public void Clear()
        {
            IndexedProperty<CombinationChartSeriesType>.Clear(dictionary);
        }

        /// <summary>
        /// Checks if there is an explicit value set for the given keys.
        /// </summary>
        /// <param name="keys">An array containing the keys to use for the lookup.</param>
        /// <returns><see langword="true"/> if there is an explicit value set, if not <see langword="false"/>.</returns>
        [ApiVersion("3.1.0")]
        public bool Contains(params object[] keys)
        {
            return IndexedProperty<CombinationChartSeriesType>.Contains(dictionary, keys);
        }

        /// <summary>
        /// Checks if there is an explicit value set for the given key.
        /// </summary>
        /// <param name="key">The key to use for the lookup.</param>
        /// <returns><see langword="true"/> if there is an explicit value set, if not <see langword="false"/>.</returns>
        [ApiVersion("3.1.0")]
        public bool Contains(CategoryKey key)
        {
            return IndexedProperty<CombinationChartSeriesType>.Contains(dictionary, key);
        }

        /// <summary>
        /// Check if all the values are the same.
        /// </summary>
        /// <returns>True if all values are the same and false otherwise.</returns>
        internal bool ContainsSameValue()
        {
            // Compares each explicit value against the root value. An empty dictionary therefore
            // counts as all the same.
            var standardValue = IndexedProperty<CombinationChartSeriesType>.GetRootValue(dictionary);

            foreach (var value in dictionary.Values)
            {
                if (standardValue != value)
                    return false;
            }

            return true;
        }
    }
}
