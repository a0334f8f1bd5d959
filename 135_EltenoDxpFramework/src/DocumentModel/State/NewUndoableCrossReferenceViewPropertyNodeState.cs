/*
 * Holds a single value for a new cross-reference view property, where T is constrained to
 * DocumentNode. SetValue and RawSetValue both overwrite that value, and both getters return it.
 * The attached, configuring and reconfiguring states wrap it through
 * UndoableCrossReferenceViewPropertyState.Create, and the detached state gets a multiplexor built
 * from it. Freezing or configuring for runtime attach throws InvalidOperationException.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using Elteno.Dxp.Framework.Commands;

	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Framework.ImmutableCollections;

	[DoNotUseOutsideAssembly]
	internal class NewUndoableCrossReferenceViewPropertyNodeState<T>
		: NewNodeState, IUndoableCrossReferenceViewPropertyNodeState<T> where T : DocumentNode
	{
		/// <summary>
		/// Creates an instance.
		/// </summary>
		public NewUndoableCrossReferenceViewPropertyNodeState()
		{
		}

		public void RawSetValue(T val)
		{
			this.value = val;
		}

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableCrossReferenceViewPropertyNodeState<T>(
				this.Owner,
				UndoableCrossReferenceViewPropertyState<T>.Create(this.value));
		}

		public override NodeState CreateConfiguringForRuntimeAttachNodeState()
		{
			throw new InvalidOperationException("Attempt to configure an undoable cross reference view property for run time attach.");
		}

		public override NodeState CreateConfiguringNodeState()
		{
			return new ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>(
				this.Owner,
				UndoableCrossReferenceViewPropertyState<T>.Create(this.value));
		}

		public override NodeState CreateDetachedNodeState()
		{
			// The detached state keeps values per view, so the single value is first turned into a
			// multiplexor.
			var valueMultiplexor = ViewPropertyMultiplexor.CreateValueMultiplexor(this.value);
			return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>(
				this.Owner,
				valueMultiplexor);
		}

		public override NodeState CreateFrozenNodeState()
		{
			throw new InvalidOperationException("Attempt to freeze an undoable cross reference view property.");
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T>(
				this.Owner,
				UndoableCrossReferenceViewPropertyState<T>.Create(this.value));
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			// Backwards pointers are not supported in this state; the exception creator is called
			// with the current internal state.
			UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToAddBackwardsPointers(this.InternalNodeState);
		}

		public T GetValue()
		{
			return this.value;
		}

		public T RawGetValue()
		{
			return this.value;
		}

		public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToRemoveBackwardsPointers(this.InternalNodeState);
		}

		/// <summary>
		/// The property and the view key are ignored, so one value serves every view until the node
		/// leaves this state.
		/// </summary>
		public void SetValue(UndoableCrossReferenceViewProperty<T> node, T val, DocumentViewKey documentViewKey)
		{
			this.value = val;
		}

		#region Private Members

		/// <summary>
		/// Holds default(T) until one of the setters is called.
		/// </summary>
		private T value;
		
		#endregion
	}
}
