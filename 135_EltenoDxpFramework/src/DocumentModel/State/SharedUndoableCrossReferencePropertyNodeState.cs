using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for IUndoableCrossReferencePropertyNodeState in a Shared state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedUndoableCrossReferencePropertyNodeState<T> : SharedUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
	{
		/// <summary>
		/// Initializes an instance of the SharedUndoableCrossReferencePropertyNodeState class.
		/// </summary>
		public SharedUndoableCrossReferencePropertyNodeState(AttachedUndoableCrossReferencePropertyNodeState<T> attachedUndoableCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(attachedUndoableCrossReferencePropertyNodeState, sharedComponentFactory)
		{
			// The master document value is captured once here; later writes through Value go to
			// the current session's overrides and never change this field.
			value = attachedUndoableCrossReferencePropertyNodeState.Value;

			// The factory hands back the shared counterpart through the callback, so the field
			// stays null until that callback runs.
			sharedComponentFactory.Get(attachedUndoableCrossReferencePropertyNodeState.MutablePropertyTriggerManager, manager => mutablePropertyTriggerManager = manager);
		}

		/// <summary>
		/// The MutablePropertyTriggerManager in the master document.
		/// </summary>
		public MutablePropertyTriggerManager<T> MasterDocumentMutablePropertyTriggerManager
		{
			get { return mutablePropertyTriggerManager; }
		}

		/// <summary>
		/// Gets or sets the MutablePropertyTriggerManager, taking session overrides into account.
		/// </summary>
		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
			get
			{
				// A session override takes precedence; only when the current session has none is
				// the master document's manager returned.
				if (SessionOverrides.CurrentOverrides.TryGetTriggerManager<MutablePropertyTriggerManager<T>>(this, out var overriddenTriggerManager))
					return overriddenTriggerManager;

				return mutablePropertyTriggerManager;
			}
			// Assigning stores a per-session override and leaves the master document's manager
			// untouched.
			set { SessionOverrides.CurrentOverrides.SetTriggerManager(this, value); }
		}

		/// <summary>
		/// Should not have valid value.
		/// </summary>
		public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
		{
			// Both accessors throw in this state, so callers must check the node state before
			// touching the target node's multiplexor.
			get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
			set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
		}

		/// <summary>
		/// The value of the document model. 
		/// </summary>
		public T MasterDocumentValue
		{
			get { return value; }
		}

		/// <summary>
		/// Gets the value of the node.
		/// </summary>
		public T Value
		{
			get
			{
				// Reads prefer the current session's override and fall back to the captured master
				// value.
				if (SessionOverrides.CurrentOverrides.TryGetValue(this, out T overriddenValue))
					return overriddenValue;

				return value;
			}
			// Writes only record an override for the current session, so other sessions keep
			// seeing the master value.
			set { SessionOverrides.CurrentOverrides.SetValue(this, value); }
		}

		/// <summary>
		/// Creates a new detached node state for this node state.
		/// </summary>
		/// <returns>The detached node state.</returns>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableCrossReferencePropertyNodeState<T>(Owner, this);
		}

		/// <summary>
		/// Creates a new attached node state for this node state.
		/// </summary>
		public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();

			return new AttachedUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
		}

		/// <summary>
		/// Removes any session overrides.
		/// </summary>
		public override void RemoveSessionOverrides()
		{
			// Base overrides are removed first, then this node's own value override.
			base.RemoveSessionOverrides();
			SessionOverrides.CurrentOverrides.RemoveValue(this);
			// When a master manager exists, its own session overrides are cleared; otherwise any
			// manager override stored against this node is removed instead.
			if (mutablePropertyTriggerManager != null)
				((ISharedComponent)mutablePropertyTriggerManager).RemoveSessionOverrides();
			else
				SessionOverrides.CurrentOverrides.RemoveTriggerManager(this);
		}

		private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
		private T value;
	}
}
