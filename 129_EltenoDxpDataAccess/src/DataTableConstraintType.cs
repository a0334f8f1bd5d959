using System;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Unique is obsolete, so PrimaryKey is the only kind to use.
	/// </summary>
	[DataAccessApi]
	public enum DataTableConstraintType {
		/// <summary>    
		/// Constraint is a primary key constraint. 
		/// A primary key constraint on a table or set of tables defines one or more keys
		/// that are the "primary" keys in that table or set of tables, 
		/// i.e. uniquely identifying one row of that table or set of tables.
		/// </summary>
		PrimaryKey,

		/// <summary>    
		/// Constraint is a unique constraint. Do not use it.
		/// </summary>
		[Obsolete("Do not use.")]
		Unique
	};
}
