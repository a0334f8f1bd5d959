using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Represents the caching behavior for a DataTable.
	/// </summary>
	[Serializable]
	[PersistenceVersion(25, 0)]
	[PersistenceCompatibilityTypeAdded(25, 0)]
	internal enum DataCachingBehavior
	{
		/// <summary>
		/// Linked data behavior.
		/// </summary>
		Linked,
		/// <summary>
		/// Cached data behavior.
		/// </summary>
		Cached,
		/// <summary>
		/// Embedded data behavior.
		/// </summary>
		Embedded,
	}
}
