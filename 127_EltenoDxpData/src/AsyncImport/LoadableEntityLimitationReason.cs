/*
 * Reason a loadable entity is limited, stored as a ushort. None means no limit, and the other two
 * members name which busy part caused the limit.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.AsyncImport
{
	[DoNotUseOutsideAssembly]
	internal enum LoadableEntityLimitationReason : ushort
	{
		None,

		InformationLinkServerBusy,

		InformationLinkDataSourceBusy
	}
}
