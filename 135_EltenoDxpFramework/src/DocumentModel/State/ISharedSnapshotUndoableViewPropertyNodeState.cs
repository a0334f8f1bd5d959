using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Marks the shared snapshot state of an undoable view property. The session overrides key the per-session snapshot value multiplexor by it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ISharedSnapshotUndoableViewPropertyNodeState
	{
	}
}
