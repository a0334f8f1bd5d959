/*
 * Combinable flag bits for method behaviour; the values skip 0x02.
 */
using System;

namespace Elteno.Dxp.Data.Computations
{
	[Flags]
	internal enum MethodProperties
	{
		None = 0x00,
		ValidateNotEltenoNamespace = 0x01,
		RemoveNullValues = 0x04,
	}
}
