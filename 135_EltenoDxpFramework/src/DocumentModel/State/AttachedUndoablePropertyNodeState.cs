using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for an UndoablePropertyNode in a attached state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AttachedUndoablePropertyNodeState<T> : AttachedUndoableNodeState, IUndoablePropertyNodeState<T>
	{
		/// <summary>
		/// Initializes an instance of the AttachedUndoablePropertyNodeState class.
		/// </summary>
		public AttachedUndoablePropertyNodeState(IDocumentNodeOwner owner, IUndoablePropertyNodeState<T> previousState)
			: base(owner)
		{
			// Value and trigger manager are copied from whichever state the node is leaving, so a
			// transition carries both across.
			Value = previousState.Value;
			MutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
		}

		/// <summary>
		/// Creates an attached state from a shared state.
		/// </summary>
		public AttachedUndoablePropertyNodeState(SharedUndoablePropertyNodeState<T> sharedUndoablePropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(sharedUndoablePropertyNodeState, sharedComponentFactory)
		{
			// Only the master document value is taken; session overrides held by the shared state
			// are not carried over.
			value = sharedUndoablePropertyNodeState.MasterDocumentValue;

			// The field stays null until the factory's callback supplies the manager.
			sharedComponentFactory.Get(sharedUndoablePropertyNodeState.MasterDocumentMutablePropertyTriggerManager, manager => mutablePropertyTriggerManager = manager);
		}

		/// <summary>
		/// The MutablePropertyTriggerManager.
		/// </summary>
		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			get { return mutablePropertyTriggerManager; }
			set { mutablePropertyTriggerManager = value; }
		}

		/// <summary>
		/// Gets or sets the value of the property.
		/// </summary>
		public T Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Creates a new detached node state for this node state.
		/// </summary>
		/// <returns></returns>
		public override NodeState CreateDetachedNodeState()
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();

			return new DetachedUndoablePropertyNodeState<T>(Owner, this);
		}

		/// <summary>
		/// Creates a new shared node state for this node state.
		/// </summary>
		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();

			return new SharedUndoablePropertyNodeState<T>(this, sharedComponentFactory);
		}

		public IKeyedCollectionEntry<T> GetKeyedCollectionListener(UndoableProperty<T> undoableProperty)
		{
			return this.GetKeyedCollectionListenerForUndobaleProperty(undoableProperty);
		}

		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;
	}
}
