/*
 * Four background kinds with implicit values 0 to 3.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
	[PersistenceVersion(5, 0)]
	internal enum BackgroundType
	{
		InteractiveMap,

		Map,

        Image,

		CoordinateSystem,
    }
}
