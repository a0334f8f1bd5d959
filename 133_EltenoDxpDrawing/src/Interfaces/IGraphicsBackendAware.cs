/*
 * Reports which GraphicsBackend an implementation object belongs to; the bitmap, image, graphics
 * and string-format contracts all inherit it.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IGraphicsBackendAware
	{
		GraphicsBackend ImplBackend { get; }
	}
}
