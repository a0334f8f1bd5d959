using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// A collection that counts how many times each item was added (its multiplicity).
	/// </summary>
	internal interface IBag<T> : ICollection<T>
	{
	}
}
