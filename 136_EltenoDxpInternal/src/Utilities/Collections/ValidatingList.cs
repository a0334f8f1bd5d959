using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A list that refuses null items, whether added, inserted or set.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	public class ValidatingList<T> : Collection<T>
	{
		/// <summary>
		/// Creates an empty list.
		/// </summary>
		public ValidatingList()
		{
		}

		/// <summary>
		/// Creates a list holding the given items, in their order.
		/// </summary>
		/// <param name="items">The first items; none may be null.</param>
		public ValidatingList(IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				this.Add(item);
			}
		}

		/// <summary>
		/// Adds the given items at the end, in their order; none may be null.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				this.Add(item);
			}
		}

		/// <inheritdoc />
		protected override void InsertItem(int index, T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			base.InsertItem(index, item);
		}

		/// <inheritdoc />
		protected override void SetItem(int index, T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			base.SetItem(index, item);
		}
	}
}
