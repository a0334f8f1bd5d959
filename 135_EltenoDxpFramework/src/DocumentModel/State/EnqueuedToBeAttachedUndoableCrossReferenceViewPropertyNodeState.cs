/*
 * Queued state of a cross-reference view property, holding an immutable map from int keys to
 * referenced nodes. Unlike the detached and disposed versions, SetValue works here by rebuilding
 * the map, while reads and backwards-pointer changes still throw. Attaching wraps the map in a new
 * state object; detaching passes it on unchanged.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeAttachedUndoableCrossReferenceViewPropertyNodeState<T> : EnqueuedToBeAttachedNodeState,
		IUndoableCrossReferenceViewPropertyNodeState<T>
		where T : DocumentNode
	{
		private ImmutableDictionary<int, T> valueMultiplexor;

		public EnqueuedToBeAttachedUndoableCrossReferenceViewPropertyNodeState(IDocumentNodeOwner owner,
			ImmutableDictionary<int, T> valueMultiplexor)
			: base(owner)
		{
			this.valueMultiplexor = valueMultiplexor;
		}

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, UndoableCrossReferenceViewPropertyState<T>.Create(valueMultiplexor));
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, valueMultiplexor);
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToAddBackwardsPointers(InternalNodeState);
		}

		public T GetValue()
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public T RawGetValue()
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToRemoveBackwardsPointers(InternalNodeState);
		}

		public void SetValue(UndoableCrossReferenceViewProperty<T> property, T value, DocumentViewKey documentViewKey)
		{
			// Copies the immutable map into a mutable dictionary, so valueMultiplexor must be
			// non-null here; the old map is left as it was.
			var multiplexor = new Dictionary<int, T>(valueMultiplexor);
			// Both action callbacks do nothing, and each value callback ignores its argument and
			// returns the given value, so the only effect is on the map entries for
			// documentViewKey.
			ViewPropertyMultiplexor.SetValue(multiplexor, _ => { },
				_ => { }, _ => value, _ => value, _ => value, documentViewKey);
			// The changed copy is wrapped in a new immutable map that replaces the field.
			valueMultiplexor = new ImmutableDictionary<int, T>(multiplexor);
		}
	}
}
