using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Internal.Utilities.Collections
{
	/// <summary>
	/// Compares objects by identity: two references are equal only when they are the same object,
	/// whatever Equals and GetHashCode the type overrides.
	/// </summary>
	/// <typeparam name="T">The element type.</typeparam>
	public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>
		where T : class
	{
		/// <summary>
		/// The comparer instance.
		/// </summary>
		public static readonly ReferenceEqualityComparer<T> Default = new ReferenceEqualityComparer<T>();

		private ReferenceEqualityComparer()
		{
		}

		/// <summary>
		/// Tells whether the two references are to the same object.
		/// </summary>
		public bool Equals(T x, T y)
		{
			return ReferenceEquals(x, y);
		}

		/// <summary>
		/// Gets the identity hash code of the object.
		/// </summary>
		public int GetHashCode(T obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}
}
