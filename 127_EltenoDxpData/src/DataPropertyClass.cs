namespace Elteno.Dxp.Data
{
	using System;
	using System.ComponentModel;

	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Identifies a node of a data tree in terms of data management.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(6, 0)]
	public enum DataPropertyClass
	{
		/// <summary>
		/// References the document.
		/// </summary>
		[ApiVersion("2.0")]
		[Obsolete("Use Document instead.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		Analysis = 0,

		/// <summary>
		/// References the document.
		/// </summary>
		[ApiVersion("2.1.0")]
		Document = 0,

		/// <summary>
		/// References a single column.
		/// </summary>
		[ApiVersion("2.0")]
		Column = 1,

		/// <summary>
		/// References a single table.
		/// </summary>
		[ApiVersion("2.0")]
		Table = 2,
		/// <summary>
		/// References a single row.
		/// </summary>
		Row = 3
	}
}
