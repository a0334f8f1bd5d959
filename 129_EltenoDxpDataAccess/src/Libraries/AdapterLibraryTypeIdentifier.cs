using System;
using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Identifies a data library type.</summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class AdapterLibraryTypeIdentifier {

		/// <summary>Creates a new instance of <see cref="AdapterLibraryTypeIdentifier"/>.</summary>
		/// <param name="name">The type name.</param>
		public AdapterLibraryTypeIdentifier(string name) {
			// A null name is rejected because Equals and GetHashCode both depend on it.
			Robustness.ValidateArgumentNotNull(nameof(name), name);
			Name = name;
		}

		/// <summary>The type name.</summary>
		public string Name { get; }

		/// <summary>Gets a string representation of this instance.</summary>
		public override string ToString() {
			return Name;
		}

		/// <summary>Gets an indicator value specifying whether this instance is equal to another one.</summary>
		/// <param name="obj">The other instance.</param>
		public override bool Equals(object obj) {
			// Comparison ignores case, so "Abc" and "ABC" are the same library type when
			// deserializing.
			return string.Equals((obj as AdapterLibraryTypeIdentifier)?.Name, Name, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>Gets the hash code of this instance.</summary>
		public override int GetHashCode() {
			// The name is upper-cased first so that hashing agrees with the case-insensitive
			// Equals.
			return Name.ToUpperInvariant().GetHashCodeOrdinal();
		}
	}
}
