using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Represents a collection of library items.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class LibraryItemCollection : IEnumerable<LibraryItem>
    {
        private readonly IList<LibraryItem> items;

        /// <summary>
        /// Converts every entry right away, so the collection is a snapshot and enumerating it does
        /// not touch the source again.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal LibraryItemCollection(IEnumerable<LibraryEntry> collection)
        {
            // A null source throws; an empty source gives an empty collection.
            Robustness.ValidateArgumentNotNull("collection", collection);

            items = new List<LibraryItem>();
            foreach (var entry in collection)
                items.Add(new LibraryItem(entry));
        }

        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        /// <since>3.1.0</since>
        public int Count => items.Count;

        /// <summary>
        /// Gets the library item at the specified index.
        /// </summary>
        /// <since>3.1.0</since>
        public LibraryItem this[int index] => items[index];

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// 
        /// <returns>
        /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
        /// </returns>
        [ApiVersion("3.0.0")]
        public IEnumerator<LibraryItem> GetEnumerator()
        {
            // Iterates through a yield block rather than returning the list enumerator, so callers
            // cannot cast back to the mutable list.
            foreach (LibraryItem item in items)
                yield return item;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// 
        /// <returns>
        /// An <see cref="IEnumerator"/> object that can be used to iterate through the
        /// collection.
        /// </returns>
        [ApiVersion("3.0.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
