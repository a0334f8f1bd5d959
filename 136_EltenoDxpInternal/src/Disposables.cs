using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// This class is slightly mutable but represents a way to keep track of
	/// local ownership after an expression. Calling dispose on this class will dispose
	/// the contents if any and also block any future additions
	/// </summary>
	internal sealed class Disposables : IDisposable
	{
		private readonly List<IDisposable> list = new List<IDisposable>();
		private bool disposed;

		/// <summary>
		/// Add a <code>IDiposable</code> instance
		/// </summary>
		public bool Add(Action callback)
		{
			return Add(new Disposable(callback));
		}

		/// <summary>
		/// Add a <code>IDiposable</code> instance
		/// </summary>
		public bool Add(IDisposable item)
		{
			if (item == null)
			{
				return false;
			}

			// The disposed check and the add share the lock, so no item can slip in after Dispose
			// has taken its snapshot and be left undisposed.
			lock (list)
			{
				if (disposed)
				{
					return false;
				}

				list.Add(item);
				return true;
			}
		}

		/// <summary>
		/// Clear the list
		/// Clearing the instance will not prevent any future additions
		/// </summary>
		public void Clear()
		{
			lock (list)
			{
				list.Clear();
			}
		}

		/// <summary>
		/// Dispose the contents if any
		/// </summary>
		public void Dispose()
		{
			IDisposable[] disposables;
			lock (list)
			{
				disposed = true;
				// Items are copied and disposed outside the lock so their Dispose code cannot
				// deadlock against Add or Remove; the list is not cleared, so a second Dispose
				// disposes them again.
				disposables = list.ToArray();
			}

			foreach (var disposable in disposables)
			{
				disposable.Dispose();
			}
		}

		/// <summary>
		/// Remove an IDiposable instance if available
		/// </summary>
		public bool Remove(IDisposable item)
		{
			lock (list)
			{
				return list.Remove(item);
			}
		}
	}
}
