/*
 * A single-colour brush whose colour can be changed after creation.
 */
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface ISolidBrushImpl : IBrushImpl
	{
		Color Color { get; set; }
	}
}
