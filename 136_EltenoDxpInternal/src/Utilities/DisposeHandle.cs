using System;

namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// A reference counted handle to an <see cref="IDisposable"/> object, that will be disposed as soon as all corresponding handles have themselves been disposed of.
    /// </summary>
    /// <typeparam name="T">The type of the underlying reference counted value.</typeparam>
    internal sealed class DisposeHandle<T> : IDisposable where T : IDisposable
    {
        private ReferenceCounted<T> referenceCountedValue;
        private DisposeTracker disposeTracker;

        private DisposeHandle(ReferenceCounted<T> referenceCountedValue)
        {
            this.referenceCountedValue = referenceCountedValue;
            // Each handle gets its own tracker, separate from the shared counted value.
            disposeTracker = DisposeTrackerLog<DisposeHandle<T>>.CreateDisposeTracker(DisposeTrackerLogOverhead.Normal);
        }

        /// <summary>
        /// Gets the value associated with this handle.
        /// </summary>
        public T Value
        {
            get
            {
                if (referenceCountedValue == null)
                {
                    throw new ObjectDisposedException("Attempt to read the value from a disposed handle");
                }
                return referenceCountedValue.Value;
            }
        }

        /// <summary>
        /// Creates a new disposable handle, that wraps and disposes of <paramref name="value"/> as soon as all corresponding handles have been themselves disposed of.
        /// </summary>
        /// <param name="value">The value to wrap.</param>
        /// <returns>A disposable handle.</returns>
        public static DisposeHandle<T> Create(T value)
        {
            return new DisposeHandle<T>(new ReferenceCounted<T>(value));
        }

        /// <summary>
        /// Creates a new disposable handle, that resolves to the same underlying value as this handle.
        /// </summary>
        /// <returns>A disposable handle.</returns>
        /// <remarks>The underlying value will not be disposed until neither all handles returned by both <see cref="Create"/> and <see cref="Clone"/> 
        /// have been disposed of.</remarks>
        public DisposeHandle<T> Clone()
        {
            // The count is raised before the new handle exists, so the value cannot reach zero in
            // between. Cloning a disposed handle throws NullReferenceException.
            referenceCountedValue.IncreaseReferenceCount();
            return new DisposeHandle<T>(referenceCountedValue);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Clearing the field makes a second Dispose a no-op, so one handle can never release
            // its reference twice.
            if (referenceCountedValue != null)
            {
                referenceCountedValue.DecreaseReferenceCount();
                referenceCountedValue = null;
            }
            DisposeTracker.DisposeAndClear(ref disposeTracker);
        }
    }

    /// <summary>
    /// Creates <see cref="DisposeHandle{T}"/> instances with the type taken from the value.
    /// </summary>
    internal static class DisposeHandle
    {
        /// <summary>
        /// Creates a handle that owns the value, as <see cref="DisposeHandle{T}.Create"/>.
        /// </summary>
        public static DisposeHandle<T> Create<T>(T value) where T : IDisposable
        {
            return DisposeHandle<T>.Create(value);
        }
    }
}
