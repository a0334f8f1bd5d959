using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	/// <summary>
	/// A backend colour matrix; each backend exposes its own form of the 5 by 5 matrix through
	/// IImplOwner.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IColorMatrixImpl
	{
	}
}
