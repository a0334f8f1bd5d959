using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Marks the shared state of an undoable cross reference view property. The session overrides key the per-session value multiplexors and unfold managers of the property by it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ISharedUndoableCrossReferenceViewPropertyNodeState
	{
	}
}
