using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
	/// <summary>
	/// Where a dropped item is placed relative to the target.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum DropPlacement
	{
		/// <summary>
		/// Before the target.
		/// </summary>
		Before = 0,
		/// <summary>
		/// On the target.
		/// </summary>
		On = 1,
		/// <summary>
		/// After the target.
		/// </summary>
		After = 2
	}
}
