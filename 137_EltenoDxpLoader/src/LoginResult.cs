/*
 * Names the five outcomes a login result can take, for use only within this assembly.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Loader
{
	[DoNotUseOutsideAssembly]
	internal enum LoginResult
	{
		Login,
		WorkOffline,
		Cancel,
		ManageServers,
		Serverless
	}
}
