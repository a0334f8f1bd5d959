/*
 * Detached state of a cross-reference view property, keeping only an immutable map from int keys
 * to referenced nodes. Reading or setting the value and adding or removing backwards pointers all
 * throw while detached; only the raw map can be reached, through GetValueMultiplexor and
 * SetValueMultiplexor. Reattaching passes the same map on, reconfiguring wraps it in a new state
 * object, and freezing is refused.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DetachedUndoableCrossReferenceViewPropertyNodeState<T> : DetachedNodeState,
		IUndoableCrossReferenceViewPropertyNodeState<T>
		where T : DocumentNode
	{
		/// <summary>
		/// Null when built by the parameterless constructor; it is passed to the following states
		/// unchanged.
		/// </summary>
		private ImmutableDictionary<int, T> valueMultiplexor;

		public DetachedUndoableCrossReferenceViewPropertyNodeState()
			: base(null)
		{
			valueMultiplexor = null;
		}

		public DetachedUndoableCrossReferenceViewPropertyNodeState(IDocumentNodeOwner owner, ImmutableDictionary<int, T> valueMultiplexor)
			: base(owner)
		{
			this.valueMultiplexor = valueMultiplexor;
		}

		public override NodeState CreateDisposedNodeState()
		{
			return DisposedUndoableCrossReferenceViewPropertyNodeState<T>.Create();
		}

		public override NodeState CreateEnqueuedToBeAttachedNodeState()
		{
			return new EnqueuedToBeAttachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, valueMultiplexor);
		}

		public override NodeState CreateEnqueuedToBeFrozenNodeState()
		{
			// Unlike the base class, freezing is not a valid transition for this kind of node, so
			// this throws InvalidOperationException.
			throw new InvalidOperationException("Attempt to freeze an undoable cross reference view property, during undo redo.");
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			// A fresh state object is built around the map so the reconfiguring state can read and
			// write values again.
			return new ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T>(Owner, UndoableCrossReferenceViewPropertyState<T>.Create(valueMultiplexor));
		}

		public ImmutableDictionary<int, T> GetValueMultiplexor()
		{
			return valueMultiplexor;
		}

		public void SetValueMultiplexor(ImmutableDictionary<int, T> valueMux)
		{
			valueMultiplexor = valueMux;
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			// Each value and backwards-pointer operation throws an exception that names the
			// current InternalNodeState, which here is Detached.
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

		public void SetValue(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToSetValue(InternalNodeState);
		}
	}
}
