using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	/// <summary>
	/// A backend brush that fills with an image.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ITextureBrushImpl : IBrushImpl
	{
	}
}
