using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// Keeps weak references to the live instances of <typeparamref name="T"/> that registered
    /// themselves, so they can be counted and listed without being kept alive.
    /// </summary>
    internal static class ObjectTracker<T> where T : class
    {
        private static readonly List<WeakReference> trackedObjects = new List<WeakReference>();

        /// <summary>
        /// Registers an instance; it is dropped from the tracker once it has been collected.
        /// </summary>
        internal static void Add(T item)
        {
            lock (trackedObjects)
            {
                trackedObjects.Add(new WeakReference(item));
            }
        }

        /// <summary>
        /// The number of tracked instances still alive.
        /// </summary>
        internal static int ObjectTrackerCount
        {
            get { return LiveObjects().Count; }
        }

        /// <summary>
        /// The tracked instances still alive. Collected ones are removed from the tracker.
        /// </summary>
        internal static List<T> LiveObjects()
        {
            var result = new List<T>();
            lock (trackedObjects)
            {
                trackedObjects.RemoveAll(reference =>
                {
                    var target = reference.Target as T;
                    if (target == null)
                    {
                        return true;
                    }

                    result.Add(target);
                    return false;
                });
            }

            return result;
        }
    }
}
