/*
 * Base for disposable drawing wrappers. Callers can register extra IDisposable objects, and
 * Dispose(true) disposes them along with a dispose tracker, then marks the instance disposed. The
 * type parameter is the derived type, so SuppressDisposeTracking can return the instance typed as
 * itself.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal abstract class SfDisposableObject<T> : IDisposable
		where T : class
	{
		private Disposables cleanup;
		private volatile bool disposed;
		private DisposeTracker disposeTracker;

		protected SfDisposableObject()
		{
			disposeTracker = DisposeTrackerLog<T>.CreateDisposeTracker();
		}

		public bool IsDisposed => disposed;

		public void AddDisposable(IDisposable disposable)
		{
			if (disposed)
			{
				throw new InvalidOperationException("Attempt to register object for disposal but the instance has already been disposed");
			}

			cleanup ??= new Disposables();
			cleanup.Add(disposable);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Drops the tracker created in the constructor ahead of disposal, then returns this cast
		/// to T, which is null if the instance is not a T.
		/// </summary>
		public T SuppressDisposeTracking()
		{
			if (disposeTracker is not null)
			{
				DisposeTracker.DisposeAndClear(ref disposeTracker);
			}

			return this as T;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				cleanup?.Dispose();
				cleanup = null;

				if (disposeTracker is not null)
				{
					DisposeTracker.DisposeAndClear(ref disposeTracker);
				}

				// Only the disposing path cleans up and sets the flag; a call with disposing false
				// leaves everything as it was.
				disposed = true;
			}
		}

		protected void ValidateNotDisposed()
		{
			if (disposed)
			{
				throw new ObjectDisposedException("Reference to disposed object of type " + GetType().FullName + ".");
			}
		}
	}
}
