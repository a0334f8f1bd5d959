using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
#pragma warning disable 1591
	/// <summary>
	/// Kind of mapping suppored between input/output rows (and their columns)
	/// </summary>
	internal enum InputRowMapTo
	{
		/// <summary>
		/// Maps each input row to the row from which it was generated
		/// </summary>
		SameRow,

		/// <summary>
		/// Input rows may map to any row (varying amounts)
		/// </summary>
		DifferentRow,

		/// <summary>
		/// Columns contain explicit references back to the source rows
		/// </summary>
		Columns
	}
}
