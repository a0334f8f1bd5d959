/*
 * Describes a locked block of pixels by its size, the address of its first row and the stride
 * between rows.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IBitmapDataImpl
	{
		int Height { get; }

		nint Scan0 { get; }

		int Stride { get; }

		int Width { get; }
	}
}
