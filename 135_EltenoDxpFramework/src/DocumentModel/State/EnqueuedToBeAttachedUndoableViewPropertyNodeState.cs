/*
 * Holds a view property's values in an immutable dictionary keyed by int while the node waits to
 * be attached. Reads throw, but writes still work: each write copies the dictionary, changes the
 * copy and swaps it in, so the held dictionary is never changed in place. The attach factory wraps
 * the dictionary through UndoableViewPropertyState.Create, and the detach factory passes it on as
 * it is.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System.Collections.Generic;

	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeAttachedUndoableViewPropertyNodeState<T> : EnqueuedToBeAttachedNodeState, IUndoableViewPropertyNodeState<T>
	{
		public EnqueuedToBeAttachedUndoableViewPropertyNodeState(IDocumentNodeOwner owner, ImmutableDictionary<int, T> valueMultiplexor)
			: base(owner)
		{
			this.valueMultiplexor = valueMultiplexor;
		}

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableViewPropertyNodeState<T>(this.Owner, UndoableViewPropertyState<T>.Create(this.valueMultiplexor));
		}

		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableViewPropertyNodeState<T>(this.Owner, this.valueMultiplexor);
		}

		public T GetValue()
		{
			// Reading before attach is rejected; the exception is built from the current internal
			// state and thrown.
			throw UndoableViewPropertyExceptionCreator.AttemptToGetValue(this.InternalNodeState);
		}

		public T RawGetValue()
		{
			throw UndoableViewPropertyExceptionCreator.AttemptToGetValue(this.InternalNodeState);
		}

		public void SetValue(UndoableViewProperty<T> property, T value, DocumentViewKey documentViewKey)
		{
			// Work on a mutable copy, because the held dictionary is immutable; the field is
			// replaced only after the copy has been updated.
			var newValueMultiplexor = new Dictionary<int, T>(this.valueMultiplexor);

			// Every value delegate passed here returns the given value and both entry callbacks
			// are no-ops, so only the stored value for the view key matters in this state.
			ViewPropertyMultiplexor.SetValue(
				newValueMultiplexor,
				DummyAction,
				DummyAction,
				_ => value,
				_ => value,
				dummy => value,
				documentViewKey);

			this.valueMultiplexor = new ImmutableDictionary<int, T>(newValueMultiplexor);
		}

		/// <summary>
		/// No-op callback that fills the two action slots of ViewPropertyMultiplexor.SetValue.
		/// </summary>
		private static void DummyAction<TEntry>(TEntry entry)
		{
		}

		private ImmutableDictionary<int, T> valueMultiplexor;
	}
}
