/*
 * Holds a non-owning reference from a document property to another DocumentNode of type T, and
 * routes every change of that reference through an undoable SetCommand. The Value setter checks
 * both this property's lifecycle state and the target's state, then either writes the node state
 * directly (New) or executes a SetCommand, wrapped in an internal transaction when Attached or
 * Shared. SetCommand and undo/redo keep a fixed order: fold triggers, drop the backwards pointer
 * on the old target, write the value, add a pointer on the new target, close the validity span,
 * then unfold triggers. Reads in runtime and snapshot states resolve through the target's snapshot
 * multiplexor instead of the stored value. Mutable property triggers live in a manager that is
 * created on first use and kept in the node state, paired with a
 * MutablePropertySnapshotMultiplexor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[Serializable]
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.NotApplicable, "Extension APIs are not applicable to scripting.")]
	public class UndoableCrossReferenceProperty<T> : UndoablePropertyNode, IUndoableNodeCrossReferenceProperty, IUndoableNodeBaseCrossReference, IMutableProperty<T>, IMutableProperty where T : DocumentNode
	{
		/// <summary>
		/// Validates the property name and element type first, then accepts an initial target only
		/// in the listed states. A target in any other state, for example Frozen or
		/// EnqueuedToBeAttached, throws. A null initial value leaves the node state's value at its
		/// default.
		/// </summary>
		internal UndoableCrossReferenceProperty(T initialValue, PropertyName propertyName) : base(propertyName)
		{
			Robustness.ValidateArgumentNotNull("propertyName", propertyName);
			((IUndoableNodeBase) this.UndoableNodeInternals).ValidateElementType<T>();
			if (initialValue != null)
			{
				switch (initialValue.InternalNodeState)
				{
					case InternalNodeState.Uninitialized:
					case InternalNodeState.New:
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.RuntimeAttached:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.Snapshot:
					case InternalNodeState.ConfiguringForRuntimeAttach:
					case InternalNodeState.Shared:
					case InternalNodeState.SharedSnapshot:
					case InternalNodeState.SharedRuntimeAttached:
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to create a CrossReference referring to a node that is in state '{0}'.", new object[] {
							initialValue.InternalNodeState
						});
				}
				// Written straight into node state, bypassing SetCommand, so no backwards pointer
				// is added and no triggers are folded or unfolded at construction.
				this.NodeState.Value = initialValue;
			}
		}

		/// <summary>
		/// Typed view over the base node state; the cast relies on every state built by
		/// CreateNodeState and CreateSnapshotNodeState being a cross-reference property state.
		/// </summary>
		private new IUndoableCrossReferencePropertyNodeState<T> NodeState
		{
			get
			{
				return (IUndoableCrossReferencePropertyNodeState<T>) ((INode) this).NodeState;
			}
		}

		/// <summary>
		/// Only New and Detached states are built here; any other requested state throws.
		/// </summary>
		internal override NodeState CreateNodeState(InternalNodeState internalNodeState)
		{
			switch (internalNodeState)
			{
				case InternalNodeState.New:
					return new NewUndoableCrossReferencePropertyNodeState<T>();
				case InternalNodeState.Detached:
					return new DetachedUndoableCrossReferencePropertyNodeState<T>();
				default:
					throw new InvalidOperationException(Localization.FormatInvariant("Attempt to create node state for an undoable node for internal node state '{0}'", new object[] {
						internalNodeState
					}));
			}
		}

		/// <summary>
		/// childCount is not used, because a cross-reference has no children (see ForEachChild).
		/// </summary>
		internal override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount)
		{
			return new SnapshotUndoableCrossReferencePropertyNodeState<T>(generation);
		}

		/// <summary>
		/// Reads the "Value" entry that GetObjectData writes. During snapshot serialization neither
		/// side touches that entry, so the value is left unset here.
		/// </summary>
		[Protected]
		internal UndoableCrossReferenceProperty(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (!context.IsSnapshotSerialization())
			{
				this.NodeState.Value = ((T) info.GetValue("Value", typeof(T)));
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (!context.IsSnapshotSerialization())
			{
				// Stores the target together with typeof(T) in a NonOwningReference under "Value",
				// the key the deserialization constructor reads back.
				info.AddValue("Value", new NonOwningReference(this.NodeState.Value, typeof(T)));
			}
		}

		/// <summary>
		/// Sets the target after deserialization without validation, state checks or a command,
		/// just like the constructor.
		/// </summary>
		[Protected]
		internal void PerformPostDeserializationInitialization(T value)
		{
			this.NodeState.Value = value;
		}

		/// <summary>
		/// Empty on purpose: the referenced node is not a child of this property, so child
		/// traversals never reach it through here.
		/// </summary>
		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
		}

		/// <summary>
		/// Reads through the public Value getter, so the generation limit and snapshot resolution
		/// apply. The signable form keeps only the target's DocumentNodeId, or a null Guid when
		/// there is no target.
		/// </summary>
		internal SignableCrossReferenceProperty CreateSignable()
		{
			DocumentNode documentNode = (DocumentNode)this.Value;
			return new SignableCrossReferenceProperty((documentNode == null) ? default(Guid?) : new Guid?(documentNode.DocumentNodeId));
		}

		[ApiVersion("2.0")]
		public T Value
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.NotApplicable, "Extension APIs are not applicable to scripting.")]
			get
			{
				// Every public read limits the generation used by runtime properties. RawGetValue
				// skips this and is what IMutableProperty<T>.RawGetValue exposes.
				base.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
				return this.RawGetValue();
			}
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.NotApplicable, "Extension APIs are not applicable to scripting.")]
			set
			{
				// InternalNodeState is tested as bit flags. Any state without the MayBeModified
				// bit is rejected before the value is even compared.
				if ((this.InternalNodeState & InternalNodeStateInvariants.MayBeModified) == 0)
				{
					throw FailEarlyHelper.InvalidStateError("modify", this);
				}
				T t = this.NodeState.Value;
				// object.Equals handles null on either side. Assigning the current value, such as
				// null onto an empty reference, returns here with no validation and no command.
				if (object.Equals(t, value))
				{
					return;
				}
				// The subclass hook runs after the equality shortcut and before any state checks,
				// so it sees only real changes.
				ValidateValueCore(value);
				// This property's state decides which target states are accepted; null passes
				// every branch. For example, an Attached property accepts only Attached or Shared
				// targets, so a New target throws.
				switch (this.InternalNodeState)
				{
					case InternalNodeState.Configuring:
						if (value != null)
						{
							switch (value.InternalNodeState)
							{
								case InternalNodeState.Configuring:
								case InternalNodeState.Attached:
								case InternalNodeState.Reconfiguring:
								case InternalNodeState.Shared:
									break;
								default:
									throw new InvalidOperationException(Localization.Format("Attempt to assign a Configuring CrossReference to a node that is in state '{0}'.", new object[] {
										value.InternalNodeState
									}));
							}
						}
						// Configuring changes run as a command without a surrounding internal
						// transaction.
						this.ExecuteSetCommand(value, t);
						return;
					case InternalNodeState.New:
						if (value != null)
						{
							switch (value.InternalNodeState)
							{
								case InternalNodeState.New:
								case InternalNodeState.Configuring:
								case InternalNodeState.Attached:
								case InternalNodeState.RuntimeAttached:
								case InternalNodeState.Reconfiguring:
								case InternalNodeState.Snapshot:
								case InternalNodeState.ConfiguringForRuntimeAttach:
								case InternalNodeState.Shared:
								case InternalNodeState.SharedSnapshot:
								case InternalNodeState.SharedRuntimeAttached:
									break;
								default:
									throw ExceptionHelper.InvalidOperation("Attempt to assign a New CrossReference to a node that is in state '{0}'.", new object[] {
										value.InternalNodeState
									});
							}
						}
						// A New property stores the value directly. SetCommand.Execute has no New
						// case and would throw, and no backwards pointers are kept in this state.
						this.NodeState.Value = value;
						return;
					case InternalNodeState.Attached:
					case InternalNodeState.Shared:
						if (value != null)
						{
							switch (value.InternalNodeState)
							{
								case InternalNodeState.Attached:
								case InternalNodeState.Shared:
									break;
								default:
									throw new InvalidOperationException(Localization.Format("Attempt to assign an Attached CrossReference to a node that is in state '{0}'.", new object[] {
										value.InternalNodeState
									}));
							}
						}
						// Attached and Shared changes are wrapped in an internal transaction; the
						// delegate captures value and the old value t.
						base.NodeInternals.InternalTransaction(delegate
						{
							this.ExecuteSetCommand(value, t);
						});
						return;
					case InternalNodeState.ConfiguringForRuntimeAttach:
						if (value != null)
						{
							switch (value.InternalNodeState)
							{
								case InternalNodeState.Configuring:
								case InternalNodeState.Attached:
								case InternalNodeState.RuntimeAttached:
								case InternalNodeState.Reconfiguring:
								case InternalNodeState.Snapshot:
								case InternalNodeState.ConfiguringForRuntimeAttach:
								case InternalNodeState.Shared:
								case InternalNodeState.SharedSnapshot:
								case InternalNodeState.SharedRuntimeAttached:
									break;
								default:
									throw new InvalidOperationException(Localization.Format("Attempt to assign a Configuring CrossReference to a node that is in state '{0}'.", new object[] {
										value.InternalNodeState
									}));
							}
						}
						this.ExecuteSetCommand(value, t);
						return;
					case InternalNodeState.Reconfiguring:
						if (value != null)
						{
							switch (value.InternalNodeState)
							{
								case InternalNodeState.Attached:
								case InternalNodeState.Reconfiguring:
								case InternalNodeState.Shared:
									break;
								default:
									throw new InvalidOperationException(Localization.Format("Attempt to assign a Reconfiguring CrossReference to a node that is in state '{0}'.", new object[] {
										value.InternalNodeState
									}));
							}
						}
						this.ExecuteSetCommand(value, t);
						return;
					// States that pass the MayBeModified mask but are not handled above still
					// throw here.
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to assign to a node that is in state '{0}'.", new object[] {
							this.InternalNodeState
						});
				}
			}
		}

		/// <summary>
		/// Receives the old value captured by the setter, so the command can restore it on undo.
		/// </summary>
		[Protected]
		internal virtual void ExecuteSetCommand(T value, T oldValue)
		{
			base.NodeInternals.ExecuteCommand(new UndoableCrossReferenceProperty<T>.SetCommand(this, value, oldValue));
		}

		/// <summary>
		/// The default accepts every value; overrides reject one by throwing.
		/// </summary>
		[Protected]
		internal virtual void ValidateValueCore(T value)
		{
		}

		/// <summary>
		/// Returns null when the multiplexor does not implement the trigger host interface, because
		/// of the 'as' cast.
		/// </summary>
		IMutablePropertyTriggerHost<T> IMutableProperty<T>.GetMutablePropertyTriggerHost()
		{
			return base.NodeInternals.SnapshotMultiplexor as IMutablePropertyTriggerHost<T>;
		}

		/// <summary>
		/// Live states return the stored target. Runtime and snapshot states ask the multiplexor
		/// set through SnapshotMultiplexorOfTargetNode and yield default(T) when none is set. Every
		/// other state, Detached included, throws.
		/// </summary>
		private T RawGetValue()
		{
			switch (this.InternalNodeState)
			{
				case InternalNodeState.New:
				case InternalNodeState.Configuring:
				case InternalNodeState.EnqueuedToBeAttached:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
					return this.NodeState.Value;
				case InternalNodeState.RuntimeAttached:
				case InternalNodeState.Snapshot:
				case InternalNodeState.SharedSnapshot:
				case InternalNodeState.SharedRuntimeAttached:
				{
					SnapshotMultiplexor snapshotMultiplexorOfTargetNode = this.NodeState.SnapshotMultiplexorOfTargetNode;
					if (snapshotMultiplexorOfTargetNode != null)
					{
						return (T) ((object) snapshotMultiplexorOfTargetNode.GetNode());
					}
					return default(T);
				}
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to read from a node that is in state '{0}'.", new object[] {
						this.InternalNodeState
					});
			}
		}

		/// <summary>
		/// Acts only when a target is set. It folds the trigger manager first and then this
		/// property's multiplexor, whose cast depends on CreateSnapshotMultiplexor.
		/// </summary>
		private void FoldMutablePropertyTriggers()
		{
			if (this.NodeState.Value != null)
			{
				MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
				if (mutablePropertyTriggerManager != null)
				{
					mutablePropertyTriggerManager.Fold();
				}
				SnapshotMultiplexor snapshotMultiplexor = base.NodeInternals.SnapshotMultiplexor;
				((MutablePropertySnapshotMultiplexor<T>) snapshotMultiplexor).FoldMutablePropertyTriggers();
			}
		}

		/// <summary>
		/// Mirror of FoldMutablePropertyTriggers, passing this property so the triggers can bind to
		/// the current target.
		/// </summary>
		private void UnfoldMutablePropertyTriggers()
		{
			if (this.NodeState.Value != null)
			{
				MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
				if (mutablePropertyTriggerManager != null)
				{
					mutablePropertyTriggerManager.Unfold(this);
				}
				SnapshotMultiplexor snapshotMultiplexor = base.NodeInternals.SnapshotMultiplexor;
				((MutablePropertySnapshotMultiplexor<T>) snapshotMultiplexor).UnfoldMutablePropertyTriggers(this);
			}
		}

		/// <summary>
		/// Unlike fold and unfold, activation runs even when no target is set.
		/// </summary>
		private void ActivateMutablePropertyTriggers()
		{
			MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
			if (mutablePropertyTriggerManager != null)
			{
				mutablePropertyTriggerManager.Activate();
			}
			SnapshotMultiplexor snapshotMultiplexor = base.NodeInternals.SnapshotMultiplexor;
			((MutablePropertySnapshotMultiplexor<T>) snapshotMultiplexor).ActivateMutablePropertyTriggers();
		}

		/// <summary>
		/// Set from outside the class; RawGetValue reads it in runtime and snapshot states.
		/// </summary>
		SnapshotMultiplexor IUndoableNodeCrossReferenceProperty.SnapshotMultiplexorOfTargetNode
		{
			set
			{
				this.NodeState.SnapshotMultiplexorOfTargetNode = value;
			}
		}

		/// <summary>
		/// The setter writes node state directly with no command and no backwards-pointer changes.
		/// The cast throws if the node is not a T.
		/// </summary>
		DocumentNode IUndoableNodeCrossReferenceProperty.Target
		{
			get
			{
				return (DocumentNode)this.NodeState.Value;
			}
			set
			{
				this.NodeState.Value = ((T) ((object) value));
			}
		}

		void IUndoableNodeBaseCrossReference.ReactToDetachOfReferencedNode(DocumentNode documentNode)
		{
			this.ReactToDetachOfReferencedNode();
		}

		/// <summary>
		/// Clears the reference through an undoable SetCommand inside a transaction, so undo can
		/// restore it. Frozen states are accepted here, and SetCommand.Execute then only moves
		/// pointers. New, runtime and snapshot states throw.
		/// </summary>
		private void ReactToDetachOfReferencedNode()
		{
			InternalNodeState internalNodeState = this.InternalNodeState;
			switch (internalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
					base.NodeInternals.InternalTransaction(delegate
					{
						// Goes through the private one-argument overload, which builds SetCommand
						// itself, so an override of the virtual two-argument ExecuteSetCommand is
						// not called on this path.
						this.ExecuteSetCommand(default(T));
					});
					return;
			}
			throw ExceptionHelper.InvalidOperation("A node in state '{0}' was notifed that the node it refers to has been detached.", new object[] {
				this.InternalNodeState
			});
		}

		void IUndoableNodeCrossReferenceProperty.ExecuteSetCommand(DocumentNode target)
		{
			this.ExecuteSetCommand((T) ((object) target));
		}

		/// <summary>
		/// Captures the old value at call time so undo can restore it.
		/// </summary>
		private void ExecuteSetCommand(T target)
		{
			T oldValue = this.NodeState.Value;
			base.NodeInternals.ExecuteCommand(new UndoableCrossReferenceProperty<T>.SetCommand(this, target, oldValue));
		}

		PropertyName IMutableProperty<T>.GetPropertyName()
		{
			return base.UndoableNodeInternals.PropertyName;
		}

		T IMutableProperty<T>.RawGetValue()
		{
			return this.RawGetValue();
		}

		T IMutableProperty<T>.GetValue()
		{
			return this.Value;
		}

		void IMutableProperty<T>.AddInternal(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.AddInternal(dependant, declarer);
		}

		/// <summary>
		/// Creates the trigger manager the first time one is needed and stores it in node state, so
		/// later adds and removes share it.
		/// </summary>
		private void AddInternal(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
			if (mutablePropertyTriggerManager == null)
			{
				mutablePropertyTriggerManager = new MutablePropertyTriggerManager<T>();
				this.NodeState.MutablePropertyTriggerManager = mutablePropertyTriggerManager;
			}
			mutablePropertyTriggerManager.AddInternal(this, dependant, declarer);
		}

		void IMutableProperty<T>.RemoveInternal(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.RemoveInternal(dependant, declarer);
		}

		/// <summary>
		/// Throws if no trigger was ever added. It passes whether a target is set, which is the
		/// same condition under which Fold and Unfold act.
		/// </summary>
		private void RemoveInternal(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
			if (mutablePropertyTriggerManager == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to remove an internal mutable property trigger that does not exist.", new object[0]);
			}
			mutablePropertyTriggerManager.RemoveInternal(dependant, declarer, this.NodeState.Value != null);
		}

		void IMutableProperty<T>.AddExternal(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.AddExternal(dependant, declarer);
		}

		/// <summary>
		/// Same lazy creation as AddInternal, for external handlers.
		/// </summary>
		private void AddExternal(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
			if (mutablePropertyTriggerManager == null)
			{
				mutablePropertyTriggerManager = new MutablePropertyTriggerManager<T>();
				this.NodeState.MutablePropertyTriggerManager = mutablePropertyTriggerManager;
			}
			mutablePropertyTriggerManager.AddExternal(this, dependant, declarer);
		}

		void IMutableProperty<T>.RemoveExternal(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.RemoveExternal(dependant, declarer);
		}

		private void RemoveExternal(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
			if (mutablePropertyTriggerManager == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to remove an external mutable property trigger that does not exist.", new object[0]);
			}
			mutablePropertyTriggerManager.RemoveExternal(dependant, declarer, this.NodeState.Value != null);
		}

		void IMutableProperty.ActivateAndUnfoldMutablePropertyTriggers()
		{
			this.ActivateAndUnfoldMutablePropertyTriggers();
		}

		/// <summary>
		/// Activation comes before unfolding; the reverse path folds first and then inactivates.
		/// </summary>
		private void ActivateAndUnfoldMutablePropertyTriggers()
		{
			InternalNodeState internalNodeState = this.InternalNodeState;
			switch (internalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
					this.ActivateMutablePropertyTriggers();
					this.UnfoldMutablePropertyTriggers();
					return;
			}
			throw ExceptionHelper.InvalidOperation("Attempt to activate and set up value dependent structures when in state '{0}'", new object[] {
				this.InternalNodeState
			});
		}

		void IMutableProperty.FoldAndInactivateMutablePropertyTriggers()
		{
			this.FoldAndInactivateMutablePropertyTriggers();
		}

		/// <summary>
		/// Accepts the same five states as ActivateAndUnfoldMutablePropertyTriggers and throws for
		/// any other.
		/// </summary>
		private void FoldAndInactivateMutablePropertyTriggers()
		{
			InternalNodeState internalNodeState = this.InternalNodeState;
			switch (internalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
					this.FoldMutablePropertyTriggersAndMarkAsInactive();
					return;
			}
			throw ExceptionHelper.InvalidOperation("Attempt to activate and set up value dependent structures when in state '{0}'", new object[] {
				this.InternalNodeState
			});
		}

		/// <summary>
		/// Folds the manager only when a target is set, but always inactivates it. The multiplexor
		/// is folded and marked inactive even when there is no manager.
		/// </summary>
		private void FoldMutablePropertyTriggersAndMarkAsInactive()
		{
			MutablePropertySnapshotMultiplexor<T> mutablePropertySnapshotMultiplexor = (MutablePropertySnapshotMultiplexor<T>) base.NodeInternals.SnapshotMultiplexor;
			MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
			if (mutablePropertyTriggerManager != null)
			{
				if (this.NodeState.Value != null)
				{
					mutablePropertyTriggerManager.Fold();
				}
				mutablePropertyTriggerManager.Inactivate(this);
			}
			mutablePropertySnapshotMultiplexor.FoldMutablePropertyTriggersAndMarkAsInactive();
		}

		void IMutableProperty.ValidateThatTriggerManagerIsEmpty()
		{
			this.ValidateThatTriggerManagerIsEmpty();
		}

		/// <summary>
		/// A missing manager counts as empty.
		/// </summary>
		private void ValidateThatTriggerManagerIsEmpty()
		{
			MutablePropertyTriggerManager<T> mutablePropertyTriggerManager = this.NodeState.MutablePropertyTriggerManager;
			if (mutablePropertyTriggerManager != null)
			{
				mutablePropertyTriggerManager.ValidateIsEmpty();
			}
		}

		void IUndoableNodeBaseCrossReference.RemoveBackwardsPointer()
		{
			this.RemoveBackwardsPointer();
		}

		/// <summary>
		/// Makes the current target forget this property and does nothing when there is no target.
		/// It must run before the value changes, or the old target keeps a pointer to this
		/// property.
		/// </summary>
		private void RemoveBackwardsPointer()
		{
			InternalNodeState internalNodeState = this.InternalNodeState;
			switch (internalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
				{
					T value = this.NodeState.Value;
					if (value != null)
					{
						((IDocumentNode) value).RemoveBackwardsPointerToCrossReference(this);
						return;
					}
					return;
				}
			}
			throw ExceptionHelper.InvalidOperation("Attempt to remove backwards pointer to a node in state '{0}'", new object[] {
				this.InternalNodeState
			});
		}

		void IUndoableNodeBaseCrossReference.AddBackwardsPointer()
		{
			this.AddBackwardsPointer();
		}

		/// <summary>
		/// Counterpart of RemoveBackwardsPointer, called after the new value is written so the new
		/// target learns about this property.
		/// </summary>
		private void AddBackwardsPointer()
		{
			InternalNodeState internalNodeState = this.InternalNodeState;
			switch (internalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
				case InternalNodeState.SharedFrozen:
				{
					T value = this.NodeState.Value;
					if (value != null)
					{
						((IDocumentNode) value).AddBackwardsPointerToCrossReference(this);
						return;
					}
					return;
				}
			}
			throw ExceptionHelper.InvalidOperation("Attempt to add backwards pointer to a node in state '{0}'", new object[] {
				this.InternalNodeState
			});
		}

		/// <summary>
		/// This type is what the fold, unfold and activate helpers cast the multiplexor to.
		/// </summary>
		internal override SnapshotMultiplexor CreateSnapshotMultiplexor()
		{
			return new MutablePropertySnapshotMultiplexor<T>(this);
		}

		[DoNotUseOutsideAssembly]
		internal override object GetPropertyStateCore()
		{
			// Reads through Value, so snapshot resolution applies to the saved state.
			return new NonOwningReference(this.Value, typeof(T));
		}

		[DoNotUseOutsideAssembly]
		internal override void SetPropertyStateCore(object state)
		{
			// Restores through the public setter, with all its state checks and commands.
			this.Value = (T)((object)state);
		}

		/// <summary>
		/// Records one change as the property plus its new and old values. Execute applies the new
		/// value, Unexecute restores the old one and Reexecute reapplies the new one.
		/// </summary>
		[Serializable]
		private class SetCommand : UndoableCommandBase, IDisposable
		{
			public SetCommand(UndoableCrossReferenceProperty<T> target, T value, T oldValue)
			{
				this.target = target;
				this.value = value;
				this.oldValue = oldValue;
			}

			public override string Name
			{
				get
				{
					// Uses the runtime type's full name, so every SetCommand shares one name.
					return base.GetType().FullName;
				}
			}

			public override string DisplayName
			{
				get
				{
					return "Set the value of a property";
				}
			}

			/// <summary>
			/// Configuring, Attached, Reconfiguring and Shared run the full fold, pointer swap,
			/// write, span close and unfold sequence. ConfiguringForRuntimeAttach skips closing the
			/// span. Frozen states only swap the value and backwards pointers and leave triggers
			/// untouched.
			/// </summary>
			public override void Execute()
			{
				InternalNodeState internalNodeState = this.target.InternalNodeState;
				switch (internalNodeState)
				{
					case InternalNodeState.Configuring:
					case InternalNodeState.Attached:
					case InternalNodeState.Reconfiguring:
					case InternalNodeState.Shared:
						this.target.FoldMutablePropertyTriggers();
						this.target.RemoveBackwardsPointer();
						this.target.NodeState.Value = this.value;
						this.target.AddBackwardsPointer();
						// Ends the current validity span and drops snapshots once the value has
						// changed, before the triggers are unfolded against the new target.
						this.target.UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
						this.target.UnfoldMutablePropertyTriggers();
						return;
					case InternalNodeState.ConfiguringForRuntimeAttach:
						this.target.FoldMutablePropertyTriggers();
						this.target.RemoveBackwardsPointer();
						this.target.NodeState.Value = this.value;
						this.target.AddBackwardsPointer();
						this.target.UnfoldMutablePropertyTriggers();
						return;
					case InternalNodeState.Frozen:
					case InternalNodeState.SharedFrozen:
						this.target.RemoveBackwardsPointer();
						this.target.NodeState.Value = this.value;
						this.target.AddBackwardsPointer();
						return;
				}
				throw ExceptionHelper.InvalidOperation("Attempt to set value of an UndoableCrossReference in state '{0}'.", new object[] {
					this.target.InternalNodeState.ToString()
				});
			}

			public override void Unexecute(RestoreContext restoreContext)
			{
				this.ChangeTargetValueDuringUndoRedo(restoreContext, this.oldValue);
			}

			public override void Reexecute(RestoreContext restoreContext)
			{
				this.ChangeTargetValueDuringUndoRedo(restoreContext, this.value);
			}

			/// <summary>
			/// For Attached and Shared, only the first change to this property within a restore
			/// transaction folds and inactivates its triggers and registers it with restoreContext.
			/// If two commands on the same property are undone together, the second only swaps
			/// pointers and value. Enqueued states change just the value, with no pointers.
			/// </summary>
			private void ChangeTargetValueDuringUndoRedo(RestoreContext restoreContext, T valueToChangeTo)
			{
				InternalNodeState internalNodeState = this.target.InternalNodeState;
				switch (internalNodeState)
				{
					case InternalNodeState.Attached:
					case InternalNodeState.Shared:
						if (!restoreContext.HasBeenChangedInCurrentTransaction(this.target))
						{
							this.target.FoldMutablePropertyTriggersAndMarkAsInactive();
							restoreContext.AddChangedMutableProperty(this.target);
						}
						this.target.RemoveBackwardsPointer();
						this.target.NodeState.Value = valueToChangeTo;
						this.target.AddBackwardsPointer();
						this.target.UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
						return;
					case InternalNodeState.EnqueuedToBeAttached:
					case InternalNodeState.EnqueuedToBeFrozen:
						this.target.NodeState.Value = valueToChangeTo;
						return;
					case InternalNodeState.Frozen:
					case InternalNodeState.SharedFrozen:
						this.target.RemoveBackwardsPointer();
						this.target.NodeState.Value = valueToChangeTo;
						this.target.AddBackwardsPointer();
						return;
				}
				throw ExceptionHelper.InvalidOperation("Attempt to change the value of an undoable crossreference during undo/redo that is in state '{0}'", new object[] {
					this.target.InternalNodeState
				});
			}

			public override ChangedProperty GetChangedProperty()
			{
				// Reports the property as its owning node plus its property name.
				return new ChangedProperty((DocumentNode)this.target.NodeInternals.Owner, this.target.UndoableNodeInternals.PropertyName);
			}

			/// <summary>
			/// Holds no resources; disposal only suppresses finalization.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Protected so subclasses of the command can reach the property being changed.
			/// </summary>
			protected UndoableCrossReferenceProperty<T> target;

			private T value;

			private T oldValue;
		}
	}
}
