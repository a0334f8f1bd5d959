/*
 * Detached state of an undoable view property that keeps only an immutable map from int keys to
 * values. Getting or setting the value throws while detached, but the map itself can be read or
 * replaced. Reattaching hands the map on unchanged, reconfiguring wraps it in a new
 * UndoableViewPropertyState, and freezing is refused.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DetachedUndoableViewPropertyNodeState<T> : DetachedNodeState, IUndoableViewPropertyNodeState<T>
	{
		/// <summary>
		/// Null after the parameterless constructor; ConfiguringUndoableViewPropertyNodeState fills
		/// it from its state object when it detaches.
		/// </summary>
		private ImmutableDictionary<int, T> valueMultiplexor;

		public DetachedUndoableViewPropertyNodeState()
			: base(null)
		{
			valueMultiplexor = null;
		}

		public DetachedUndoableViewPropertyNodeState(IDocumentNodeOwner owner, ImmutableDictionary<int, T> valueMultiplexor)
			: base(owner)
		{
			this.valueMultiplexor = valueMultiplexor;
		}

		public override NodeState CreateDisposedNodeState()
		{
			return DisposedUndoableViewPropertyNodeState<T>.Create();
		}

		public override NodeState CreateEnqueuedToBeAttachedNodeState()
		{
			return new EnqueuedToBeAttachedUndoableViewPropertyNodeState<T>(Owner, valueMultiplexor);
		}

		public override NodeState CreateEnqueuedToBeFrozenNodeState()
		{
			// Freezing is not a valid transition here, so this throws InvalidOperationException
			// instead of using the base class transition.
			throw new InvalidOperationException("Attempt to freeze an undoable view property, during undo redo.");
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableViewPropertyNodeState<T>(Owner, UndoableViewPropertyState<T>.Create(valueMultiplexor));
		}

		public ImmutableDictionary<int, T> GetValueMultiplexor()
		{
			return valueMultiplexor;
		}

		public void SetValueMultiplexor(ImmutableDictionary<int, T> valueMux)
		{
			valueMultiplexor = valueMux;
		}

		public T GetValue()
		{
			// Both reads throw the same exception, which names the current InternalNodeState.
			throw UndoableViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public T RawGetValue()
		{
			throw UndoableViewPropertyExceptionCreator.AttemptToGetValue(InternalNodeState);
		}

		public void SetValue(UndoableViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			throw UndoableViewPropertyExceptionCreator.AttemptToSetValue(InternalNodeState);
		}
	}
}
