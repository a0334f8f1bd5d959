using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// The forms client's 3D shape renderer, registered as a global service by the
	/// <see cref="FormsServiceFactory"/> so that it is present when the client runs.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Shape3DRenderer
	{
	}
}
