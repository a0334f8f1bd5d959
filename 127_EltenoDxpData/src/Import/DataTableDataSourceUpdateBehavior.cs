using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Represents the update behavior for a DataTableDataSource.
	/// </summary>
	[Serializable]
	[ApiVersion("7.0.0")]
	[PersistenceVersion(17, 0)]
	public enum DataTableDataSourceUpdateBehavior
	{
		/// <summary>
		/// The data table data source will update automatically when it detects a change in it's underlying source.
		/// </summary>
		[ApiVersion("7.0.0")]
		Automatic,
		/// <summary>
		/// The data table data source will not check for changes in the underlying source until manually triggered.
		/// </summary>
		[ApiVersion("7.0.0")]
		Manual
	}
}
