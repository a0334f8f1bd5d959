/*
 * Says whether line height is normal or a number; persistence version 21.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.Styles
{
	[PersistenceVersion(21, 0)]
	internal enum LineHeightType
	{
		Normal = 0,

		Number = 1
	}
}
