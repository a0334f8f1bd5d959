using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A set that cannot be changed.
	/// </summary>
	/// <typeparam name="T">The item type.</typeparam>
	public interface IImmutableSet<T> : IReadOnlyCollection<T>
	{
		/// <summary>
		/// Tells whether the set holds the given item.
		/// </summary>
		bool Contains(T item);
	}
}
