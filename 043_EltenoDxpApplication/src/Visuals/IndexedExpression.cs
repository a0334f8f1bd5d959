using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Class used to hold an indexed property on BarChart. On this class we may get and set a <see cref="string"/> using a <see cref="CategoryKey"/>.
    /// </summary>
    [ApiVersion("3.0.0")]
    [Facade]
    public class IndexedExpression
    {
        private readonly UndoableDictionary<CategoryKey, string> dictionary;

        internal IndexedExpression(UndoableDictionary<CategoryKey, string> dictionary)
        {
			this.dictionary = dictionary;
        }

        /// <summary>
        /// The default value for <see cref="string"/> that will be returned when no value is set in the indexed property.
        /// </summary>
        [ApiVersion("3.0.0")]
        public string RootValue
        {
            get { return IndexedProperty<string>.GetRootValue(dictionary); }
            set { IndexedProperty<string>.SetRootValue(value, dictionary); }
        }

        /// <summary>
        /// Gets or sets the <see cref="string"/> for the specified <paramref name="keys"/>.
        /// </summary>
        /// <param name="keys">An array containing the keys to use for the lookup.</param>
        /// <returns>Returns the <see cref="string"/> for the specified <paramref name="keys"/> if an explicit value has been set using the setter; otherwise returns <see cref="RootValue"/>.</returns>
        [ApiVersion("3.0.0")]
        public string this[params object[] keys]
        {
            get { return IndexedProperty<string>.GetValue(dictionary, keys); }
            set { IndexedProperty<string>.SetValue(value, dictionary, keys); }
        }

        /// <summary>
        /// Gets or sets the <see cref="string"/> for the specified <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The key to use for the lookup.</param>
        /// <returns>Returns the <see cref="string"/> for the specified <paramref name="key"/> if an explicit value has been set using the setter; otherwise returns <see cref="RootValue"/>.</returns>
        [ApiVersion("3.0.0")]
        public string this[CategoryKey key]
        {
            get { return IndexedProperty<string>.GetValue(dictionary, key); }
            set { IndexedProperty<string>.SetValue(value, dictionary, key); }
        }

        /// <summary>
        /// Parses whatever GetValue returns, including the root fallback. Use TryGetAxisExpression
        /// when the value may be null or empty.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ColumnExpressionParsed GetAxisExpression(CategoryKey key, DocumentNode preProcessorContext)
        {
            string expression = IndexedProperty<string>.GetValue(dictionary, key);
            return ColumnExpressionParsed.Create(expression, preProcessorContext);
        }
        
        [DoNotUseOutsideAssembly]
        internal bool TryGetAxisExpression(CategoryKey key, DocumentNode preProcessorContext, out ColumnExpressionParsed columnExpression)
        {
            // A null or empty expression, whether explicit or inherited from RootValue, means no
            // axis expression. It returns false and leaves the out value null instead of parsing.
            string expression = IndexedProperty<string>.GetValue(dictionary, key);
            if (string.IsNullOrEmpty(expression))
            {
                columnExpression = null;
                return false;
            }

            columnExpression = ColumnExpressionParsed.Create(expression, preProcessorContext);
            return true;
        }

        /// <summary>
        /// Clears all explicit values so that all lookups return <see cref="RootValue"/>.
        /// </summary>
        [ApiVersion("3.0.0")]
        public void Clear()
        {
            IndexedProperty<string>.Clear(dictionary);
        }

        /// <summary>
        /// Checks if there is an explicit value set for the given key.
        /// </summary>
        /// <param name="key">The key to use for the lookup.</param>
        /// <returns><see langword="true"/> if there is an explicit value set, if not <see langword="false"/>.</returns>
        [ApiVersion("3.0.0")]
        public bool Contains(CategoryKey key)
        {
            return IndexedProperty<string>.Contains(dictionary, key);
        }

        /// <summary>
        /// Checks if there is an explicit value set for the given keys.
        /// </summary>
        /// <param name="keys">An array containing the keys to use for the lookup.</param>
        /// <returns><see langword="true"/> if there is an explicit value set, if not <see langword="false"/>.</returns>
        [ApiVersion("3.0.0")]
        public bool Contains(params object[] keys)
        {
            return IndexedProperty<string>.Contains(dictionary, keys);
        }

        /// <summary>
        /// Exposes the live dictionary and not a copy, so changes made through the other members
        /// show up here and enumeration follows the rules of the underlying collection.
        /// </summary>
        internal IEnumerable<KeyValuePair<CategoryKey, string>> Entries => dictionary;
    }
}
