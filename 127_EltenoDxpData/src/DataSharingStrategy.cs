namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Describes how the data sharing should behave when succeeding in sharing the data.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(2, 0)]
	internal enum DataSharingStrategy
	{
		/// <summary>
		/// When succeeding in sharing data, the data from the producer is always used.
		/// This may result in rewriting of the producer if the column is then mapped.
		/// </summary>
		AlwaysShareData = 0,

		/// <summary>
		/// When succeeding in sharing data, the data from the current data pipeline is used.
		/// </summary>
		NeverShareData = 1,

		/// <summary>
		/// When succeeding in sharing data, if the data pipelines are not the same, the data from the
		/// current data pipeline is used. When the data pipelines are identical, the data from the
		/// producer is used.
		/// </summary>
		ShareFreshData = 2
	}
}
