using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Search expression utility functions.</summary>
	[DataAccessApi]
	public sealed class AdapterLibrarySearchExpression {
		private readonly Predicate<AdapterLibraryItem> isMatch;

		internal AdapterLibrarySearchExpression(string expression, Predicate<AdapterLibraryItem> isMatch) {
			this.isMatch = isMatch;
			Expression = expression;
		}

		/// <summary>Gets the original search expression.</summary>
		public string Expression { get; }

		/// <summary>Determines whether the specified generic data item matches the search pattern.</summary>
		/// <param name="item">The generic data item.</param>
		public bool Matches(AdapterLibraryItem item) {
			// The predicate is not null-checked; a null predicate throws on the first match.
			return isMatch(item);
		}
	}
}
