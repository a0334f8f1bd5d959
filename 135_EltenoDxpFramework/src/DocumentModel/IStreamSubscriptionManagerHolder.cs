using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Marks a holder of a stream subscription manager. The session overrides key the per-session subscription manager of a shared holder by it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IStreamSubscriptionManagerHolder
	{
	}
}
