using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Indexed dictionary for <see cref="ScaleLabelLayout"/>. Not supported for continuous axes.
    /// </summary>
    [ApiVersion("10.9.0")]
    [Facade]
    public class IndexedScaleLabelLayout
    {
        /// <summary>
        /// The facade holds no state of its own; every read and write goes through this dictionary,
        /// so the owner's undo history records the changes.
        /// </summary>
        private readonly UndoableDictionary<CategoryKey, ScaleLabelLayout> dictionary;

        internal IndexedScaleLabelLayout(UndoableDictionary<CategoryKey, ScaleLabelLayout> dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// Gets or sets a ScaleLabelLayout from a parameter array of keys. An element in the parameter array is null to indicate the category wildcard.
        /// </summary>
        public ScaleLabelLayout this[params object[] keys]
        {
            // A null element in keys matches any category at that position.
            [ApiVersion("10.9.0")] get { return IndexedProperty<ScaleLabelLayout>.GetValue(dictionary, keys); }
            [ApiVersion("10.9.0")]
            set
            {
                // The value is validated before it is stored, so an undefined enum value never
                // reaches the dictionary.
                Robustness.ValidateEnum("value", typeof(ScaleLabelLayout), value);
                IndexedProperty<ScaleLabelLayout>.SetValue(value, dictionary, keys);
            }
        }


        /// <summary>
        /// Gets or sets a ScaleLabelLayout using a <see cref="CategoryKey"/>.
        /// </summary>
        public ScaleLabelLayout this[CategoryKey key]
        {
            [ApiVersion("10.9.0")] get { return IndexedProperty<ScaleLabelLayout>.GetValue(dictionary, key); }
            [ApiVersion("10.9.0")]
            set
            {
                Robustness.ValidateEnum("value", typeof(ScaleLabelLayout), value);
                IndexedProperty<ScaleLabelLayout>.SetValue(value, dictionary, key);
            }
        }

        /// <summary>
        /// Gets or sets the root ScaleLabelLayout i.e. where none of the Scale labels are specified.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the dictionary is empty.</exception>
        public ScaleLabelLayout RootValue
        {
            // The root value is the one stored where no category is specified.
            [ApiVersion("10.9.0")] get { return IndexedProperty<ScaleLabelLayout>.GetRootValue(dictionary); }
            [ApiVersion("10.9.0")]
            set
            {
                Robustness.ValidateEnum("value", typeof(ScaleLabelLayout), value);
                IndexedProperty<ScaleLabelLayout>.SetRootValue(value, dictionary);
            }
        }

        /// <summary>
        /// Clears the indexed property. In the Properties dialog the cell will be cleared and the property's value in the document will return <see cref="ScaleLabelLayout.Default"/>.
        /// </summary>
        [ApiVersion("10.9.0")]
        public void Clear()
        {
            IndexedProperty<ScaleLabelLayout>.Clear(dictionary);
        }

        /// <summary>
        /// Determines if the indexed property contains the specified key.
        /// </summary>
        [ApiVersion("10.9.0")]
        public bool Contains(CategoryKey key)
        {
            return IndexedProperty<ScaleLabelLayout>.Contains(dictionary, key);
        }

        /// <summary>
        /// Determines if the indexed property contains an indexed property range using a containing array of keys.
        /// </summary>
        [ApiVersion("10.9.0")]
        public bool Contains(params object[] keys)
        {
            return IndexedProperty<ScaleLabelLayout>.Contains(dictionary, keys);
        }

        /// <summary>
        /// Returns true only when every stored cell equals the root value. Reading the root first
        /// means an empty dictionary throws instead of returning true.
        /// </summary>
        internal bool ContainsSameValue()
        {
            ScaleLabelLayout value = IndexedProperty<ScaleLabelLayout>.GetRootValue(dictionary);

            // The comparison is against the root value, so one differing cell anywhere makes the
            // result false.
            foreach (ScaleLabelLayout cell in dictionary.Values)
            {
                if (value != cell)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
