/*
 * Per-node state of an undoable view property: set per document view key, read through GetValue or
 * RawGetValue.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	interface IUndoableViewPropertyNodeState<T>
	{
		void SetValue(UndoableViewProperty<T> property, T value, DocumentViewKey documentViewKey);

		T GetValue();

		T RawGetValue();
	}
}
