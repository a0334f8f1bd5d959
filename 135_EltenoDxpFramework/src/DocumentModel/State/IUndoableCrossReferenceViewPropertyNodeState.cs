/*
 * Per-node state of a cross-reference view property: values are set per document view key, read
 * through GetValue or RawGetValue, and backwards pointers are added or removed per property.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	interface IUndoableCrossReferenceViewPropertyNodeState<T> where T : DocumentNode
	{
		void SetValue(UndoableCrossReferenceViewProperty<T> property, T value, DocumentViewKey documentViewKey);

		T GetValue();

		T RawGetValue();

		void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property);

		void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property);
	}
}
