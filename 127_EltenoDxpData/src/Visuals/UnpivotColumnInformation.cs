using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals {
	/// <summary>
	/// Information about an unpivot column
	/// </summary>
	internal class UnpivotColumnInformation : IEquatable<UnpivotColumnInformation>, IComparable<UnpivotColumnInformation> {
		private readonly string name;
		private readonly string displayName;
		private readonly int unpivotIndex;

		public UnpivotColumnInformation(string name, string displayName, int unpivotIndex) {
			this.name = name;
			this.displayName = displayName;
			this.unpivotIndex = unpivotIndex;
		}

		/// <summary>
		/// The plot value
		/// </summary>
		public string DisplayName {
			get { return displayName; }
		}

		/// <summary>
		/// The internal plot value name
		/// </summary>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// The index of the unpivot column
		/// </summary>
		public int UnpivotIndex {
			get { return unpivotIndex; }
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">The object to compare with the current object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(UnpivotColumnInformation other) {
			if (other == null)
				return false;

			// Equality needs all three fields to match, and names are compared ordinally, so case
			// matters. A null Name or DisplayName must be handled by EqualsOrdinal.
			if (Name.EqualsOrdinal(other.Name) && DisplayName.EqualsOrdinal(other.DisplayName))
				return UnpivotIndex.Equals(other.UnpivotIndex);

			return false;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj) {
			return Equals(obj as UnpivotColumnInformation);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode() {
			// The hash combines the same three fields used by Equals, keeping equal objects at
			// equal hashes.
			return ((37 * 17 + Name.GetHashCodeOrdinal()) * 17 + DisplayName.GetHashCodeOrdinal()) * 17 + UnpivotIndex.GetHashCode();
		}

		public int CompareTo(UnpivotColumnInformation other) {
			// Ordering uses only UnpivotIndex, so two unequal objects with the same index compare
			// as 0. The argument must not be null.
			return UnpivotIndex.CompareTo(other.UnpivotIndex);
		}
	}
}
