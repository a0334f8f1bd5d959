using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Marks the shared state of an undoable view property. The session overrides key the per-session value multiplexor of the property by it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ISharedUndoableViewPropertyNodeState
	{
	}
}
