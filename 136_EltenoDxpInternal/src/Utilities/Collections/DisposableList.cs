using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A list of <see cref="System.IDisposable"/> items that when disposed disposes all items within the list.
	/// </summary>
	/// <typeparam name="T">A type of <see cref="System.IDisposable"/>.</typeparam>
	internal class DisposableList<T> : System.IDisposable where T : IDisposable
	{
		/// <summary>
		/// Creates a new instance of <see cref="DisposableList{T}"/>.
		/// </summary>
		public DisposableList()
		{
			list = new List<T>();
		}

		/// <summary>
		/// Gets the list of <see cref="IDisposable"/> items used in this <see cref="DisposableList{T}"/>.
		/// </summary>
		public List<T> List
		{
			get
			{
				// A null list marks the object as disposed.
				if (list == null)
				{
					throw new ObjectDisposedException(this.GetType().FullName);
				}
				return list;
			}
		}

		/// <summary>
		/// Disposes this <see cref="DisposableList{T}"/>.  Upon completion all of the items are disposed as well and the list is destroyed.
		/// </summary>
		public void Dispose()
		{
			if (list == null)
			{
				return;
			}

			// walk through the list and dispose of all
			foreach (var item in list)
			{
				// If an item's Dispose throws, the list stays non-null, so calling Dispose again
				// disposes the earlier items a second time.
				item.Dispose();
			}

			// erase
			list = null;
		}

		private List<T> list;
	}
}
