namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Identifies how data selections interact with the tables in a <see cref="DataManager"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Obsolete("This scope is always TableGroup.")]
	public enum DataSelectionScope
	{
		/// <summary>
		/// Selections are shared between tables within a <see cref="DataTable.ExternalIdentity"/> (TableGroup).
		/// </summary>
		[ApiVersion("2.0")]
		TableGroup,

		/// <summary>
		/// Selections are shared between all tables in the <see cref="DataManager"/>, regardless of table group.
		/// </summary>
		[ApiVersion("2.0")]
		DataManager
	}
}
