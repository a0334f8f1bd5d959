/*
 * Severity of a reported fault, which is either an error or a warning.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
	internal enum FaultLevel
	{
		Error,
		Warning
	}
}
