using System;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Specifies how the data source can be imported, either Import (copied to the Elteno server), In-database (using direct SQL queries) or both.
	/// Support depends on the data source type.
	/// </summary>
	[Flags]
	[DataAccessApi]
	public enum AllowedImportModes {
		/// <summary>
		/// Not importable.
		/// </summary>
		None = 0,
		/// <summary>
		/// Can use as Import only.
		/// </summary>
		Import = 1,
		/// <summary>
		/// Can use as In-database only.
		/// </summary>
		InDatabase = 2,
		/// <summary>
		/// Can use as either Import or In-database.
		/// </summary>
		All = 3,
		/// <summary>The data is loaded on demand.</summary>
		DataOnDemand = 4
	}
}
