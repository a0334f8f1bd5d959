using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ImmutableCollections
{
	/// <summary>
	/// Two values that cannot be changed once created. Two pairs are equal when both their values are equal.
	/// </summary>
	/// <typeparam name="T1">The type of the first value.</typeparam>
	/// <typeparam name="T2">The type of the second value.</typeparam>
	[Serializable]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(1, 0)]
	public sealed class ImmutablePair<T1, T2> : IEquatable<ImmutablePair<T1, T2>>
	{
		/// <summary>
		/// Creates a pair of the given values.
		/// </summary>
		/// <param name="first">The first value.</param>
		/// <param name="second">The second value.</param>
		public ImmutablePair(T1 first, T2 second)
		{
			this.First = first;
			this.Second = second;
		}

		/// <summary>
		/// The first value.
		/// </summary>
		public T1 First { get; }

		/// <summary>
		/// The second value.
		/// </summary>
		public T2 Second { get; }

		/// <inheritdoc />
		public bool Equals(ImmutablePair<T1, T2> other)
		{
			return other != null
				&& EqualityComparer<T1>.Default.Equals(this.First, other.First)
				&& EqualityComparer<T2>.Default.Equals(this.Second, other.Second);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return this.Equals(obj as ImmutablePair<T1, T2>);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return unchecked((EqualityComparer<T1>.Default.GetHashCode(this.First) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(this.Second));
		}
	}
}
