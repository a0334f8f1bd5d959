/*
 * Holds a cross-reference from a document property to another DocumentNode of type T, where the
 * referenced node can differ per document view. Nearly every member works through a state object
 * selected by the node's InternalNodeState and cast to the matching concrete state class;
 * unsupported states throw. Assignments through Value go through an undoable SetCommand tagged
 * with the current view's key id in Attached, Shared, Configuring and Reconfiguring, and are
 * written directly in New. Serialization writes one value for clone and fragment streams, or
 * parallel arrays of view keys and values that are turned back into an immutable per-view
 * dictionary once deserialization finishes. Trigger registration, folding, backwards pointers,
 * snapshot info and change tracking are forwarded to the current state.
 */
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// The class declares no fields of its own; the referenced value lives entirely in the node
	/// state returned by the base NodeState, and T is also checked at runtime by
	/// ValidateElementType.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	internal sealed class UndoableCrossReferenceViewProperty<T> : UndoableNodeBase, IUndoableCrossReferenceViewProperty, IViewProperty, IUndoableNodeBaseCrossReference, IMutableProperty<T> where T : DocumentNode
	{
		/// <summary>
		/// A null initialValue is not written at all, leaving the state's default; a non-null one
		/// goes to the state's SetValue with a null view key, the same call the New branch of the
		/// Value setter makes.
		/// </summary>
		internal UndoableCrossReferenceViewProperty(T initialValue, PropertyName propertyName)
			: base(propertyName)
		{
			// The element type is checked before any value is stored.
			UndoableNodeBaseInternals.ValidateElementType<T>();

			if (initialValue != null)
			{
				UndoableCrossReferenceViewPropertyNodeState.SetValue(this, initialValue, null);
			}
		}

		/// <summary>
		/// Serialization constructor.
		/// </summary>
		[Internal.Protected]
		internal UndoableCrossReferenceViewProperty(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Snapshot streams read no value fields here, mirroring GetObjectData, which writes
			// none for them.
			if (!context.IsSnapshotSerialization())
			{
				// Clone and fragment streams carry a single value under "Value"; the state is cast
				// to the New state type for RawSetValue, so any other state at this point fails
				// the cast.
				if (context.IsCloneSerialization() || context.IsFragmentSerialization())
				{
					var value = (T)info.GetValue("Value", typeof(T));
					((NewUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).RawSetValue(value);
				}
				else
				{
					// The full form holds two parallel arrays written by GetObjectData, where
					// index i of the keys matches index i of the values.
					var documentViewKeys = (int[])info.GetValue("DocumentViewKeys", typeof(int[]));
					var values = (DocumentNode[])info.GetValue("Values", typeof(DocumentNode[]));
					// The per-view dictionary is built in a post-deserialization callback rather
					// than here; when it runs the node must be Detached, otherwise it throws
					// naming the actual state.
					DeserializationContext.AddPostDeserializationCallback(context, () =>
					{
						if (InternalNodeState == InternalNodeState.Detached)
						{
							// Dictionary.Add throws on a repeated key, so a stream with the same
							// view key twice fails; keys [3, 7] with values [a, b] give {3: a, 7:
							// b}.
							var aux = new Dictionary<int, T>();
							for (var i = 0; i < documentViewKeys.Length; i++)
							{
								// Each value is cast to T, so a node of an unrelated type fails
								// with an InvalidCastException, while null passes.
								aux.Add(documentViewKeys[i], (T)values[i]);
							}
							// The finished dictionary is wrapped as immutable before being handed
							// to the Detached state.
							var multiplexor = new ImmutableDictionary<int, T>(aux);
							((DetachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).SetValueMultiplexor(multiplexor);
						}
						else
						{
							throw Internal.Utilities.ExceptionHelper.InvalidOperation("Deserialize in state '{0}'", InternalNodeState);
						}
					});
				}
			}
		}

		/// <summary>
		/// The getter reads GetValue on the current state; the setter compares against RawGetValue
		/// and then picks a write path by the node's own state.
		/// </summary>
		public T Value
		{
			get
			{
				return UndoableCrossReferenceViewPropertyNodeState.GetValue();
			}
			set
			{
				// The node state must include a MayBeModified bit; otherwise the write fails
				// before any comparison is made.
				if ((InternalNodeState & InternalNodeStateInvariants.MayBeModified) == 0)
				{
					throw FailEarlyHelper.InvalidStateError("modify", this);
				}

				var thisValue = UndoableCrossReferenceViewPropertyNodeState.RawGetValue();
				// A value equal by object.Equals, including null replacing null, returns early, so
				// no command, transaction or undo entry is created.
				if (Equals(thisValue, value))
				{
					return;
				}

				switch (InternalNodeState)
				{
					// While Attached or Shared, a non-null target must itself be Attached or
					// Shared; null is always accepted and clears the reference.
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
									throw new InvalidOperationException(Localization.Format("Attempt to assign an Attached ViewCrossReference to a node that is in state '{0}'.", value.InternalNodeState));
							}
						}

						// The view is resolved outside the transaction lambda and captured;
						// ExecuteSetCommand keeps only its key id.
						var documentView1 = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
						// Only the Attached and Shared paths wrap the command in an internal
						// transaction; Configuring and Reconfiguring call ExecuteSetCommand
						// directly.
						NodeInternals.InternalTransaction(() =>
						{
							ExecuteSetCommand(value, thisValue, documentView1);
						});
						break;
					// A Configuring property accepts targets that are Configuring, Attached,
					// Reconfiguring or Shared.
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
									throw new InvalidOperationException(Localization.Format("Attempt to assign a Configuring CrossReference to a node that is in state '{0}'.", value.InternalNodeState));
							}
						}
						var documentView3 = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
						ExecuteSetCommand(value, thisValue, documentView3);
						break;
					// A Reconfiguring property accepts Attached, Reconfiguring or Shared targets,
					// but not Configuring ones.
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
									throw new InvalidOperationException(Localization.Format("Attempt to assign a Reconfiguring CrossReference to a node that is in state '{0}'.", value.InternalNodeState));
							}
						}
						var documentView4 = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
						ExecuteSetCommand(value, thisValue, documentView4);
						break;
					// A New property accepts the widest set of target states and writes straight
					// to the state with a null view key, so no SetCommand is recorded and the
					// assignment cannot be undone.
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
									throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to assign a New CrossReference to a node that is in state '{0}'.", value.InternalNodeState);
							}
						}
						UndoableCrossReferenceViewPropertyNodeState.SetValue(this, value, null);
						break;
					// Any state that passed the MayBeModified test but is not handled above throws
					// here.
					default:
						throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to assign to a node that is in state '{0}'.", InternalNodeState);
				}
			}
		}
		/// <summary>
		/// Raw access with no state switch: the getter uses RawGetValue, and the setter casts the
		/// state to the New type, so it only works while New and skips the target-state checks and
		/// equality test of Value.
		/// </summary>
		DocumentNode IUndoableCrossReferenceViewProperty.Target
		{
			get
			{
				return UndoableCrossReferenceViewPropertyNodeState.RawGetValue();
			}
			set
			{
				((NewUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).RawSetValue((T)value);
			}
		}

		/// <summary>
		/// Copies every value of the per-view dictionary into a new list in the dictionary's
		/// enumeration order; several views pointing at one node give repeated entries, and the
		/// call only works in states GetValueMultiplexor supports.
		/// </summary>
		IList<DocumentNode> IUndoableCrossReferenceViewProperty.Targets
		{
			get
			{
				var all = GetValueMultiplexor();
				var all1 = new List<DocumentNode>();
				foreach (var pair in all)
				{
					all1.Add(pair.Value);
				}
				return all1;
			}
		}

		/// <summary>
		/// Every member goes through this cast, so the base NodeState must implement the
		/// cross-reference interface or any access throws.
		/// </summary>
		internal IUndoableCrossReferenceViewPropertyNodeState<T> UndoableCrossReferenceViewPropertyNodeState
		{
			get { return (IUndoableCrossReferenceViewPropertyNodeState<T>)((INode)this).NodeState; }
		}

		/// <summary>
		/// Attached, Configuring and Reconfiguring forward to their ViewPropertyState, while Shared
		/// handles the call on the state itself; every other state throws.
		/// </summary>
		public void ActivateAndUnfoldMutablePropertyTriggers()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.ActivateAndUnfoldMutablePropertyTriggers(this);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ActivateAndUnfoldMutablePropertyTriggers(this);
					break;
				case InternalNodeState.Configuring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.ActivateAndUnfoldMutablePropertyTriggers(this);
					break;
				case InternalNodeState.Reconfiguring:
					((ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.ActivateAndUnfoldMutablePropertyTriggers(this);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to activate and set up value dependent structures when in state '{0}'", InternalNodeState);
			}
		}

		/// <summary>
		/// Checks the state first and then defers to the private fold method, which does the
		/// per-state dispatch.
		/// </summary>
		public void FoldAndInactivateMutablePropertyTriggers()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Configuring:
				case InternalNodeState.Attached:
				case InternalNodeState.Reconfiguring:
				case InternalNodeState.ConfiguringForRuntimeAttach:
				case InternalNodeState.Shared:
					FoldMutablePropertyTriggersAndMarkAsInactive();
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to activate and set up value dependent structures when in state '{0}'", InternalNodeState);
			}
		}

		public void ValidateThatTriggerManagerIsEmpty()
		{
		}

		/// <summary>
		/// Registers an external dependant and its declarer with the current state; only Attached,
		/// Shared, Configuring and Reconfiguring are accepted.
		/// </summary>
		void IMutableProperty<T>.AddExternal(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.AddExternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).AddExternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Configuring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.AddExternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Reconfiguring:
					((ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.AddExternalEvent(dependant, declarer);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to add an external event declarer for a node in state '{0}'.", InternalNodeState);
			}
		}

		/// <summary>
		/// Same routing as AddExternal, for internal dependants.
		/// </summary>
		void IMutableProperty<T>.AddInternal(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.AddInternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).AddInternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Configuring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.AddInternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Reconfiguring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.AddInternalEvent(dependant, declarer);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to add an internal event declarer for a node in state '{0}'.", InternalNodeState);
			}
		}

		/// <summary>
		/// The as-cast yields null when the snapshot multiplexor does not implement the trigger
		/// host interface for T.
		/// </summary>
		IMutablePropertyTriggerHost<T> IMutableProperty<T>.GetMutablePropertyTriggerHost()
		{
			return NodeInternals.SnapshotMultiplexor as IMutablePropertyTriggerHost<T>;
		}

		PropertyName IMutableProperty<T>.GetPropertyName()
		{
			return UndoableNodeBaseInternals.PropertyName;
		}

		/// <summary>
		/// Goes through Value, so this uses the state's GetValue rather than the state-switched raw
		/// read below.
		/// </summary>
		T IMutableProperty<T>.GetValue()
		{
			return Value;
		}

		/// <summary>
		/// Unlike Value, this read is limited to four states and throws in any other.
		/// </summary>
		T IMutableProperty<T>.RawGetValue()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					return ((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RawGetValue();
				case InternalNodeState.Shared:
					return ((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).RawGetValue();
				case InternalNodeState.Configuring:
					return ((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RawGetValue();
				case InternalNodeState.Reconfiguring:
					return ((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RawGetValue();
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to read from a node that is in state '{0}'.", InternalNodeState);
			}
		}

		/// <summary>
		/// Removes an external dependant through the same state routing used for adding.
		/// </summary>
		void IMutableProperty<T>.RemoveExternal(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RemoveExternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).RemoveExternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Configuring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RemoveExternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Reconfiguring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RemoveExternalEvent(dependant, declarer);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to remove an external event declarer for a node in state '{0}'.", InternalNodeState);
			}
		}

		/// <summary>
		/// Removes an internal dependant through the same state routing used for adding.
		/// </summary>
		void IMutableProperty<T>.RemoveInternal(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RemoveInternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).RemoveInternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Configuring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RemoveInternalEvent(dependant, declarer);
					break;
				case InternalNodeState.Reconfiguring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.RemoveInternalEvent(dependant, declarer);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to remove an external event declarer for a node in state '{0}'.", InternalNodeState);
			}
		}

		/// <summary>
		/// Passes both this property and the detached node to the state; in any state other than
		/// the four listed it throws rather than ignoring the notice.
		/// </summary>
		public void ReactToDetachOfReferencedNode(DocumentNode documentNode)
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.ReactToDetachOfReferencedNode(this, documentNode);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ReactToDetachOfReferencedNode(this, documentNode);
					break;
				case InternalNodeState.Configuring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.ReactToDetachOfReferencedNode(this, documentNode);
					break;
				case InternalNodeState.Reconfiguring:
					((ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.ReactToDetachOfReferencedNode(this, documentNode);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("A node in state '{0}' was notifed that the node it refers to has been detached.", InternalNodeState);
			}
		}

		/// <summary>
		/// Forwarded with no state switch, unlike most members, so whichever state is current
		/// decides what happens.
		/// </summary>
		void IUndoableNodeBaseCrossReference.AddBackwardsPointer()
		{
			UndoableCrossReferenceViewPropertyNodeState.AddBackwardsPointers(this);
		}

		/// <summary>
		/// Also forwarded without a state switch, to the state's RemoveBackwardsPointers.
		/// </summary>
		void IUndoableNodeBaseCrossReference.RemoveBackwardsPointer()
		{
			UndoableCrossReferenceViewPropertyNodeState.RemoveBackwardsPointers(this);
		}

		/// <summary>
		/// Only Attached and Shared states can supply the snapshot value info dictionary; others
		/// throw.
		/// </summary>
		ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> IUndoableCrossReferenceViewProperty.GetSnapshotValueInfoMultiplexor()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					return ((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.GetSnapshotValueInfoMultiplexor();
				case InternalNodeState.Shared:
					return ((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).GetSnapshotValueInfoMultiplexor();
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to get the snapshot value info multiplexor on a node in state '{0}'.", InternalNodeState);
			}
		}

		/// <summary>
		/// Assumes the current state is the Snapshot state type; any other state fails the cast.
		/// </summary>
		void IUndoableCrossReferenceViewProperty.SetSnapshotValueInfoMultiplexor(ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueInfoMultiplexor)
		{
			((SnapshotUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).SetSnapshotValueInfoMultiplexor(valueInfoMultiplexor);
		}

		/// <summary>
		/// Change tracking is answered only when Attached or Shared, passing allViews on to the
		/// state.
		/// </summary>
		internal override bool GetChangedCore(bool allViews)
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					return ((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).HasChanged(allViews);
				case InternalNodeState.Shared:
					return ((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).HasChanged(allViews);
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to check if a node in state {0} has changed.", InternalNodeState);
			}
		}

		/// <summary>
		/// In Shared the call is accepted but does nothing; only Attached clears its flag, and
		/// every other state throws.
		/// </summary>
		[Internal.DoNotUseOutsideAssembly]
		internal override void ClearChangedFlagCore()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ClearChangedFlag();
					break;
				case InternalNodeState.Shared:
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to clear the changed flag when in state '{0}'", InternalNodeState);
			}
		}


		/// <summary>
		/// This factory only builds New and Detached states; asking for any other internal state
		/// throws.
		/// </summary>
		internal override NodeState CreateNodeState(InternalNodeState internalNodeState)
		{
			switch (internalNodeState)
			{
				case InternalNodeState.New:
					return new NewUndoableCrossReferenceViewPropertyNodeState<T>();
				case InternalNodeState.Detached:
					return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>();
				default:
					throw new InvalidOperationException(Localization.FormatInvariant("Attempt to create node state for an undoable cross reference view property for internal node state '{0}'", internalNodeState));
			}
		}

		/// <summary>
		/// The multiplexor is created around this property instance.
		/// </summary>
		internal override SnapshotMultiplexor CreateSnapshotMultiplexor()
		{
			return new MutableViewPropertySnapshotMultiplexor<T>(this);
		}

		/// <summary>
		/// Only generation is passed on; a cross reference owns no child nodes, which is also why
		/// ForEachChild below visits none.
		/// </summary>
		internal override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount)
		{
			return new SnapshotUndoableCrossReferenceViewPropertyNodeState<T>(generation);
		}
		internal override void ForEachChild(Action<Node> action, bool includeFrozen)
		{
		}

		/// <summary>
		/// With allViews, builds one entry per view key and value pair of the dictionary; otherwise
		/// returns the current view's value wrapped in a NonOwningReference typed as T.
		/// </summary>
		internal override object GetPropertyStateCore(bool allViews)
		{
			if (allViews)
			{
				var all = GetValueMultiplexor();
				var all1 = new List<UndoableCrossReferenceViewPropertyStateEntry<T>>();
				foreach (var pair in all)
				{
					all1.Add(new UndoableCrossReferenceViewPropertyStateEntry<T>(pair.Key, pair.Value));
				}
				return all1;
			}
			else
			{
				return new NonOwningReference(Value, typeof(T));
			}
		}

		/// <summary>
		/// Reverse of GetPropertyStateCore; in the all-views form a repeated view key id in the
		/// list throws in Add.
		/// </summary>
		internal override void SetPropertyStateCore(object state, bool allViews)
		{
			if (allViews)
			{
				var aux = (List<UndoableCrossReferenceViewPropertyStateEntry<T>>)state;
				var aux1 = new Dictionary<int, T>();
				foreach (var valueInfo in aux)
				{
					aux1.Add(valueInfo.DocumentViewKeyId, valueInfo.Value);
				}
				var all = new ImmutableDictionary<int, T>(aux1);
				// Every live view is visited and its value is assigned through the Value setter
				// inside DocumentView.Use for that view, so the setter's state checks and equality
				// skip apply once per view.
				foreach (var documentView in SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.AllDocumentViews)
				{
					// Looks up the entry for this view in the rebuilt dictionary.
					var value = ViewPropertyMultiplexor.GetEntry(all, documentView);
					DocumentView.Use(documentView, () =>
					{
						Value = value;
					});
				}
			}
			else
			{
				// The cast requires state to be a T or null.
				Value = (T)state;
			}
		}

		/// <summary>
		/// Snapshot streams get only the base data; clone and fragment streams get one value from
		/// the raw read; every other stream gets all views as two parallel arrays.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if (!context.IsSnapshotSerialization())
			{
				if (context.IsCloneSerialization() || context.IsFragmentSerialization())
				{
					var value = UndoableCrossReferenceViewPropertyNodeState.RawGetValue();
					// The value is stored wrapped in a NonOwningReference typed as T; the
					// serialization constructor reads it back under the same name as T.
					info.AddValue("Value", new NonOwningReference(value, typeof(T)));
				}
				else
				{
					// Arrays are sized from Count and filled in enumeration order so index i pairs
					// a key with its value; {3: a, 7: b} enumerated in that order gives keys [3,
					// 7] and values [a, b].
					var all = GetValueMultiplexor();
					var count = all.Count;
					var documentViewKeys = new int[count];
					var values = new DocumentNode[count];
					var i = 0;
					foreach (var pair in all)
					{
						documentViewKeys[i] = pair.Key;
						values[i] = pair.Value;
						i++;
					}
					info.AddValue("DocumentViewKeys", documentViewKeys);
					// The values array is wrapped too, declared as DocumentNode[], the type the
					// serialization constructor asks for.
					info.AddValue("Values", new NonOwningReferenceArray(values), typeof(DocumentNode[]));
				}
			}
		}

		/// <summary>
		/// Detached, Attached and Shared are the only states that expose the per-view dictionary;
		/// Targets, GetPropertyStateCore and GetObjectData all go through here and fail in any
		/// other state.
		/// </summary>
		private ImmutableDictionary<int, T> GetValueMultiplexor()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Detached:
					return ((DetachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).GetValueMultiplexor();
				case InternalNodeState.Attached:
					return ((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).GetValueMultiplexor();
				case InternalNodeState.Shared:
					return ((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).GetValueMultiplexor();
				default:
					throw FailEarlyHelper.InvalidStateError("get value multiplexor", this);
			}
		}

		/// <summary>
		/// Only the view key's id goes into the command, and every later use of the command
		/// resolves it again through the live view manager.
		/// </summary>
		private void ExecuteSetCommand(T value, T oldValue, DocumentView documentView)
		{
			var viewKey = documentView.DocumentViewKey;
			NodeInternals.ExecuteCommand(new SetCommand(this, value, oldValue, viewKey.Id));
		}

		/// <summary>
		/// The per-state fold, called from FoldAndInactivateMutablePropertyTriggers and by
		/// SetCommand before its first undo or redo change to this property in a transaction.
		/// </summary>
		private void FoldMutablePropertyTriggersAndMarkAsInactive()
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).FoldMutablePropertyTriggersAndMarkAsInactive(this);
					break;
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.FoldMutablePropertyTriggersAndMarkAsInactive(this);
					break;
				case InternalNodeState.Configuring:
					((ConfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.FoldMutablePropertyTriggersAndMarkAsInactive(this);
					break;
				case InternalNodeState.Reconfiguring:
					((ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).ViewPropertyState.FoldMutablePropertyTriggersAndMarkAsInactive(this);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to fold and mark mutable property triggers as inactive when in state '{0}'", InternalNodeState);
			}
		}

		/// <summary>
		/// Restores a validity span for one view key; only Attached and Shared states support this.
		/// </summary>
		public void RestoreValiditySpan(DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			switch (InternalNodeState)
			{
				case InternalNodeState.Attached:
					((AttachedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).RestoreValiditySpan(documentViewKey, validitySpan);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableCrossReferenceViewPropertyNodeState<T>)UndoableCrossReferenceViewPropertyNodeState).RestoreValiditySpan(documentViewKey, validitySpan);
					break;
				default:
					throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to restore the validity span on a node in state {0}.", InternalNodeState);
			}
		}

		/// <summary>
		/// Records one per-view assignment as property, new value, old value and view key id;
		/// Execute and Reexecute apply the new value, Unexecute applies the old one.
		/// </summary>
		[Serializable]
		[Internal.DoNotUseOutsideAssembly]
		internal class SetCommand : UndoableCommandBase
		{
			/// <summary>
			/// Kept as an int rather than a key object and resolved again each time it is used.
			/// </summary>
			private readonly int documentViewKeyId;
			private readonly T oldValue;
			private readonly UndoableCrossReferenceViewProperty<T> property;
			private readonly T value;

			public SetCommand(UndoableCrossReferenceViewProperty<T> property, T value, T oldValue, int documentViewKeyId)
			{
				this.property = property;
				this.value = value;
				this.oldValue = oldValue;
				this.documentViewKeyId = documentViewKeyId;
			}

			public override string DisplayName
			{
				get
				{
					return "Set the value of a property";
				}
			}

			public override string Name
			{
				get
				{
					// The full name of the closed generic type, so it includes T.
					return GetType().FullName;
				}
			}

			/// <summary>
			/// Writes through the state directly, without the trigger folding and restore-context
			/// bookkeeping done on the undo and redo path.
			/// </summary>
			public override void Execute()
			{
				var documentViewKey = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewKey(documentViewKeyId);
				property.UndoableCrossReferenceViewPropertyNodeState.SetValue(property, value, documentViewKey);
			}

			public override ChangedProperty GetChangedProperty()
			{
				var documentViewKey = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewKey(documentViewKeyId);
				return new ChangedProperty((DocumentNode)property.NodeInternals.Owner, property.UndoableNodeBaseInternals.PropertyName, documentViewKey, null);
			}

			public override void Reexecute(RestoreContext restoreContext)
			{
				ChangeTargetValueDuringUndoRedo(restoreContext, value);
			}

			public override void Unexecute(RestoreContext restoreContext)
			{
				ChangeTargetValueDuringUndoRedo(restoreContext, oldValue);
			}

			/// <summary>
			/// The first undo or redo change to this property in a restore transaction folds its
			/// triggers and registers it with the restore context; later changes in the same
			/// transaction skip that, so folding happens once per property.
			/// </summary>
			private void ChangeTargetValueDuringUndoRedo(RestoreContext restoreContext, T valueToChangeTo)
			{
				var documentViewKey = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewKey(documentViewKeyId);
				switch (property.InternalNodeState)
				{
					case InternalNodeState.Attached:
					case InternalNodeState.Shared:
						if (!restoreContext.HasBeenChangedInCurrentTransaction(property))
						{
							property.FoldMutablePropertyTriggersAndMarkAsInactive();
							restoreContext.AddChangedMutableProperty(property);
						}
						property.UndoableCrossReferenceViewPropertyNodeState.SetValue(property, valueToChangeTo, documentViewKey);
						break;
					// A property queued to be attached only takes the value, with no trigger
					// folding or registration; any other state throws.
					case InternalNodeState.EnqueuedToBeAttached:
						property.UndoableCrossReferenceViewPropertyNodeState.SetValue(property, valueToChangeTo, documentViewKey);
						break;
					default:
						throw Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to change the value of an undoable crossreference during undo/redo that is in state '{0}'", property.InternalNodeState);
				}
			}
		}
	}
}
