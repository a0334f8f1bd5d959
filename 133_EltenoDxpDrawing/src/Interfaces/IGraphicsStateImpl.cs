using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	/// <summary>
	/// A saved graphics state, handed back to the graphics that saved it to restore it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IGraphicsStateImpl
	{
	}
}
