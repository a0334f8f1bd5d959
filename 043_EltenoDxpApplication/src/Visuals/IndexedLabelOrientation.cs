using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Indexed dictionary for <see cref="LabelOrientation"/>. Not supported for continuous axes.
    /// </summary>
    [ApiVersion("10.9.0")]
    [Facade]
    public class IndexedLabelOrientation
    {
        /// <summary>
        /// The facade holds no state of its own; every read and write goes through this dictionary,
        /// so the owner's undo history records the changes.
        /// </summary>
        private readonly UndoableDictionary<CategoryKey, LabelOrientation> dictionary;

        internal IndexedLabelOrientation(UndoableDictionary<CategoryKey, LabelOrientation> dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// Gets or sets a LabelOrientation from a parameter array of keys. An element in the parameter array is null to indicate the category wildcard.
        /// </summary>
        public LabelOrientation this[params object[] keys]
        {
            // A null element in keys matches any category at that position.
            [ApiVersion("10.9.0")] get { return IndexedProperty<LabelOrientation>.GetValue(dictionary, keys); }
            [ApiVersion("10.9.0")]
            set
            {
                // The value is validated before it is stored, so an undefined enum value never
                // reaches the dictionary.
                Robustness.ValidateEnum("value", typeof(LabelOrientation), value);
                IndexedProperty<LabelOrientation>.SetValue(value, dictionary, keys);
            }
        }


        /// <summary>
        /// Gets or sets a LabelOrientation using a <see cref="CategoryKey"/>.
        /// </summary>
        public LabelOrientation this[CategoryKey key]
        {
            [ApiVersion("10.9.0")] get { return IndexedProperty<LabelOrientation>.GetValue(dictionary, key); }
            [ApiVersion("10.9.0")]
            set
            {
                Robustness.ValidateEnum("value", typeof(LabelOrientation), value);
                IndexedProperty<LabelOrientation>.SetValue(value, dictionary, key);
            }
        }

        /// <summary>
        /// Gets or sets the root LabelOrientation i.e. where none of the Axis categries are specified.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the dictionary is empty.</exception>
        public LabelOrientation RootValue
        {
            [ApiVersion("10.9.0")] get { return IndexedProperty<LabelOrientation>.GetRootValue(dictionary); }
            [ApiVersion("10.9.0")]
            set
            {
                Robustness.ValidateEnum("value", typeof(LabelOrientation), value);
                IndexedProperty<LabelOrientation>.SetRootValue(value, dictionary);
            }
        }

        /// <summary>
        /// Clears the indexed property. In the Properties dialog the cell will be cleared and the property's value in the document will return <see cref="LabelOrientation.Default"/>.
        /// </summary>
        [ApiVersion("10.9.0")]
        public void Clear()
        {
            IndexedProperty<LabelOrientation>.Clear(dictionary);
        }

        /// <summary>
        /// Determines if the indexed property contains the specified key.
        /// </summary>
        [ApiVersion("10.9.0")]
        public bool Contains(CategoryKey key)
        {
            return IndexedProperty<LabelOrientation>.Contains(dictionary, key);
        }

        /// <summary>
        /// Determines if the indexed property contains an indexed property range using a containing array of keys.
        /// </summary>
        [ApiVersion("10.9.0")]
        public bool Contains(params object[] keys)
        {
            return IndexedProperty<LabelOrientation>.Contains(dictionary, keys);
        }

        /// <summary>
        /// Returns true only when every stored cell equals the root value. Reading the root first
        /// means an empty dictionary throws instead of returning true.
        /// </summary>
        internal bool ContainsSameValue()
        {
            LabelOrientation value = IndexedProperty<LabelOrientation>.GetRootValue(dictionary);

            // The comparison is against the root value, so one differing cell anywhere makes the
            // result false.
            foreach (LabelOrientation cell in dictionary.Values)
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
