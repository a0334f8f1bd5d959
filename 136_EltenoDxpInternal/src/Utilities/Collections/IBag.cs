using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A collection that counts how many times each item was added (its multiplicity).
	/// </summary>
	internal interface IBag<T> : ICollection<T>
	{
		/// <summary>
		/// Returns the multiplicity (number of occurrences) of an item; 0 when it is absent.
		/// </summary>
		int GetMultiplicity(T item);
	}
}
