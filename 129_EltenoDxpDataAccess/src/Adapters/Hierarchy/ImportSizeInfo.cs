using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy
{
	/// <summary>
	/// Information regarding the cost and/or limitations that will occur when importing the query.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class ImportSizeInfo
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="table">A collection of key/values items to be displayed in the UI.</param>
		/// <param name="detailedMessage">The message shown to the user.</param>
		public ImportSizeInfo(IReadOnlyCollection<LocalizedKeyValuePair> table, string detailedMessage)
		{
			// The arguments are stored as given; null is not checked.
			DetailedMessage = detailedMessage;
			Table = table;
		}

		/// <summary>
		/// The collection of key/value pairs that is displayed in the UI.
		/// </summary>
		public IReadOnlyCollection<LocalizedKeyValuePair> Table { get; private set; }

		///<summary>
		/// The detailed message that is displayed in the UI.
		///</summary>
		public string DetailedMessage { get; private set; }
	}
}
