/*
 * Cell kind in which Value is zero, so a default-initialized cell type means Value.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal enum EltenoTableCellType
	{
		Header = 1,
		Value = 0
	}
}
