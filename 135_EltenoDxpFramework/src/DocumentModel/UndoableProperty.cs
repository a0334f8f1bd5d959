/*
 * A public, undoable, typed value property of a document node. Its value is kept in a per-state
 * NodeState object, created here for the New and Detached states. For attached-like states,
 * setting Value runs a transaction: it attaches the new item, executes a SetCommand that records
 * the old value, detaches the old item, and tells any keyed-collection entry about the new key. In
 * the New state the value is stored directly. SetCommand.Execute folds mutable property triggers
 * around the change. Undo and redo instead fold and inactivate the triggers once per transaction
 * and register the property with the restore context.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[Serializable]
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.NotApplicable, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
	public sealed class UndoableProperty<T> : UndoablePropertyNode, IUndoableProperty<T>, IMutableProperty<T>, IMutableProperty {

		[ApiVersion("2.0")]
		public T Value {
		
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.NotApplicable, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
			get {
				
				// Runs on every read, before the color special case.
				UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

				// For Color, a stored value equal to TransparencyKey reads as
				// NotQuiteTransparencyKey, while the stored value stays as it is.
				if (typeof(T) == typeof(System.Drawing.Color) && Framework.Styles.ColorInfo.FromColor((System.Drawing.Color)(object)NodeState.Value) == Framework.Styles.ColorInfo.TransparencyKey) {
					return (T)(object)Framework.Styles.ColorInfo.NotQuiteTransparencyKey.ToColor();
				}

				return this.NodeState.Value;
			}

			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.NotApplicable, "Extension APIs are not applicable to scripting.", false, null, ActionModsApiAttribute.TransactionMode.Any, null, false, null)]
			set {
				// Equal values (by object.Equals, so null equals null) cause no command, no
				// validation and no notification.
				if (object.Equals(this.NodeState.Value, value)) {
					return;
				}
				if (typeof(T) == typeof(System.Drawing.Color)) {
					Framework.Styles.ColorInfo newColor = Framework.Styles.ColorInfo.FromColor((System.Drawing.Color)(object)value);
					Framework.Styles.ColorInfo oldColor = Framework.Styles.ColorInfo.FromColor((System.Drawing.Color)(object)NodeState.Value);
					// Changing between the two key colors, e.g. from TransparencyKey to
					// NotQuiteTransparencyKey, is a no-op, because the getter returns both the
					// same way.
					if (newColor == Framework.Styles.ColorInfo.TransparencyKey || newColor == Framework.Styles.ColorInfo.NotQuiteTransparencyKey) {
						if (oldColor == Framework.Styles.ColorInfo.TransparencyKey || oldColor == Framework.Styles.ColorInfo.NotQuiteTransparencyKey) {
							return;
						}
					}
				}
				// This makes sure that the key will be legal after changed. Throw otherwise.
				IKeyedCollectionEntry<T> keyedCollectionEntry = this.NodeState.GetKeyedCollectionListener(this);
				// Validation runs before any change, so a rejected key leaves the value untouched.
				if (keyedCollectionEntry != null) {
					keyedCollectionEntry.ValidateChangeToKey(value);
				}
				switch (InternalNodeState) {
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.ConfiguringForRuntimeAttach:
					case InternalNodeState.Shared:
						NodeInternals.InternalTransaction(new Executor(delegate {
							// The old value is read inside the delegate, so it is the value
							// current when the transaction runs. The new item is attached before
							// the command and the old one detached after it; the keyed entry is
							// told last.
							T oldValue = NodeState.Value;
							UndoableNodeInternals.AttachItemToUndoableNode(value);
							NodeInternals.ExecuteCommand(new UndoableProperty<T>.SetCommand(this, value, oldValue));
							UndoableNodeInternals.DetachItemFromUndoableNode(oldValue);
							if (keyedCollectionEntry != null) {
								keyedCollectionEntry.ReactToKeyChanged(value);
							}
						}));
						break;
					case InternalNodeState.New:
						// In the New state no command is recorded. The value is stored, the keyed
						// listener is told, and if the value is a DocumentNode this property
						// becomes its owner.
						SetValueAndInformKeyedCollectionListener(value);
						if (NodeState.Value is Elteno.Dxp.Framework.DocumentModel.DocumentNode) {
							((Elteno.Dxp.Framework.DocumentModel.DocumentNode)(object)NodeState.Value).NodeInternals.AddOwner(this);
						}
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to assign to a node that is in state '{0}'.", new object[] { InternalNodeState });
				}
			}
		}

		internal UndoableProperty(T initialValue, PropertyName propertyName) : base(propertyName) {
			((IUndoableNodeBase)UndoableNodeInternals).ValidateElementType<T>();
			// The initial value is attached before it is stored.
			UndoableNodeInternals.AttachItemToUndoableNode(initialValue);
			NodeState.Value = initialValue;
		}

		/// <summary>
		/// A typed view of the base node state; every read and write of the value goes through it.
		/// </summary>
		private IUndoablePropertyNodeState<T> NodeState {
			get {
				return (IUndoablePropertyNodeState<T>)((INode)this).NodeState;
			}
		}

		internal override State.NodeState CreateNodeState(InternalNodeState internalNodeState) {
			// Only the New and Detached states are built here; any other state throws.
			switch (internalNodeState) {
				case InternalNodeState.New:
					return new NewUndoablePropertyNodeState<T>();
				case InternalNodeState.Detached:
					return new DetachedUndoablePropertyNodeState<T>();
				default:
					throw new InvalidOperationException(Localization.FormatInvariant("Attempt to create node state for an undoable node for internal node state '{0}'", new object[] { internalNodeState }));
			}
        }

		internal override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount) {
			return new SnapshotUndoablePropertyNodeState<T>(generation);
		}   

		internal override SnapshotMultiplexor CreateSnapshotMultiplexor() {
			return new MutablePropertySnapshotMultiplexor<T>(this);
		}   

		private UndoableProperty( SerializationInfo info,  StreamingContext context) : base(info, context) {
			// If the restored value is a DocumentNode, this property is added as its owner.
			NodeState.Value = (T)info.GetValue("Value", typeof(T));

			var nodeValue = NodeState.Value as DocumentNode;
			if (nodeValue != null) {
				nodeValue.NodeInternals.AddOwner(this);
			}
		}

		protected override void GetObjectData( SerializationInfo info,  StreamingContext context)  {
			base.GetObjectData(info, context);
			info.AddValue("Value", NodeState.Value);
		}   

		private void SetValue(T value) {
			// The path used by SetCommand.Execute. Triggers are folded before the value changes
			// and unfolded after it, with the validity span closed in between.
			FoldMutablePropertyTriggers();
			SetValueAndInformKeyedCollectionListener(value);
			UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
			UnfoldMutablePropertyTriggers();
		}

		private void SetValueAndInformKeyedCollectionListener(T value) {
			NodeState.Value = value;
			IKeyedCollectionEntry<T> keyedCollectionEntry = NodeState.GetKeyedCollectionListener(this);
			if (keyedCollectionEntry != null) {
				keyedCollectionEntry.KeyChanged();
			}
		}

		private void FoldMutablePropertyTriggers() {
			// With a null value nothing is folded. With a non-null value, a snapshot multiplexor
			// of the wrong type or a missing one throws.
			if (NodeState.Value != null) {
				if (NodeState.MutablePropertyTriggerManager != null) {
					NodeState.MutablePropertyTriggerManager.Fold();
				}
				var multiplexor = this.NodeInternals.SnapshotMultiplexor as MutablePropertySnapshotMultiplexor<T>;
				if (multiplexor == null) {
					throw new InvalidOperationException("Missing snapshot multiplexor.");
				}
				multiplexor.FoldMutablePropertyTriggers();
			}
		}

		private void UnfoldMutablePropertyTriggers() {
			// Same null guard as folding. Here the multiplexor is cast directly, so a wrong type
			// throws InvalidCastException.
			if (NodeState.Value != null) {
				if (NodeState.MutablePropertyTriggerManager != null) {
					NodeState.MutablePropertyTriggerManager.Unfold(this);
				}
				((MutablePropertySnapshotMultiplexor<T>)this.NodeInternals.SnapshotMultiplexor).UnfoldMutablePropertyTriggers(this);
			}
		}

		private void ActivateMutablePropertyTriggers() {
			// Unlike folding, activation does not depend on whether a value is present.
			if (NodeState.MutablePropertyTriggerManager != null) {
				NodeState.MutablePropertyTriggerManager.Activate();
			}
			((MutablePropertySnapshotMultiplexor<T>)this.NodeInternals.SnapshotMultiplexor).ActivateMutablePropertyTriggers();
		}

		void IMutableProperty.ValidateThatTriggerManagerIsEmpty() {
			this.ValidateThatTriggerManagerIsEmpty();
		}

		private void ValidateThatTriggerManagerIsEmpty() {
			MutablePropertyTriggerManager<T> triggerManager = NodeState.MutablePropertyTriggerManager;
			if (triggerManager != null) {
				triggerManager.ValidateIsEmpty();
			}
		}

		Elteno.Dxp.Framework.DocumentModel.Triggers.IMutablePropertyTriggerHost<T> IMutableProperty<T>.GetMutablePropertyTriggerHost() {
			return this.NodeInternals.SnapshotMultiplexor as Elteno.Dxp.Framework.DocumentModel.Triggers.IMutablePropertyTriggerHost<T>;
		}

		internal override void ForEachChild(Action<Node> action, bool includeFrozen) {
			// includeFrozen is ignored; the value counts as a child only when it is a
			// DocumentNode.
			var nodeValue = NodeState.Value as DocumentNode;
			if (nodeValue != null) {
				action(nodeValue);
			}
		}
 
		[DoNotUseOutsideAssembly]
		internal override object GetPropertyStateCore() {
			return this.Value;
		}

		[DoNotUseOutsideAssembly]
		internal override void SetPropertyStateCore(object state)
		{
			this.Value = (T) state;
		}
 
		[DoNotUseOutsideAssembly]
		internal override IList<DocumentNode> GetRemovedDocumentNodesCore(object state) {
			// Returns the current value as a one-element array only when it differs from the given
			// old state and is a DocumentNode. For example, old null and current node N gives [N],
			// while old N and current N gives null.
			T oldValues = (T) state;

			if (object.Equals(Value, oldValues))
			{
				return null;
			}

			DocumentNode node = Value as DocumentNode;
			if (node == null)
			{
				return null;
			}

			return new DocumentNode[] {node};
		}


		PropertyName IMutableProperty<T>.GetPropertyName() {
			return this.UndoableNodeInternals.PropertyName;
		}

		T IMutableProperty<T>.RawGetValue() {
			return this.NodeState.Value;
		}

		T IMutableProperty<T>.GetValue() {
			return this.Value;
		}

		void IMutableProperty<T>.AddInternal( InternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			AddInternal(dependant, declarer);
		}

		private void AddInternal( InternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			// The trigger manager is created lazily on the first add.
			if (NodeState.MutablePropertyTriggerManager == null) {
				NodeState.MutablePropertyTriggerManager = new MutablePropertyTriggerManager<T>();
			}

			NodeState.MutablePropertyTriggerManager.AddInternal(this, dependant, declarer);
		}

		void IMutableProperty<T>.RemoveInternal( InternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			RemoveInternal(dependant, declarer);
		}

		private void RemoveInternal( InternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			if (NodeState.MutablePropertyTriggerManager == null) {
				throw new InvalidOperationException("Attempt to remove an internal mutable property trigger that does not exist.");
			}

			NodeState.MutablePropertyTriggerManager.RemoveInternal(dependant,
				declarer,
				NodeState.Value != null);
		}   

		void IMutableProperty<T>.AddExternal( ExternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			AddExternal(dependant, declarer);
		}

		private void AddExternal( ExternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			if (NodeState.MutablePropertyTriggerManager == null) {
				NodeState.MutablePropertyTriggerManager = new MutablePropertyTriggerManager<T>();
			}

			this.NodeState.MutablePropertyTriggerManager.AddExternal(this, dependant, declarer);
		}

		void IMutableProperty<T>.RemoveExternal( ExternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			RemoveExternal(dependant, declarer);
		}

		private void RemoveExternal( ExternalEventHandlerConnection dependant,  ReferenceTriggerDeclarer<T> declarer) {
			if (NodeState.MutablePropertyTriggerManager == null) {
				throw new InvalidOperationException("Attempt to remove an internal mutable property trigger that does not exist.");
			}

			NodeState.MutablePropertyTriggerManager.RemoveExternal(dependant,
				declarer,
				NodeState.Value != null);
		}

		void IMutableProperty.ActivateAndUnfoldMutablePropertyTriggers() {
			this.ActivateAndUnfoldMutablePropertyTriggers();
		}

		private void ActivateAndUnfoldMutablePropertyTriggers() {
			// Triggers are activated before they are unfolded.
			this.ActivateMutablePropertyTriggers();
			this.UnfoldMutablePropertyTriggers();
		}

		void IMutableProperty.FoldAndInactivateMutablePropertyTriggers() {
			this.FoldAndInactivateMutablePropertyTriggers();
		}

		private void FoldAndInactivateMutablePropertyTriggers()
		{
			MutablePropertySnapshotMultiplexor<T> snapshotMultiplexor =
				(MutablePropertySnapshotMultiplexor<T>) this.NodeInternals.SnapshotMultiplexor;

			MutablePropertyTriggerManager<T> triggerManager = NodeState.MutablePropertyTriggerManager;
			// The manager is folded only when a value exists, but it is always inactivated. The
			// multiplexor is then folded and marked inactive whether or not a manager exists.
			if (triggerManager != null)
			{
				if (NodeState.Value != null)
				{
					triggerManager.Fold();
				}
				triggerManager.Inactivate(this);
			}
			snapshotMultiplexor.FoldMutablePropertyTriggersAndMarkAsInactive();
		}

		/// <summary>
		/// Records new and old values. Execute goes through SetValue, while undo and redo share one
		/// state-dependent path.
		/// </summary>
		[Serializable]
		private class SetCommand : UndoableCommandBase, IDisposable {
			protected UndoableProperty<T> target;
			private T value;
			private T oldValue;

			public SetCommand( UndoableProperty<T> target,  T value,  T oldValue) {
				this.target = target;
				this.value = value;
				this.oldValue = oldValue;
			}

			public override string Name => this.GetType().FullName;

			public override string DisplayName => "Set the value of a property";

			public override void Execute() {
				target.SetValue(this.value);
			}

			public override void Unexecute(RestoreContext restoreContext) {
				ChangeTargetValueDuringUndoRedo(restoreContext, this.oldValue);
			}

			public override void Reexecute(RestoreContext restoreContext) {
				ChangeTargetValueDuringUndoRedo(restoreContext, this.value);
			}

			private void ChangeTargetValueDuringUndoRedo(RestoreContext restoreContext, T valueToChangeTo)
			{
				// For Attached or Shared, the first change to this target in a transaction folds
				// and inactivates its triggers and registers it with the restore context; later
				// changes in the same transaction skip that step. EnqueuedToBeAttached sets the
				// value and notifies the listener without closing a validity span.
				// EnqueuedToBeFrozen only writes the raw value.
				switch (this.target.InternalNodeState)
				{
					case InternalNodeState.Attached:
					case InternalNodeState.Shared:
						if (!restoreContext.HasBeenChangedInCurrentTransaction(target))
						{
							target.FoldAndInactivateMutablePropertyTriggers();
							restoreContext.AddChangedMutableProperty(target);
						}
						target.SetValueAndInformKeyedCollectionListener(valueToChangeTo);
						target.UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
						break;

					case InternalNodeState.EnqueuedToBeAttached:
						target.SetValueAndInformKeyedCollectionListener(valueToChangeTo);
						break;

					case InternalNodeState.EnqueuedToBeFrozen:
						target.NodeState.Value = valueToChangeTo;
						break;

					default:
						throw new InvalidOperationException(Localization.Format("Attempt to change the value of an undoable property during undo/redo that is in state '{0}'", new object[]
						{
							this.target.InternalNodeState
						}));
				}
			}

			public override Elteno.Dxp.Framework.Commands.ChangedProperty GetChangedProperty()
			{
				return new Elteno.Dxp.Framework.Commands.ChangedProperty((DocumentNode)this.target.NodeInternals.Owner, this.target.UndoableNodeInternals.PropertyName);
			}

			/// <summary>
			/// No resources are held, so disposing does nothing beyond suppressing finalization.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		void IUndoableProperty<T>.CreateValiditySpanInSubTreeForNullableProperty(ValiditySpan validitySpan)
		{
			// The span is set on this node first; then spans are created only in non-frozen
			// children.
			this.NodeInternals.NodeState.AsAttachedUndoableNodeState.ValiditySpan = validitySpan;
			this.NodeInternals.ForEachNonFrozenChild(node => node.NodeInternals.CreateValiditySpansInSubTree());
		}

		ValiditySpan IUndoableProperty<T>.ValiditySpan
		{
			get
			{
				// Only Attached and Shared nodes have a real span; any other state gets a fresh
				// attach span.
				switch (this.InternalNodeState)
				{
					case InternalNodeState.Attached:
					case InternalNodeState.Shared:
						return NodeInternals.NodeState.ValiditySpan;
					default:
						return ValiditySpan.CreateForAttach();
				}
			}
		}

		/// <summary>
		/// Gives assembly code access to the explicit IUndoableProperty&lt;T&gt; members.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IUndoableProperty<T> UndoablePropertyInternals => this;
	}
}
