/*
 * Carries an undoable property's value and trigger manager through runtime-attach configuration.
 * It copies both from the previous state and passes itself to the next state so they keep flowing.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class ConfiguringForRuntimeAttachUndoablePropertyNodeState<T> : ConfiguringForRuntimeAttachUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		//
		// instance members
		//
		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;

		//
		// constructor
		//

		public ConfiguringForRuntimeAttachUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
			: base(owner)
		{
			// Copies the value and trigger manager from whichever state came before; a null
			// previousState throws a NullReferenceException here.
			Value = previousState.Value;
			MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
		}


		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			get
			{
				return mutablePropertyTriggerManager;
			}
			set
			{
				mutablePropertyTriggerManager = value;
			}
		}
		public T Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		//
		// methods and node state transitions -- long-range states
		//
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoablePropertyNodeState<T>(Owner, this);
		}

		public override NodeState CreateRuntimeAttachedNodeState()
		{
			// Passes this state as the predecessor so the runtime-attached state can take over
			// Value and the trigger manager.
			return new RuntimeAttachedUndoablePropertyNodeState<T>(Owner, this);
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			// Uses the same helper as the configuring undoable property state, so both build the
			// listener the same way.
			return this.GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
		}
	}
}
