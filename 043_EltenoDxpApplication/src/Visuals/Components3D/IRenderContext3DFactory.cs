using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// Creates 3D render contexts for given bounds.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IRenderContext3DFactory
	{
		/// <summary>
		/// Creates a 3D render context for the given bounds.
		/// </summary>
		RenderContext3D CreateRenderContext3D(RectangleF bounds);
	}
}
