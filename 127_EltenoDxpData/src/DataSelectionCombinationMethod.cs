namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Defines how the new row selection should be combined with the existing.
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	public enum DataSelectionCombinationMethod
	{
		/// <summary>
		/// The new row selection is used.
		/// </summary>
		[ApiVersion("4.0.0")]
		Intersection,

		/// <summary>
		/// The new and the old row selection is combined.
		/// </summary>
		[ApiVersion("4.0.0")]
		Union
	}
}
