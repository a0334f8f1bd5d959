using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// An undoable, view property. It is like an undoable property, except that there may be different values for
	/// different views.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	internal sealed class UndoableViewProperty<T> : UndoableNodeBase, IViewProperty {
		/// <summary>
		/// Initializes a new instance of the <see cref="UndoableViewProperty&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="initialValue">The initial value.</param>
		internal UndoableViewProperty(T initialValue, PropertyName propertyName)
			: base(propertyName) {
			UndoableNodeBaseInternals.ValidateElementType<T>();
			// Document nodes are rejected because this property holds plain values per view, not
			// owned children.
			if (typeof(DocumentNode).IsAssignableFrom(typeof(T))) {
				throw new InvalidOperationException("An undoable view property may not contain document nodes.");
			}
			// We construct the initial value into the new node state. This set of the value will
			// not be undoable.
			UndoableViewPropertyNodeState
				.SetValue(this, initialValue, null);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref = "UndoableViewProperty{T}" /> class.
		/// </summary>
		/// <param name = "info">The info.</param>
		/// <param name = "context">The context.</param>
		[Protected]
		internal UndoableViewProperty(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// Snapshot is tested first and returns early, so a snapshot stream never reaches the
			// clone/fragment or general branches. Each branch must read the same keys that
			// GetObjectData writes for the same context.
			if (context.IsSnapshotSerialization()) {
				Framework.ImmutableCollections.ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> documentViewKeyToValueInfoMultiplexor =
					(Framework.ImmutableCollections.ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>>)info.GetValue(
						"SnapshotValueInfoMultiplexor", typeof(Framework.ImmutableCollections.ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>>));
				((SnapshotUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState)
					.SetSnapshotValueInfoMultiplexor(documentViewKeyToValueInfoMultiplexor);
				return;
			}
			// Clone and fragment streams carry only one raw value, with no per-view map. Here it
			// becomes the value of the New node state.
			if (context.IsCloneSerialization() || context.IsFragmentSerialization()) {
				T serializedValue = (T)info.GetValue("Value", typeof(T));
				((NewUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState).RawSetValue(serializedValue);
				return;
			}
			// This is a fresh serialization/deserialization so make it possible to defer resolving cross-references
			int[] documentViewKeys = (int[])info.GetValue("DocumentViewKeys", typeof(int[]));
			// The general branch keeps the view keys and values as two parallel arrays. Index i of
			// one belongs to index i of the other, because GetObjectData fills both in a single
			// pass.
			T[] values = (T[])info.GetValue("Values", typeof(T[]));
			// The map is built in a post-deserialization callback rather than here. The node is
			// expected to be Detached only once deserialization has finished, and the callback
			// throws if it is in any other state.
			DeserializationContext.AddPostDeserializationCallback(context, delegate {
				if (InternalNodeState != InternalNodeState.Detached) {
					throw ExceptionHelper.InvalidOperation("Deserialize in state '{0}'", InternalNodeState);
				}
				Dictionary<int, T> valueMap = new Dictionary<int, T>();
				// This assumes both arrays have the same length. A repeated view key makes
				// Dictionary.Add throw.
				for (int i = 0; i < documentViewKeys.Length; ++i) {
					valueMap.Add(documentViewKeys[i], values[i]);
				}
				Framework.ImmutableCollections.ImmutableDictionary
					<int, T> valueMultiplexor = new Framework.ImmutableCollections.ImmutableDictionary<int, T>(valueMap);
				((DetachedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState)
					.SetValueMultiplexor(valueMultiplexor);
			});
		}

		public T Value {
			get { return UndoableViewPropertyNodeState.GetValue(); }
			set {
				// InternalNodeStateInvariants.MayBeModified is a bit mask. A state without that
				// bit is rejected before the old value is even read.
				if ((this.InternalNodeState & InternalNodeStateInvariants.MayBeModified) == 0) {
					throw FailEarlyHelper.InvalidStateError("modify", this);
				}
				T oldValue = UndoableViewPropertyNodeState.RawGetValue();
				// object.Equals handles null on either side. An equal assignment returns here, so
				// no command is executed and nothing lands in the undo history.
				if (object.Equals(oldValue, value)) {
					return;
				}
				// Note that EnqueuedToBeAttached is not accepted here. It is accepted only when
				// undo or redo changes the value in SetCommand.
				switch(this.InternalNodeState) {
					case InternalNodeState.Attached:
					case InternalNodeState.Shared: {
						// The view is resolved before the transaction starts. The command then
						// records that view's key id, so undo and redo act on the same view.
						DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
						// Attached and Shared nodes need an enclosing transaction for the command.
						// Configuring and Reconfiguring execute the command directly.
						NodeInternals.InternalTransaction(delegate {
							ExecuteSetCommand(value, oldValue, documentView);
						});
						break;
					}
					case InternalNodeState.Configuring: {
						DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
						ExecuteSetCommand(value, oldValue, documentView);
						break;
					}
					case InternalNodeState.Reconfiguring: {
						DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
						ExecuteSetCommand(value, oldValue, documentView);
						break;
					}
					// A null document view key means the value is not tied to a particular view,
					// and nothing here is undoable.
					case InternalNodeState.New:
						// An UndoableViewProperty can only be assigned to from NewPropertyState
						// through the constructor. This assignment will *NOT* be undoable.
						UndoableViewPropertyNodeState.SetValue(this, value, null);
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to assign to a node that is in state '{0}'.", this.InternalNodeState);
				}
			}
		}

		internal IUndoableViewPropertyNodeState<T> UndoableViewPropertyNodeState {
			get { return (IUndoableViewPropertyNodeState<T>)((INode)this).NodeState; }
		}
		
		/// <summary>
		/// Only Attached and Shared node states keep validity spans. Every other state throws.
		/// </summary>
		public void RestoreValiditySpan(DocumentViewKey documentViewKey, Snapshots.ValiditySpan validitySpan) {
			switch(this.InternalNodeState) {
				case InternalNodeState.Attached:
					((AttachedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState)
						.RestoreValiditySpan(documentViewKey, validitySpan);
					break;
				case InternalNodeState.Shared:
					((SharedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState)
						.RestoreValiditySpan(documentViewKey, validitySpan);
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to restore the validity span on a node in state {0}.", this.InternalNodeState);
			}
		}

		/// <summary>
		/// allViews is passed to the node state, which decides whether a change in any view counts
		/// or only one.
		/// </summary>
		internal override bool GetChangedCore(bool allViews) {
			switch(this.InternalNodeState) {
				case InternalNodeState.Attached:
					return ((AttachedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState).HasChanged(allViews);
				case InternalNodeState.Shared:
					return ((SharedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState).HasChanged(allViews);
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to check if a node in state {0} has changed.", this.InternalNodeState);
			}
		}

		[DoNotUseOutsideAssembly]
		internal override void ClearChangedFlagCore() {
			switch(this.InternalNodeState) {
				case InternalNodeState.Attached:
					((AttachedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState).ClearChangedFlag();
					break;
				case InternalNodeState.Shared:
					// A Shared node has no changed flag to clear, so this case deliberately does
					// nothing instead of throwing.
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Attempt to clear the changed flag when in state '{0}'", this.InternalNodeState);
			}
		}

		/// <summary>
		/// Only New and Detached states are created here. Other states are expected to be produced
		/// by transitions elsewhere.
		/// </summary>
		internal override NodeState CreateNodeState(InternalNodeState internalNodeState) {
			switch (internalNodeState) {
				case InternalNodeState.New:
					return new NewUndoableViewPropertyNodeState<T>();
				case InternalNodeState.Detached:
					return new DetachedUndoableViewPropertyNodeState<T>();
				default:
					throw new InvalidOperationException(Localization.FormatInvariant("Attempt to create node state for an undoable view property for internal node state '{0}'", internalNodeState));
			}
		}

		/// <summary>
		/// childCount is ignored because this node never has children, as ForEachChild also shows.
		/// </summary>
		internal override SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount) {
			return new SnapshotUndoableViewPropertyNodeState<T>(generation);
		}

		/// <summary>
		/// A view property has no child nodes, so there is nothing to visit.
		/// </summary>
		internal override void ForEachChild(Action<Node> action, bool includeFrozen) {
		}

		/// <summary>
		/// With allViews the result is a list of (view key id, value) entries, which
		/// SetPropertyStateCore casts back. Without it the result is only the value seen by the
		/// current view.
		/// </summary>
		internal override object GetPropertyStateCore(bool allViews) {
			if (allViews) {
				Framework.ImmutableCollections.ImmutableDictionary<int, T> documentViewKeyToValueMultiplexor = this.GetValueMultiplexor();
				List<UndoableViewPropertyStateEntry<T>> entries = new List<UndoableViewPropertyStateEntry<T>>();
				foreach (KeyValuePair<int, T> keyValue in documentViewKeyToValueMultiplexor) {
					entries.Add(new UndoableViewPropertyStateEntry<T>(keyValue.Key, keyValue.Value));
				}
				return entries;
			} else {
				return this.Value;
			}
		}

		internal override void SetPropertyStateCore(object state, bool allViews) {
			// The purpose of this is to set all views to the state they had at the generation specified by the state object.
			// We do this by assigning the value of each view to the value it had specified by the old state. It is only needed
			// for undo and redo that the state is applied to all views. (Just undoable properties need similar logic when
			// undoing and redoing.)
			if (allViews) {
				// The state must be the list produced by GetPropertyStateCore with allViews true.
				// Any other object fails this cast.
				List<UndoableViewPropertyStateEntry<T>> entries = (List<UndoableViewPropertyStateEntry<T>>)state;
				Dictionary<int, T> valueMap = new Dictionary<int, T>();
				foreach (var entry in entries) {
					valueMap.Add(entry.DocumentViewKeyId, entry.Value);
				}
				Framework.ImmutableCollections.ImmutableDictionary<int, T> documentViewKeyToValueMultiplexor = new Framework.ImmutableCollections.ImmutableDictionary<int, T>(valueMap);
				// Every live view is visited, including views that have no entry in the saved map.
				// Those views get whatever ViewPropertyMultiplexor.GetEntry returns for them.
				foreach (DocumentView documentView in SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.AllDocumentViews) {
					// The live document view manager contains document views with information about what generation each
					// has. We may therefore determine the value that it had at the desired generation:
					T valueAtTheDesiredGeneration = ViewPropertyMultiplexor.GetEntry(documentViewKeyToValueMultiplexor, documentView);
					// The value setter takes its view from the current document view.
					// DocumentView.Use makes this view current, so each assignment goes to its own
					// view. Assigning the value that is already there records nothing.
					DocumentView.Use(documentView, delegate {
						// We temporarly swtiches to the value to the value of a certain view, using the magic of DocumentView.Use().
						this.Value = valueAtTheDesiredGeneration;
					});
				}
			} else {
				// Without allViews, the state is the bare value and it goes through the normal
				// setter for the current view.
				this.Value = (T)state;
			}
		}

		/// <summary>
		/// The base data is written first. The constructor's base(info, context) reads it before
		/// this class reads its own keys.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			if (context.IsSnapshotSerialization()) {
				// Let each view have its own entry map key to snapshot property values for snapshot serialization can 
				// work correctly.
				switch (InternalNodeState) {
					case InternalNodeState.Attached:
						Framework.ImmutableCollections.ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> documentViewKeyToSnapshotValueInfoMultiplexor =
							((AttachedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState).ViewPropertyState.GetSnapshotValueInfoMultiplexor();
						info.AddValue("SnapshotValueInfoMultiplexor", documentViewKeyToSnapshotValueInfoMultiplexor);
						break;
					case InternalNodeState.Shared:
						Framework.ImmutableCollections.ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> snapshotValueInfoMultiplexor =
							((SharedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState).GetSnapshotValueInfoMultiplexor();
						info.AddValue("SnapshotValueInfoMultiplexor", snapshotValueInfoMultiplexor);
						break;
					default:
						throw FailEarlyHelper.InvalidStateError("get snapshot value multiplexor", this);
				}
			} else if (context.IsCloneSerialization() || context.IsFragmentSerialization()) {
				// Serialize current value
				T value = this.UndoableViewPropertyNodeState.RawGetValue();
				info.AddValue("Value", value);
			} else {
				// General serialization (assumed to be within a tree)
				Framework.ImmutableCollections.ImmutableDictionary<int, T> documentViewKeyToValueMultiplexor = this.GetValueMultiplexor();
				// For example, views with key ids 3 and 7 are written as DocumentViewKeys [3, 7]
				// and Values [v3, v7]. An empty map writes two empty arrays.
				int entryCount = documentViewKeyToValueMultiplexor.Count;
				int[] documentViewKeys = new int[entryCount];
				T[] values = new T[entryCount];
				int entryIndex = 0;
				foreach (KeyValuePair<int, T> keyValue in documentViewKeyToValueMultiplexor) {
					documentViewKeys[entryIndex] = keyValue.Key;
					values[entryIndex] = keyValue.Value;
					++entryIndex;
				}
				info.AddValue("DocumentViewKeys", documentViewKeys);
				info.AddValue("Values", values);
			}
		}

		/// <summary>
		/// Only Detached, Attached and Shared states have a value map. Any other state fails early.
		/// </summary>
		private Framework.ImmutableCollections.ImmutableDictionary<int, T> GetValueMultiplexor() {
			switch (this.InternalNodeState) {
				case InternalNodeState.Detached:
					return ((DetachedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState)
						.GetValueMultiplexor();
				case InternalNodeState.Attached:
					return ((AttachedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState)
						.GetValueMultiplexor();
				case InternalNodeState.Shared:
					return ((SharedUndoableViewPropertyNodeState<T>)UndoableViewPropertyNodeState)
						.GetValueMultiplexor();
				default:
					throw FailEarlyHelper.InvalidStateError("get value multiplexor", this);
			}
		}

		private void ExecuteSetCommand(T value, T oldValue, DocumentView documentView) {
			DocumentViewKey documentViewKey = documentView.DocumentViewKey;
			NodeInternals.ExecuteCommand(new SetCommand(this, value, oldValue, documentViewKey.Id));
		}

		[Serializable, DoNotUseOutsideAssembly]
		internal class SetCommand : UndoableCommandBase {
			/// <summary>
			/// Only the key id is stored, not the DocumentViewKey. Every execute, undo and redo
			/// looks the key up again through the live document view manager.
			/// </summary>
			private readonly int documentViewKeyId;
			private readonly T oldValue;
			private readonly UndoableViewProperty<T> property;
			private readonly T value;

			public SetCommand(UndoableViewProperty<T> property, T value, T oldValue, int documentViewKeyId) {
				this.property = property;
				this.value = value;
				this.oldValue = oldValue;
				this.documentViewKeyId = documentViewKeyId;
			}

			public override string DisplayName {
				get { return "Set the value of a property"; }
			}

			public override string Name {
				get { return GetType().FullName; }
			}

			public override void Execute() {
				// The key is resolved at execution time, so it reflects the live manager as it is
				// when the command runs.
				DocumentViewKey documentViewKey = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewKey(this.documentViewKeyId);
				property.UndoableViewPropertyNodeState.SetValue(property, value, documentViewKey);
			}

			public override ChangedProperty GetChangedProperty() {
				DocumentViewKey documentViewKey = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewKey(this.documentViewKeyId);
				// The owner is cast to DocumentNode, so this command expects the property to be
				// owned by a document node.
				return new ChangedProperty((DocumentNode)this.property.NodeInternals.Owner, property.UndoableNodeBaseInternals.PropertyName, documentViewKey, null);
			}

			public override void Reexecute(RestoreContext restoreContext) {
				ChangeTargetValueDuringUndoRedo(this.value);
			}

			public override void Unexecute(RestoreContext restoreContext) {
				ChangeTargetValueDuringUndoRedo(this.oldValue);
			}

			/// <summary>
			/// Undo and redo write straight to the node state for the recorded view. They skip the
			/// setter's equality check and do not create a new command.
			/// </summary>
			private void ChangeTargetValueDuringUndoRedo(T valueToChangeTo) {
				DocumentViewKey documentViewKey = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewKey(this.documentViewKeyId);
				switch(property.InternalNodeState) {
					case InternalNodeState.Attached:
					// During undo and redo, a node waiting to be attached may still receive its
					// value.
					case InternalNodeState.EnqueuedToBeAttached:
					case InternalNodeState.Shared:
						property.UndoableViewPropertyNodeState.SetValue(property, valueToChangeTo, documentViewKey);
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Attempt to change the value of an undoable during undo/redo that is in state '{0}'", property.InternalNodeState);
				}
			}
		}
	}

	/// <summary>
	/// Multiplexor class for undoable view properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class UndoableViewPropertyMultiplexor {

		/// <summary>
		/// Sets the value of the property under the session overrides for the scenario of this property.
		/// </summary>
		/// <param name="valueMultiplexor"> The value multiplexor, an immutable dictionary which maps each document view key id to the value that the property has for that document view. </param>
		/// <param name="property"> The property. </param>
		/// <param name="documentViewKey"> The document view key for the property set under the current scenario. </param>
		/// <param name="rootChanged"> 
		/// If this argument is true then changes to the node will be treated as changes to the root 
		/// document node of the currently active document model. 
		/// </param>
		public static Framework.ImmutableCollections.ImmutableDictionary<int, ViewPropertyValueInfo<T>> SetValue<T>(Framework.ImmutableCollections.ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, UndoableViewProperty<T> property, T value, DocumentViewKey documentViewKey, ref bool rootChanged) {
			// The two empty delegates mean there are no extra actions on either side of the
			// change. Only the value map and rootChanged are updated.
			return ViewPropertyMultiplexor.SetValue(valueMultiplexor, property, delegate { }, delegate { }, value, documentViewKey, ref rootChanged);
		}

		/// <summary>
		/// Creates the snapshot value info multiplexor.
		/// </summary>
		/// <param name="valueInfoMultiplexor">The value info multiplexor.</param>
		public static Framework.ImmutableCollections.ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> CreateSnapshotValueInfoMultiplexor<T>(Framework.ImmutableCollections.ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor) {
			// Each per-view value info is converted into its snapshot form. The view key ids are
			// kept unchanged, so snapshot deserialization can map values back to views.
			Dictionary<int, SnapshotViewPropertyValueInfo<T>> snapshotValueInfoMultiplexorMap = new Dictionary<int, SnapshotViewPropertyValueInfo<T>>();
			foreach (KeyValuePair<int, ViewPropertyValueInfo<T>> keyValue in valueInfoMultiplexor) {
				int id = keyValue.Key;
				snapshotValueInfoMultiplexorMap.Add(id, SnapshotViewPropertyValueInfo<T>.CreateFromValueInfo(keyValue.Value));
			}
			return new Framework.ImmutableCollections.ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>>(snapshotValueInfoMultiplexorMap);
		}
	}

	/// <summary>
	/// Represents an entry into state of the undoable view property, what value each view has and what their document view key is.
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly]
	internal class UndoableViewPropertyStateEntry<T> : ISerializable {
		private readonly int documentViewKeyId;
		private readonly T value;

		public UndoableViewPropertyStateEntry(int documentViewKeyId, T value) {
			this.documentViewKeyId = documentViewKeyId;
			this.value = value;
		}

		internal UndoableViewPropertyStateEntry(SerializationInfo info, StreamingContext context) {
			this.documentViewKeyId = info.GetInt32("DocumentViewKeyId");
			this.value = (T)info.GetValue("Value", typeof(T));
		}
		
		public int DocumentViewKeyId {
			get { return documentViewKeyId; }
		}

		public T Value {
			get { return value; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("DocumentViewKeyId", this.documentViewKeyId);
			info.AddValue("Value", this.value);
		}
	}

	/// <summary>
	/// Used for optimizing memory-utilization during serialization for document models with zombies.
	/// The idea is that all zombies will have a holder of some kind, but only a few of those will need to be serialized.
	/// So we serialize the value and re-initialize the holder on deserialization.
	/// </summary>
	/// <typeparam name="TNode">The type of the value object that is zombified.</typeparam>
	[Serializable, PersistenceVersion(3, 0), DoNotUseOutsideAssembly]
	internal class PersistedZombieCrossReference<TNode> : ISerializable {
		private readonly TNode value;

		private readonly IZombieHolder zombieHolder;

		public PersistedZombieCrossReference(TNode value, IZombieHolder zombieHolder) {
			this.value = value;
			this.zombieHolder = zombieHolder;
		}

		public TNode Value {
			get { return this.value; }
		}

		public IZombieHolder ZombieHolder {
			get { return this.zombieHolder; }
		}

		private PersistedZombieCrossReference(SerializationInfo info, StreamingContext context) {
			value = (TNode)info.GetValue("Value", typeof(TNode));
			zombieHolder = (IZombieHolder)info.GetValue("ZombieHolder", typeof(IZombieHolder));
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			// Both fields are wrapped in NonOwningReference. The stream therefore refers to the
			// value and the holder without serializing them as owned by this object, and the
			// constructor reads them back under the same names.
			info.AddValue("Value", new NonOwningReference(value, typeof(TNode)));
			info.AddValue("ZombieHolder", new NonOwningReference(zombieHolder, typeof (IZombieHolder)));
		}
	}
}
