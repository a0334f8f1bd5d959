using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Marks a shared value manager of an assignable runtime property. The session overrides key the per-session value and user modification manager by it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ISharedAssignableRuntimePropertyValueManager
	{
	}
}
