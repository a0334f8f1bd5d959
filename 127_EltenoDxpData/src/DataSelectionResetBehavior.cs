namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Identifies the reset behavior of a data selection.
	/// </summary>
	/// <remarks>
	/// This option is deprecated and the behavior is now chosen for each visualization.
	/// </remarks>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Obsolete("Changing ResetBehavior is not supported")]
	public enum DataSelectionResetBehavior
	{
		/// <summary>
		/// Undefined. Resets the selection to all available rows.
		/// </summary>
		[ApiVersion("2.0")]
		Fill,

		/// <summary>
		/// Resets the selection to no rows.
		/// </summary>
		[ApiVersion("2.0")]
		Clear
	}
}
