/*
 * Role of a procedure column, such as input, output, return or result, or Unknown.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
	[DoNotUseOutsideAssembly]
	internal enum ProcedureColumnType
	{
		Unknown,
		In,
		InOut,
		Out,
		Return,
		Result
	}
}
