using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Columns
{
	/// <summary>
	/// Added at persistence version 21. Default picks all or distinct values from the column's data
	/// type.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal enum DataOverviewColumnMode
	{
		/// <summary>
		/// Use data overview column mode based on datatype of a column.
		/// </summary>
		Default,
		/// <summary>
		/// Use all values from column.
		/// </summary>
		AllValues,
		/// <summary>
		/// Use distinct values from column.
		/// </summary>
		DistinctValues
	}
}
