/*
 * Cell border style in which Solid is zero, so a default value means Solid.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal enum EltenoTableCellBorderStyle
	{
		None = 1,
		Solid = 0
	}
}
