/*
 * Stores INamable items in a keyed collection looked up by each item's Name. Duplicate names and
 * name lookups follow KeyedCollection rules.
 */
using System;
using System.Collections.ObjectModel;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// A collection that allows lookups based on a string handle and is persisted.
    /// </summary>
    /// <remarks>
    /// <para>This class is meant for internal use only.</para>
    /// </remarks>
    [PersistenceVersion(2, 0)]
    [Serializable]
    internal class NamedCollection<T> : KeyedCollection<string, T> where T : INamable
    {
        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override string GetKeyForItem(T item)
        {
            // The name is read when an item is added, so changing it afterwards does not update
            // the lookup key.
            return item.Name;
        }


        public NamedCollection()
        {
        }
    }
}
