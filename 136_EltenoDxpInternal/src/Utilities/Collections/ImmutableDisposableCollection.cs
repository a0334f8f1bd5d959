using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
    /// <summary>
    /// A fixed set of disposables, taken over from a <see cref="DisposableCollection"/> when
    /// created, that are disposed together, once.
    /// </summary>
    internal sealed class ImmutableDisposableCollection : IDisposable
    {
        private readonly IDisposable[] items;
        private int disposed;

        /// <summary>
        /// Takes over the items of the given collection, which is left empty.
        /// </summary>
        /// <param name="collection">The collection whose items are taken over.</param>
        public ImmutableDisposableCollection(DisposableCollection collection)
        {
            this.items = new List<IDisposable>(collection.TakeOwnership()).ToArray();
        }

        /// <summary>
        /// Disposes the items in the order they were added; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (System.Threading.Interlocked.Exchange(ref this.disposed, 1) != 0)
            {
                return;
            }

            foreach (IDisposable item in this.items)
            {
                item.Dispose();
            }
        }
    }
}
