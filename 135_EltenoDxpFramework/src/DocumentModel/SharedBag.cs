using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A decorator that makes its contents shared.
    /// </summary>
    /// <typeparam name="T">The type of the elements in the bag.</typeparam>
    internal sealed class SharedBag<T> : IBag<T> where T : ISharedComponent
    {
        private readonly SharedDictionary<T, int> wrapped;

        /// <summary>
        /// Creates a new <see cref="SharedBag{T}"/> that wraps another <see cref="IBag{T}"/>.
        /// </summary>
        /// <param name="bag">The bag to wrap.</param>
        /// <param name="sharedComponentFactory">Component factory to use when creating shared components.</param>
        public SharedBag(IBag<T> bag, SharedComponentFactory sharedComponentFactory)
        {
            // Multiplicities are gathered into a plain dictionary first and wrapped once at the
            // end, so the shared dictionary is built in one step.
            Dictionary<T, int> entries = new Dictionary<T, int>();
            foreach (T listener in bag)
            {
                int multiplicity = bag.GetMultiplicity(listener);
                // The factory hands back the shared counterpart through a callback, and the entry
                // is keyed by that shared item rather than by the original listener. If two
                // listeners map to the same shared item, Add throws.
                sharedComponentFactory.Get(listener, sharedItem => entries.Add(sharedItem, multiplicity));
            }
            wrapped = new SharedDictionary<T, int>(entries);
        }

        /// <summary>
        /// Gets the entire number of elements in the bag.
        /// </summary>
        public int Count { get { return wrapped.Count; } }

        /// <summary>
        /// Gets a value indicating whether the bag is read-only.
        /// </summary>
        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Adds an element to the bag.
        /// </summary>
        /// <param name="item">The element to add.</param>
        public void Add(T item)
        {
            int multiplicity;
            // An item not yet present starts at zero, so the first Add stores 1 and a second Add
            // stores 2.
            if (!wrapped.TryGetValue(item, out multiplicity))
            {
                multiplicity = 0;
            }
            multiplicity++;

            // The key set holds each distinct item once, so Count and enumeration ignore
            // multiplicity; an item added 3 times counts as 1.
            wrapped[item] = multiplicity;
        }

        /// <summary>
        /// Clears the bag from all elements.
        /// </summary>
        public void Clear()
        {
            wrapped.Clear();
        }

        /// <summary>
        /// Checks whether an element exist in the bag.
        /// </summary>
        /// <param name="item">The element to check.</param>
        /// <returns><c>true</c> if the element is found; <c>false</c> otherwise.</returns>
        public bool Contains(T item)
        {
            return wrapped.ContainsKey(item);
        }

        /// <summary>
        /// Copies the bag elements to a one-dimensional array.
        /// </summary>
        /// <param name="array">The one-dimensional target array.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Only distinct items are copied, one slot each, whatever their multiplicity.
            wrapped.Keys.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the multiplicity value of an element.
        /// </summary>
        /// <param name="item">The element to look for.</param>
        /// <returns>The multiplicity of the element or zero if the element does not exist in the bag.</returns>
        public int GetMultiplicity(T item)
        {
            int multiplicity;
            return wrapped.TryGetValue(item, out multiplicity) ? multiplicity : 0;
        }

        /// <summary>
        /// Removes an element from the bag.
        /// </summary>
        /// <param name="item">The element to remove.</param>
        /// <returns><c>true</c> if an element was removed; <c>false</c> otherwise.</returns>
        public bool Remove(T item)
        {
            int multiplicity;
            // An absent item leaves the bag unchanged and returns false.
            if (wrapped.TryGetValue(item, out multiplicity))
            {
                multiplicity--;
                // The entry is removed when its count reaches zero, so Contains and Count never
                // report an item with multiplicity 0. For example, two Adds followed by two
                // Removes leave no entry.
                if (multiplicity == 0)
                {
                    wrapped.Remove(item);
                }
                else
                {
                    wrapped[item] = multiplicity;
                }
                return true;
            }
            return false;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator for the bag.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return wrapped.Keys.GetEnumerator();
        }
    }
}
