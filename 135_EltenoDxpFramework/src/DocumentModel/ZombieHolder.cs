/*
 * A document node that keeps a zombie value together with two kinds of link. It holds backward
 * pointers from the cross references that point at it, and a key-indexed set of nested holders
 * that it owns. RestoreReferences tells each referring cross reference that a matching node was
 * attached, and the connect and disconnect methods point those references at this holder or at
 * null. When nothing refers to a holder and it owns nothing, RemoveFromOwnerIfNotReferenced
 * removes it through an undoable command and repeats the test on its owner. Nested holders are
 * serialized as an array and re-added on load so that their node states follow this holder's.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
	[DoNotUseOutsideAssembly]
	[Serializable]
	[PersistenceVersion(3, 0)]
	internal abstract class ZombieHolder<TNode, TZombie> : Node, IZombieHolder, IZombieHolderOwner
	{
		#region Semi persistent data
		private readonly TZombie zombie;
		#endregion 

		#region Members
		/// <summary>
		/// This list is never written by GetObjectData, so after deserialization it starts empty
		/// and has to be refilled through AddBackwardsPointerToCrossReference.
		/// </summary>
		private IList<IUndoableZombieCrossReference<TNode, TZombie>> crossReferencesThatReferenceMe;

		/// <summary>
		/// Contains a collection of backwards pointers to nested zombie holders that need this holder in
		/// either their cross references or in one of their nested zombie holders.
		/// 
		/// The zombie holder whose zombie this holder need may have moved into a position where it is
		/// responsible for removing this zombie holder. The direction of ownership will then be
		/// reversed like this:
		/// 	A ---> B    =>    A <-- B
		/// 
		/// To preserve the this holders cross references the relationship has to be preserved:
		/// 	A ---> B    =>    A <-- B    =>    A --> B    =>    A <--> B
		/// 
		/// The actual change of ownership is defered until after the execution of a command, so a question
		/// is whether this backwards pointer is needed at all. The reason for it is that if one of the zombie
		/// holders in this collection is removed it is no longer needed in order to accomplish the bidirectional
		/// relationship. 
		/// </summary>
		private IDictionary<object, IZombieHolder> nestedZombies;
		#endregion Members

		/// <summary>
		/// The key under which an owner stores this holder in its NestedZombies.
		/// </summary>
		public abstract object GetKey();

		private IDictionary<object, IZombieHolder> NestedZombies {
			get { return nestedZombies; }
		}

		protected ZombieHolder(TZombie zombie) {
			this.zombie = zombie;
			this.crossReferencesThatReferenceMe = new List<IUndoableZombieCrossReference<TNode, TZombie>>();
			this.nestedZombies = new Dictionary<object, IZombieHolder>();
		}

		protected ZombieHolder(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			crossReferencesThatReferenceMe = new List<IUndoableZombieCrossReference<TNode, TZombie>>();

			zombie = (TZombie)info.GetValue("Zombie", typeof(TZombie));

			nestedZombies = new Dictionary<object, IZombieHolder>();
			// Clone serialization gets the nested holders at once through an explicitly clonable
			// wrapper. Ordinary deserialization defers re-adding them to a post-deserialization
			// callback, because AddOwnedZombieHolder reads their keys and node internals, which
			// need fully restored objects.
			if (context.IsCloneSerialization()) {
				var clonedArray = (ExplicitlyClonableArray<IZombieHolder>) info.GetValue("NestedZombies", typeof(ExplicitlyClonableArray<IZombieHolder>));
				PerformPostDeserializationInitialization(clonedArray.Array);
			} else {
				var deserializedNestedZombies = (IZombieHolder[])info.GetValue("NestedZombies", typeof(IZombieHolder[]));

				DeserializationContext.AddPostDeserializationCallback(context, () => PerformPostDeserializationInitialization(deserializedNestedZombies));
			}
		}

		private void PerformPostDeserializationInitialization(IZombieHolder[] nestedZombies) {
			// A null array is what GetObjectData writes when there were no nested holders, so null
			// means none.
			if (nestedZombies != null) {
				foreach (var nestedZombieHolder in nestedZombies) {
					AddOwnedZombieHolder(nestedZombieHolder);
				}
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			info.AddValue("Zombie", zombie, typeof (TZombie));

			// Left null when there are no nested holders, which matches the null check in
			// PerformPostDeserializationInitialization.
			IZombieHolder[] nestedZombieHolders = null;
			if (NestedZombies.Count > 0) {
				nestedZombieHolders = new IZombieHolder[NestedZombies.Count];
				int count = 0;
				foreach (var nestedZombie in NestedZombies.Values) {
					nestedZombieHolders[count] = nestedZombie;
					count++;
				}
			}

			if (context.IsCloneSerialization()) {
				info.AddValue("NestedZombies", new ExplicitlyClonableArray<IZombieHolder>(nestedZombieHolders));
			} else {
				info.AddValue("NestedZombies", nestedZombieHolders, typeof(IZombieHolder[]));
			}
		}


		public TZombie Zombie {
			get { return zombie; }
		}

		public void RestoreReferences(TNode item) {
			// Iterates a snapshot, so cross references that change this holder's pointer list
			// during their callback do not break the loop.
			var arrayOfCrossReferencesThatReferenceMe = new List<IUndoableZombieCrossReference<TNode, TZombie>>(crossReferencesThatReferenceMe);
			foreach (var crossReference in arrayOfCrossReferencesThatReferenceMe) {
				crossReference.ReactToAttachOfMatchingNode(item);
			}
		}
	
		public void AddBackwardsPointerToCrossReference(IUndoableZombieCrossReference<TNode, TZombie> crossReference) {
			// Duplicates are kept. Each add needs its own matching remove, since List.Remove drops
			// only one occurrence.
			crossReferencesThatReferenceMe.Add(crossReference);
		}

		public void RemoveBackwardsPointerToCrossReference(IUndoableZombieCrossReference<TNode, TZombie> crossReference) {
			crossReferencesThatReferenceMe.Remove(crossReference);
		}

		public IZombieHolder[] GetNestedZombies() {
			// Callers must check HasNestedZombies first. An empty holder throws here instead of
			// returning an empty array.
			if (NestedZombies.Count == 0) {
				throw ExceptionHelper.InvalidOperation("Attempt to get zombies on a holder that doesn't hold any zombies.");
			}
			var nestedZombies = new IZombieHolder[NestedZombies.Count];
			int count = 0;
			foreach (var nestedZombie in NestedZombies.Values) {
				nestedZombies[count] = nestedZombie;
				count++;
			}
			return nestedZombies;
		}

		public bool HasNestedZombies() {
			return NestedZombies.Count > 0;
		}
	
		public void RemoveFromOwnerIfNotReferenced() {
			// Only a holder with no referring cross references and no nested holders is removed.
			// If it is already owned by a RemoveZombieHolderFromOwnerCommand, it has already been
			// removed and the call stops.
			if (crossReferencesThatReferenceMe.Count == 0 && !HasNestedZombies()) {
				var command = NodeInternals.Owner as RemoveZombieHolderFromOwnerCommand;
				if (command != null) {
					return;
				}
				IZombieHolderOwner zombieHolderOwner = NodeInternals.Owner as IZombieHolderOwner;
				if (zombieHolderOwner == null) {
					throw ExceptionHelper.InvalidOperation("Attempt to remove a zombie holder without valid owner.");
				}

				// The removal executes as a command on the nearest UndoableNode ancestor, so
				// undoing it puts the holder back into its owner.
				NodeInternals.GetAncestor<UndoableNode>().NodeInternals.ExecuteCommand(new RemoveZombieHolderFromOwnerCommand(zombieHolderOwner, this));

				// Removal may leave the owner unreferenced and empty, so the test climbs. For
				// example, if A owns B and B owns C, removing C empties B; B is then removed and A
				// is tested in turn.
				var zombieHolder = zombieHolderOwner as IZombieHolder;
				if (zombieHolder != null) {
					zombieHolder.RemoveFromOwnerIfNotReferenced();
				}
			}
		}

		public void AddOwnedZombieHolder(IZombieHolder zombieHolder) {
			var node = (Node) zombieHolder;
			// The nested holder gets a fresh node state that mirrors this holder's, with this
			// holder as owner, so it enters the same lifecycle stage. Any other state throws
			// before the dictionary is touched.
			switch (InternalNodeState) {
			case InternalNodeState.New:
				node.NodeInternals.NodeState = new NewNodeState();
				node.NodeInternals.NodeState.AddOwner(this);
				break;
			case InternalNodeState.Configuring:
				node.NodeInternals.NodeState = new ConfiguringNodeState(this);
				break;
			case InternalNodeState.Attached:
				node.NodeInternals.NodeState = new AttachedNodeState((IDocumentNodeOwner)this);
				break;
			case InternalNodeState.EnqueuedToBeAttached:
				node.NodeInternals.NodeState = new EnqueuedToBeAttachedNodeState(this);
				break;
			case InternalNodeState.Detached:
				node.NodeInternals.NodeState = new DetachedNodeState(this);
				break;
			default:
				throw ExceptionHelper.InvalidOperation("Attempt to add a zombie holder to a collection in an invalid node state: '{0}'.", InternalNodeState);
			}

			// Dictionary.Add throws on a duplicate key, but only after the node state above has
			// already been replaced.
			NestedZombies.Add(zombieHolder.GetKey(), zombieHolder);
		}
		
		public void RemoveOwnedZombieHolder(IZombieHolder zombieHolder) {
			var zombieHolderKey = zombieHolder.GetKey();
			// Removing a holder that is not registered under its key throws. Otherwise the owner
			// link is dropped before the dictionary entry.
			if (NestedZombies.ContainsKey(zombieHolderKey)) {
				((Node) zombieHolder).NodeInternals.RemoveOwner(this);
				NestedZombies.Remove(zombieHolderKey);
			} else {
				throw ExceptionHelper.InvalidOperation("Attempt to remove a zombie holder not owned by this zombie holder");
			}
		}
	
		public void ConnectZombieHolderOfCrossReferencesThatReferenceMe() {
			// Points every referring cross reference at this holder. The disconnect counterpart
			// below sets them all to null.
			foreach (IUndoableZombieCrossReference<TNode, TZombie> crossReference in crossReferencesThatReferenceMe) {
				crossReference.SetZombieHolder(this);
			}
		}

		public void DisconnectZombieHolderOfCrossReferencesThatReferenceMe() {
			foreach (IUndoableZombieCrossReference<TNode, TZombie> crossReference in crossReferencesThatReferenceMe) {
				crossReference.SetZombieHolder(null);
			}
		}
		#region Node Overrides
		internal override void ForEachChild(Action<Node> action, bool includeFrozen) {
			// Only nested holders count as children. Cross references are not visited, and
			// includeFrozen does not change the result.
			foreach (IZombieHolder node in NestedZombies.Values) {
				action.Invoke((Node) node);
			}
		}

		internal override SnapshotMultiplexor CreateSnapshotMultiplexor() {
			return null;
		}
		#endregion

		#region IShareable<Node> Members

	    internal override void ShareNode(SharedComponentFactory sharedComponentFactory) {
			base.ShareNode(sharedComponentFactory);

	        // Sharing swaps in shared collection wrappers. UnshareNode copies the contents back
	        // into plain List and Dictionary instances.
	        crossReferencesThatReferenceMe = new SharedList<IUndoableZombieCrossReference<TNode, TZombie>>(crossReferencesThatReferenceMe, sharedComponentFactory);
			nestedZombies = new SharedDictionary<object, IZombieHolder>(nestedZombies);
		}
        internal override void UnshareNode(SharedComponentFactory sharedComponentFactory) {
            base.UnshareNode(sharedComponentFactory);

            crossReferencesThatReferenceMe = new List<IUndoableZombieCrossReference<TNode, TZombie>>(crossReferencesThatReferenceMe);
            nestedZombies = new Dictionary<object, IZombieHolder>(nestedZombies);
        }
		#endregion IShareable<Node> Members

		/// <summary>
		/// Undoable removal of a nested holder from its owner. While the command is executed it
		/// owns the removed holder itself, which is how RemoveFromOwnerIfNotReferenced detects a
		/// holder that was already removed.
		/// </summary>
		[Serializable]
		private class RemoveZombieHolderFromOwnerCommand : UndoableCommandBase, IDocumentNodeOwner {
			private IZombieHolderOwner owner;
			private IZombieHolder nestedZombieHolder;

			public RemoveZombieHolderFromOwnerCommand(IZombieHolderOwner owner, IZombieHolder nestedZombieHolder) {
				this.owner = owner;
				this.nestedZombieHolder = nestedZombieHolder;
			}

			public override string DisplayName {
				get { return string.Empty; }
			}

			public override ChangedProperty GetChangedProperty() {
				return null;
			}

			public override void ForEachOwnedNode(Action<Node> action) {
				Node node = (Node)nestedZombieHolder;
				// Reports the holder only while this command owns it, that is, between Execute and
				// Unexecute.
				if (node.NodeInternals.Owner == this) {
					action.Invoke(node);
				}
			}

			public override void Execute() {
				// The owner link is removed before the command adds itself as owner. Reexecute
				// repeats this same sequence.
				owner.RemoveOwnedZombieHolder(nestedZombieHolder);
				((Node)nestedZombieHolder).NodeInternals.AddOwner(this);
			}

			public override void Unexecute() {
				// Undo first releases the command's ownership. AddOwnedZombieHolder then rebuilds
				// the holder's node state from the owner's current state.
				ReleaseOwnerShip();
				owner.AddOwnedZombieHolder(nestedZombieHolder);
			}

			public override void Reexecute() {
				Execute();
			}

			public CommandHistory GetCommandHistory() {
				return null;
			}

			public int Generation {
				get { throw ExceptionHelper.InvalidOperation("Attempt to get generation owned by command."); }
			}

			public IDocumentNodeOwner Owner {
				get { return null; }
			}

			public object GetService(Type serviceType) {
				return null;
			}

			protected void ReleaseOwnerShip() {
				var node = (Node)nestedZombieHolder;
				IDocumentNodeOwner nodeOwner = node.NodeInternals.Owner;
				if (nodeOwner != null) {
					// Having no owner is accepted, but an owner other than this command is treated
					// as inconsistent and throws.
					if (nodeOwner == this) {
						node.NodeInternals.RemoveOwner(this);
					} else {
						throw ExceptionHelper.InvalidOperation("Inconsitent ownership of zombie holder.");
					}
				}
			}
		}
	}
}
