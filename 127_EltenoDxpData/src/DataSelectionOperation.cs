namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Identifies the operation to apply on the selection of rows.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum DataSelectionOperation
	{
		/// <summary>
		/// Replaces the existing selection in its entirety.
		/// </summary>
		[ApiVersion("2.0")]
		Replace,

		/// <summary>
		/// Adds the selection to the existing selection.
		/// </summary>
		[ApiVersion("2.0")]
		Add,

		/// <summary>
		/// Removes the selection from the existing selection.
		/// </summary>
		[ApiVersion("2.0")]
		Subtract,

		/// <summary>
		/// Invert the selection in its entirety.
		/// </summary>
		[ApiVersion("2.0")]
		Toggle,

		/// <summary>
		/// Intersects the selection with the existing selection.
		/// </summary>
		[ApiVersion("2.0")]
		Intersect
	}
}
