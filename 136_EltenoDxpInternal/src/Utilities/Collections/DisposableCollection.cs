using System;
using System.Collections.Generic;
using System.Linq;
using static System.Environment;
using log4net;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
    /// <summary>
    /// Holds a collection of <see cref="IDisposable"/> objects which will be disposed
    /// when the collection is disposed.
    /// </summary>
    /// <remarks>
    /// <para>
    /// If the same <see cref="IDisposable"/> object is added to two different
    /// instances of <see cref="DisposableCollection"/>, two Dispose calls will
    /// be generated on that object resulting in undefined behavior.
    /// </para>
    /// <para>
    /// This type is thread-safe.
    /// </para>
    /// </remarks>
    internal sealed class DisposableCollection : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DisposableCollection));

        private readonly List<IDisposable> storage = new List<IDisposable>();

        private bool disposed;

        /// <summary>
        /// Gets a number which represents the count of items in this collection.
        /// </summary>
        public int Count
        {
            get
            {
                lock (storage)
                {
                    return storage.Count;
                }
            }
        }

        /// <summary>
        /// Adds an item to the collection. If the item is not <see langword="null"/>
        /// it is disposed when this collection is disposed.
        /// </summary>
        /// <param name="item">Item to dispose later. May be <see langword="null"/>.</param>
        public void Add(IDisposable item)
        {
            if (item == null)
            {
                return;
            }
            lock (storage)
            {
                if (disposed)
                {
                    // An item added after Dispose is only logged and never disposed; the caller
                    // still owns it.
                    Logger.ErrorFormat("Attempt to add an item of type '{0}' but the collection has already been disposed. The item will not be disposed.\r\n{1}", item.GetType().FullName, StackTrace);
                    return;
                }
                storage.Add(item);
            }
        }

        /// <summary>
        /// Performs <paramref name="action"/> when this <see cref="DisposableCollection"/> is disposed.
        /// </summary>
        /// <param name="action">Action to perform later. Will not be null.</param>
        public void Add(Action action)
        {
            Add(new ActionDisposer(action));
        }

        /// <summary>
        /// Adds a range of items. Each non-<see langword="null"/> item
        /// is disposed when this collection is disposed.
        /// </summary>
        /// <param name="items">Objects to dispose later. May not be <see langword="null"/>.
        /// May contain <see langword="null"/> objects.</param>
        public void AddRange(IEnumerable<IDisposable> items)
        {
            lock (storage)
            {
                if (disposed)
                {
                    Logger.ErrorFormat("Attempt to add items to the collection but it has already been disposed. The items will not be disposed.\r\n{0}", StackTrace);
                    return;
                }
                // The null filter runs under the lock. If items is a lazy sequence, it is
                // enumerated while the lock is held.
                storage.AddRange(items.Where(i => i != null));
            }
        }

        /// <summary>
        /// Disposes all items in this collection and empties the collection.
        /// </summary>
        public void Dispose()
        {
            IDisposable[] arrayToDispose;
            lock (storage)
            {
                if (disposed)
                {
                    return;
                }
                // The flag is set under the lock, so a second Dispose call returns early and no
                // item is disposed twice by this collection.
                disposed = true;
                arrayToDispose = storage.ToArray();
                storage.Clear();
                // This dispose should be safe outside the lock,
                // since nothing should be able to add any more items.
            }
            // Items are disposed in insertion order outside the lock. An exception stops the loop,
            // and the remaining items are left undisposed, since storage was already cleared.
            foreach (var disposable in arrayToDispose)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Returns a list of all currently stored items and then empties the collection.
        /// No Dispose is generated.
        /// </summary>
        /// <returns>The previously stored items.</returns>
        public IEnumerable<IDisposable> TakeOwnership()
        {
            // The disposed flag is not set here, so the collection keeps accepting new items, and
            // a later Dispose covers only those.
            var resultList = new List<IDisposable>();
            lock (storage)
            {
                resultList.AddRange(storage);
                storage.Clear();
            }
            return resultList;
        }

        private class ActionDisposer : IDisposable
        {
            private readonly Action action;

            public ActionDisposer(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action.Invoke();
            }
        }
    }
}
