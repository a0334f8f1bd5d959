using System;

namespace Elteno.Dxp.Data.AsyncImport
{
	/// <summary>
	/// Bit flags. Each option allows a faster but less exact answer to a loading-view request.
	/// </summary>
	[Flags]
	internal enum LoadingViewRequestOptions
	{
		None = 0,
		/// <summary>
		/// Only return the rows in the requested view. Currently used by the web player
		/// </summary>
		LimitToRequestedRowCount = 1 << 0,
		/// <summary>
		/// The loading view request does not need to reflect that actual values in a column, if necessary to service the request faster
		/// </summary>
		AllowArbitraryRowValues = 1 << 1,
		/// <summary>
		/// Utilize the fudging columns out ability of Derived and Dot nestedness to avoid having to respond to the anticipated side-effects of a view query like discounted/excludeed rows.
		/// The values in the excess columns will not be valid.
		/// </summary>
		AllowFudgingColumnsOutOnThisOne = 1 << 2,
		/// <summary>
		/// The requested rows may be a sample of the data rather than its first rows.
		/// </summary>
		SampleRows = 1 << 3,
		/// <summary>
		/// The row count reported for the first requested rows must be exact even when the rest is approximate.
		/// </summary>
		EnsureAtLeastFirstRowCountIsExact = 1 << 4,
	}
}
