using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// An assignable runtime property value, whatever its value type. The session overrides hold the per-session value of a shared value manager as this type; the value
	/// is shared and unshared with its manager.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IAssignableRuntimePropertyValue : ISharedComponent, IRuntimePropertyValueBase
	{
	}
}
