namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// The kind of a row in the detailed timing log: a reference point, a measured timing, or the
	/// entry into or exit from a timed block.
	/// </summary>
	internal enum RowType
	{
		Reference,
		Timing,
		Entry,
		Exit
	}
}
