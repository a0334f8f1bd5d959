using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Marks a shared assignable runtime property value. The session overrides key the per-session override of the value by it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ISharedAssignableRuntimePropertyValue
	{
	}
}
