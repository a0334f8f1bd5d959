/*
 * Configuring state for an undoable property. It takes the value and the mutable property trigger
 * manager from the state it replaces and exposes both for reading and writing. Each transition
 * passes this state itself to the next one, so the value and trigger manager set during
 * configuration go into the attached, detached or reconfiguring state.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// State in which an <see cref="UndoableProperty{T}"/> is under configuration to become attached to its
	/// document node owner.
	///	</summary>
	[DoNotUseOutsideAssembly]
	internal class ConfiguringUndoablePropertyNodeState<T> : ConfiguringUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		//
		// instance members
		//
		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		/// <summary>
		/// Holds the default of T only until the constructor copies the previous state's value.
		/// </summary>
		private T value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguringUndoablePropertyNodeState&lt;T&gt;"/> class.
		/// </summary>
		public ConfiguringUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
			: base(owner)
		{
			// Assigned through the properties; a null previousState throws a
			// NullReferenceException here.
			Value = previousState.Value;
			MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
		}

		/// <summary>
		/// Gets or sets the <see cref="MutablePropertyTriggerManager"/> property.
		/// </summary>
		/// <value>The mutable property trigger manager.</value>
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
		/// <summary>
		/// Gets or sets the <see cref="Value"/> property.
		/// </summary>
		/// <value>The value.</value>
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
		// Node state transitions
		//
		/// <summary>
		/// Creates the attached node state.
		/// </summary>
		public override NodeState CreateAttachedNodeState()
		{
			// Hands this state over as the predecessor, in the same way this constructor reads
			// from its own predecessor.
			return new AttachedUndoablePropertyNodeState<T>(Owner, this);
		}
		/// <summary>
		/// Creates the detached node state.
		/// </summary>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoablePropertyNodeState<T>(Owner, this);
		}
		/// <summary>
		/// Creates the reconfiguring node state.
		/// </summary>
		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoablePropertyNodeState<T>(Owner, this);
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			// Uses the same helper as the runtime-attach property state, so both produce the
			// listener the same way.
			return this.GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
		}
	}
}
