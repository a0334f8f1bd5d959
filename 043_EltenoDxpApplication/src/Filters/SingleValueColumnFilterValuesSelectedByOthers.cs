/*
 * Holds an immutable record of a column filter's distinct values and whether empty values are
 * included, flagging IncludeAll whenever that set has any entries.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Filters
{
	[Elteno.Dxp.Framework.DocumentModel.Immutable]
	internal sealed class SingleValueColumnFilterValuesSelectedByOthers
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SingleValueColumnFilterValuesSelectedByOthers(IndexSet distinctValues, bool includeEmpty)
		{
			DistinctValues = distinctValues;
			// IncludeAll depends only on the count: an empty set gives false, and any non-empty
			// set gives true regardless of which values it holds.
			IncludeAll = distinctValues.Count > 0;
			IncludeEmpty = includeEmpty;
		}

		public IndexSet DistinctValues { get; private set; }

		public bool IncludeAll { get; private set; }

		public bool IncludeEmpty { get; private set; }
	}
}
