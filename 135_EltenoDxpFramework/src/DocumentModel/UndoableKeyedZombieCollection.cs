/*
 * Keeps an undoable keyed collection of document nodes together with a dictionary of zombie
 * holders, keyed the same way as the nodes, that stand in for nodes once they leave the collection
 * while other nodes still cross-reference them. CreateZombieReferences computes a zombie for a
 * leaving node, hands it to each cross-reference to that node, and records the holder through an
 * undoable AddCommand. RestoreMatchingZombieReferences finds a holder by the returning node's key,
 * restores the references, and gives the caller a RemoveCommand to run. Single holders enter and
 * leave the dictionary only through AddZombie and RemoveZombie, which also reset the holder's node
 * state. Holders move to and from an ancestor's holder by undoable commands, are written out for
 * clone and undo/redo serialization and for persistence, and the dictionary becomes a
 * SharedDictionary while the node is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// An undoable and keyed collection of document nodes that can be zombiefied.
    /// </summary>
    /// <typeparam name="TKey">The key.</typeparam>
    /// <typeparam name="TNode">The type of nodes in the collection.</typeparam>
    /// <typeparam name="TZombie">The type of zombies.</typeparam>
    /// <remarks>
    /// <para>
    /// <typeparamref name="TZombie"/> should be immutable.</para>
    /// </remarks>
    [Serializable]
    internal sealed class UndoableKeyedZombieCollection<TKey, TNode, TZombie> : UndoableKeyedCollection<TKey, TNode>, IUndoableZombieCollection, IZombieHolderOwner
        where TNode : DocumentNode
    {
        /// <summary>
        /// Computes a zombie.
        /// </summary>
        /// <param name="node">The node that gets zombiefied.</param>
        /// <returns>The zombiefied node.</returns>
        public delegate TZombie ZombieComputer(TNode node);

        /// <summary>
        /// Reads pass the field to GetNodeStructureSessionOverride, which decides what is returned.
        /// A set stores into the field only when SetNodeStructureSessionOverride returns false.
        /// Code that works with the current holders goes through this property; only the
        /// constructors and the sharing methods touch the field directly.
        /// </summary>
        private IDictionary<TKey, KeyedZombieHolder<TKey, TNode, TZombie>> Zombies
        {
            get
            {
                return this.GetNodeStructureSessionOverride(zombies);
            }
            set
            {
                if (!this.SetNodeStructureSessionOverride(value))
                {
                    zombies = value;
                }
            }
        }

        /// <summary>
        /// Returns true when the holder was stored and false when its key is already present, in
        /// which case the existing holder stays. The transfer commands use the false result to find
        /// lost zombies. The node state is replaced before the key check, so even a rejected holder
        /// ends up with a state tied to this collection. For example, a collection in Attached or
        /// Shared state gives the holder an AttachedNodeState owned by this collection.
        /// </summary>
        private bool AddZombie(KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder)
        {
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                    // For a New collection the state takes no owner argument, so ownership is
                    // added by a separate call.
                    keyedZombieHolder.NodeInternals.NodeState = new NewNodeState();
                    keyedZombieHolder.NodeInternals.NodeState.AddOwner(this);
                    break;
                case InternalNodeState.Configuring:
                    keyedZombieHolder.NodeInternals.NodeState = new ConfiguringNodeState(this);
                    break;
                case InternalNodeState.Attached:
                case InternalNodeState.Shared:
                    keyedZombieHolder.NodeInternals.NodeState = new AttachedNodeState(this);
                    break;
                case InternalNodeState.EnqueuedToBeAttached:
                    keyedZombieHolder.NodeInternals.NodeState = new EnqueuedToBeAttachedNodeState(this);
                    break;
                case InternalNodeState.Detached:
                    keyedZombieHolder.NodeInternals.NodeState = new DetachedNodeState(this);
                    break;
                default:
                    // Any state not listed here throws before the dictionary is touched.
                    throw ExceptionHelper.InvalidOperation("Attempt to add a zombie holder to a collection in an invalid node state: '{0}'.", this.InternalNodeState);
            }
            if (this.Zombies.ContainsKey(keyedZombieHolder.Key))
            {
                return false;
            }
            else
            {
                this.Zombies.Add(keyedZombieHolder.Key, keyedZombieHolder);
                return true;
            }
        }

        /// <summary>
        /// Attached and Shared holders update the performance counters for leaving those states.
        /// Every holder then becomes detached with no owner. The entry is removed by the holder's
        /// key, so whatever holder is stored under that key is dropped.
        /// </summary>
        private void RemoveZombie(KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder)
        {
            switch (keyedZombieHolder.InternalNodeState)
            {
                case InternalNodeState.Attached:
                    CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
                    break;
                case InternalNodeState.Shared:
                    CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
                    break;
            }
            keyedZombieHolder.NodeInternals.NodeState = new DetachedNodeState(null);
            this.Zombies.Remove(keyedZombieHolder.Key);
        }

        private bool TryGetZombie(TKey key, out KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder)
        {
            return this.Zombies.TryGetValue(key, out keyedZombieHolder);
        }

        #region Persistence.
        /// <summary>
        /// Snapshots the nodes and copies the holders into an array in dictionary enumeration
        /// order. PerformPostDeserializationInitialization reads the same shape back.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal PersistedZombieCollection<TNode> GetPersistedZombieCollection()
        {
            var nodes = this.ToArray();
            var zombies = new IZombieHolder[this.Zombies.Count];
            var i = 0;
            foreach (var zombieHolder in this.Zombies.Values)
            {
                zombies[i] = zombieHolder;
                i++;
            }
            return new PersistedZombieCollection<TNode>(nodes, zombies);
        }
        #endregion

        #region UndoableNodeBase members.

        /// <summary>
        /// Replaces the delegate that CreateZombieReferences calls. The serialization constructor
        /// does not set this field, so a collection built that way has no computer until this is
        /// called.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void SetZombieComputer(ZombieComputer zombieComputer)
        {
            this.zombieComputer = zombieComputer;
        }

        /// <summary>
        /// Holders are visited after the base children, so tree walks reach zombies as well as live
        /// nodes. The includeFrozen flag is passed only to the base walk and is not applied to
        /// holders.
        /// </summary>
        internal override void ForEachChild(Action<Node> action, bool includeFrozen)
        {
            base.ForEachChild(action, includeFrozen);
            foreach (var zombieHolder in this.Zombies.Values)
            {
                action((Node)zombieHolder);
            }
        }

        #endregion

        #region Standard Constructor

        /// <summary>
        /// Fails early unless TZombie passes the element-type validation and FailEarlyHelper finds
        /// it immutable. The holder dictionary starts empty with capacity zero.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal UndoableKeyedZombieCollection(PropertyName propertyName, PropertyName keyPropertyName, ZombieComputer zombieComputer)
            : base(propertyName, keyPropertyName)
        {
            ((IUndoableNodeBase)this.UndoableNodeInternals).ValidateElementType<TZombie>();
            string message = FailEarlyHelper.GetErrorMessageIfNotImmutable(typeof(TZombie), FailEarlyHelper.ValueAccessContext.ValueIsCopiedOnAccess);
            if (message != null)
            {
                throw ExceptionHelper.Argument("The TZombie type in an UndoableKeyedZombieCollection must be immutable. {0}", message);
            }
            this.zombieComputer = zombieComputer;
            this.zombies = new Dictionary<TKey, KeyedZombieHolder<TKey, TNode, TZombie>>(0);
        }

        [DoNotUseOutsideAssembly]
        internal void PerformPostDeserializationInitialization(PersistedZombieCollection<TNode> persistedZombieCollection)
        {
            // A null Nodes or Zombies array is skipped rather than treated as an error.
            if (persistedZombieCollection.Nodes != null)
            {
                this.PerformPostDeserializationInitialization(persistedZombieCollection.Nodes);
            }
            if (persistedZombieCollection.Zombies != null)
            {
                // Each entry is cast to KeyedZombieHolder, so a holder of another type throws. The
                // result of AddZombie is ignored, so a holder with a duplicate key is dropped
                // silently, although its node state is still replaced.
                foreach (KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder in persistedZombieCollection.Zombies)
                {
                    this.AddZombie(keyedZombieHolder);
                }
            }
        }
        #endregion

        #region Serialization Constructor.
        private UndoableKeyedZombieCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Holders come back only for clone and undo/redo contexts, matching what GetObjectData
            // writes. In any other context the dictionary starts empty, and holders are supplied
            // later through PerformPostDeserializationInitialization.
            if (context.IsCloneSerialization() || context.IsUndoRedoSerialization())
            {
                var arrayToDeserialize = (ExplicitlyClonableArray<KeyedZombieHolder<TKey, TNode, TZombie>>)info.GetValue("Zombies", typeof(ExplicitlyClonableArray<KeyedZombieHolder<TKey, TNode, TZombie>>));
                this.zombies = new Dictionary<TKey, KeyedZombieHolder<TKey, TNode, TZombie>>();
                if (arrayToDeserialize != null)
                {
                    foreach (KeyedZombieHolder<TKey, TNode, TZombie> holder in arrayToDeserialize.Array)
                    {
                        // The base constructor has already run, so AddZombie derives each holder's
                        // state from the restored collection state.
                        this.AddZombie(holder);
                    }
                }
            }
            else
            {
                this.zombies = new Dictionary<TKey, KeyedZombieHolder<TKey, TNode, TZombie>>(0);
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The Zombies entry is written only in clone and undo/redo contexts. The holders are
            // copied into an array and wrapped in ExplicitlyClonableArray, which is the type the
            // serialization constructor reads back.
            if (context.IsCloneSerialization() || context.IsUndoRedoSerialization())
            {
                var array = new KeyedZombieHolder<TKey, TNode, TZombie>[this.Zombies.Count];
                var i = 0;
                foreach (var zombieHolder in this.Zombies.Values)
                {
                    array[i] = zombieHolder;
                    i++;
                }
                var arrayToSerialize = new ExplicitlyClonableArray<KeyedZombieHolder<TKey, TNode, TZombie>>(array);
                info.AddValue("Zombies", arrayToSerialize);
            }
        }
        #endregion

        #region Zombie Holder Owner members.

        /// <summary>
        /// Holds the holders by key. It is a plain Dictionary normally and a SharedDictionary while
        /// the node is shared.
        /// </summary>
        private IDictionary<TKey, KeyedZombieHolder<TKey, TNode, TZombie>> zombies;
        /// <summary>
        /// Computes the zombie for a node when CreateZombieReferences builds a holder.
        /// </summary>
        private ZombieComputer zombieComputer;

        /// <summary>
        /// Abstract base class for commands that handle zombies.
        /// </summary>
        [Serializable]
        private abstract class CommandBase : UndoableCommandBase, IDocumentNodeOwner, IServiceProvider
        {
            /// <summary>
            /// While a holder is outside the collection because of an undo or a removal, the
            /// command registers itself as the holder's owner. The ownership checks below depend on
            /// that.
            /// </summary>
            public CommandBase(UndoableKeyedZombieCollection<TKey, TNode, TZombie> target, KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder)
            {
                this.target = target;
                this.keyedZombieHolder = keyedZombieHolder;
            }

            public override string DisplayName
            {
                get
                {
                    return string.Empty;
                }
            }

            public override void Reexecute()
            {
                this.Execute();
            }

            public override ChangedProperty GetChangedProperty()
            {
                return null;
            }

            /// <summary>
            /// Reports the holder only while this command is its owner, so a holder that sits in
            /// the collection is not also treated as owned by the command.
            /// </summary>
            public override void ForEachOwnedNode(Action<Node> action)
            {
                if (object.ReferenceEquals(this.keyedZombieHolder.NodeInternals.Owner, this))
                {
                    action(this.keyedZombieHolder);
                }
            }

            public CommandHistory GetCommandHistory()
            {
                return null;
            }

            public int Generation
            {
                get
                {
                    // A command never provides a generation; any read throws.
                    throw ExceptionHelper.InvalidOperation("Attempt to get generation owned by command.");
                }
            }

            public IDocumentNodeOwner Owner
            {
                get
                {
                    return null;
                }
            }

            public object GetService(Type serviceType)
            {
                return null;
            }

            /// <summary>
            /// With no owner this does nothing. If the command owns the holder, that ownership is
            /// removed. Any other owner means the holder was claimed elsewhere, and the method
            /// throws.
            /// </summary>
            protected void ReleaseOwnerShip()
            {
                var owner = this.keyedZombieHolder.NodeInternals.Owner;
                if (owner != null)
                {
                    if (object.ReferenceEquals(owner, this))
                    {
                        this.keyedZombieHolder.NodeInternals.RemoveOwner(this);
                    }
                    else
                    {
                        throw ExceptionHelper.InvalidOperation("Inconsitent ownership of zombie holder.");
                    }
                }
            }

            protected UndoableKeyedZombieCollection<TKey, TNode, TZombie> target;
            protected KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder;
        }

        /// <summary>
        /// Adds a KeyedZombieHolder.
        /// </summary>
        [Serializable]
        private class AddCommand : CommandBase
        {
            public AddCommand(UndoableKeyedZombieCollection<TKey, TNode, TZombie> target, KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder)
                : base(target, keyedZombieHolder)
            {
            }

            public override void Execute()
            {
                // AddZombie's result is ignored, so a key collision leaves the existing holder in
                // place.
                this.target.AddZombie(this.keyedZombieHolder);
            }

            public override void Unexecute()
            {
                this.target.RemoveZombie(this.keyedZombieHolder);
                // After the holder leaves the collection, the command takes ownership so the
                // holder is not left without an owner.
                this.keyedZombieHolder.NodeInternals.AddOwner(this);
            }

            public override void Reexecute()
            {
                // Overrides the base Reexecute, which would only call Execute, because ownership
                // taken in Unexecute has to be released before the holder goes back into the
                // collection.
                this.ReleaseOwnerShip();
                this.target.AddZombie(this.keyedZombieHolder);
            }
        }

        /// <summary>
        /// Removes a KeyedZombieHolder.
        /// </summary>
        [Serializable]
        private class RemoveCommand : CommandBase
        {
            public RemoveCommand(UndoableKeyedZombieCollection<TKey, TNode, TZombie> target, KeyedZombieHolder<TKey, TNode, TZombie> keyedZombieHolder)
                : base(target, keyedZombieHolder)
            {
            }

            /// <summary>
            /// The base Reexecute calls this again, and this path takes ownership after removing
            /// the holder. Unexecute releases it.
            /// </summary>
            public override void Execute()
            {
                this.target.RemoveZombie(this.keyedZombieHolder);
                this.keyedZombieHolder.NodeInternals.AddOwner(this);
            }

            public override void Unexecute()
            {
                // Ownership is released before re-adding, so the holder is not owned by both the
                // command and the collection.
                this.ReleaseOwnerShip();
                this.target.AddZombie(this.keyedZombieHolder);
            }
        }

        Type IUndoableZombieCollection.GetZombieType()
        {
            return typeof(TZombie);
        }

        bool IUndoableZombieCollection.HasItemsInZombieState()
        {
            return this.Zombies.Count > 0;
        }

        void IUndoableZombieCollection.AcceptZombiesFromAncestorHolder(IZombieHolder ancestorZombieHolder)
        {
            this.AcceptZombiesFromAncestorHolder(ancestorZombieHolder);
        }

        /// <summary>
        /// The transfer runs through ExecuteCommand, so it is recorded as an undoable command like
        /// the add and remove commands.
        /// </summary>
        private void AcceptZombiesFromAncestorHolder(IZombieHolder ancestorZombieHolder)
        {
            this.NodeInternals.ExecuteCommand(new AcceptZombiesFromAncestorHolderCommand(this, ancestorZombieHolder));
        }

        void IUndoableZombieCollection.TransferZombiesToAncestorHolder(IZombieHolder ancestorZombieHolder)
        {
            this.TransferZombiesToAncestorHolder(ancestorZombieHolder);
        }

        private void TransferZombiesToAncestorHolder(IZombieHolder ancestorZombieHolder)
        {
            this.NodeInternals.ExecuteCommand(new TransferZombiesToAncestorHolderCommand(this, ancestorZombieHolder));
        }

        /// <summary>
        /// Base class for commands the transfer zombies.
        /// </summary>
        [Serializable]
        private abstract class TransferZombiesCommandBase : UndoableCommandBase
        {
            protected TransferZombiesCommandBase(UndoableKeyedZombieCollection<TKey, TNode, TZombie> target, IZombieHolder ancestorZombieHolder)
            {
                this.target = target;
                this.ancestorZombieHolder = ancestorZombieHolder;
                // An empty lost list lets the target-to-ancestor direction work even before any
                // accept step has run. In that case every target holder is handed over.
                this.lostZombies = new KeyedZombieHolder<TKey, TNode, TZombie>[0];
            }

            /// <summary>
            /// Each nested zombie is removed from the ancestor and then offered to the target. A
            /// holder whose key the target already has becomes lost, and the cross-references to it
            /// are disconnected. For example, with ancestor keys A and B and target key B, A moves
            /// over, B is recorded in lostZombies, and the target's own B stays.
            /// </summary>
            protected void TransferZombiesFromAncestorHolderToTarget()
            {
                var lostZombies = new List<KeyedZombieHolder<TKey, TNode, TZombie>>();
                foreach (var untypedZombieHolder in this.ancestorZombieHolder.GetNestedZombies())
                {
                    // This cast throws if the ancestor reports a holder of another key, node or
                    // zombie type.
                    var zombieHolder = (KeyedZombieHolder<TKey, TNode, TZombie>)untypedZombieHolder;
                    this.ancestorZombieHolder.RemoveOwnedZombieHolder(untypedZombieHolder);
                    if (!target.AddZombie(zombieHolder))
                    {
                        lostZombies.Add(zombieHolder);
                        zombieHolder.DisconnectZombieHolderOfCrossReferencesThatReferenceMe();
                    }
                }
                this.lostZombies = lostZombies.ToArray();
            }

            /// <summary>
            /// Lost holders go back to the ancestor and are reconnected first. Then every target
            /// holder whose key does not match a lost one moves to the ancestor. Continuing the
            /// example, A returns to the ancestor while the target keeps its original B.
            /// </summary>
            protected void TransferZombiesFromTargetToAncestorHolder()
            {
                foreach (var keyedZombieHolder in this.lostZombies)
                {
                    this.ancestorZombieHolder.AddOwnedZombieHolder(keyedZombieHolder);
                    keyedZombieHolder.ConnectZombieHolderOfCrossReferencesThatReferenceMe();
                }
                // The values are copied into a new list because RemoveZombie changes the
                // dictionary during the loop.
                foreach (var keyedZombieHolder in new List<KeyedZombieHolder<TKey, TNode, TZombie>>(this.target.Zombies.Values))
                {
                    // Keys are compared with object.Equals, so a null key matches a lost holder
                    // with a null key.
                    if (!this.lostZombies.Any(z => object.Equals(z.Key, keyedZombieHolder.Key)))
                    {
                        this.target.RemoveZombie(keyedZombieHolder);
                        this.ancestorZombieHolder.AddOwnedZombieHolder(keyedZombieHolder);
                    }
                }
            }

            /// <summary>
            /// Reexecute repeats Execute, and the lost list is rebuilt whenever the accept
            /// direction runs.
            /// </summary>
            public override void Reexecute()
            {
                this.Execute();
            }

            private readonly IZombieHolder ancestorZombieHolder;
            private UndoableKeyedZombieCollection<TKey, TNode, TZombie> target;
            private KeyedZombieHolder<TKey, TNode, TZombie>[] lostZombies;
        }

        /// <summary>
        /// Transfers zombies from the ancestor's holder to the collection.
        /// </summary>
        [Serializable]
        private sealed class AcceptZombiesFromAncestorHolderCommand : TransferZombiesCommandBase
        {
            public AcceptZombiesFromAncestorHolderCommand(UndoableKeyedZombieCollection<TKey, TNode, TZombie> target, IZombieHolder ancestorZombieHolder)
                : base(target, ancestorZombieHolder)
            {
            }

            public override void Execute()
            {
                this.TransferZombiesFromAncestorHolderToTarget();
            }

            public override void Unexecute()
            {
                this.TransferZombiesFromTargetToAncestorHolder();
            }
        }

        /// <summary>
        /// Transfers zombies from the collection to the ancestor's holder.
        /// </summary>
        [Serializable]
        private sealed class TransferZombiesToAncestorHolderCommand : TransferZombiesCommandBase
        {
            public TransferZombiesToAncestorHolderCommand(UndoableKeyedZombieCollection<TKey, TNode, TZombie> target, IZombieHolder ancestorZombieHolder)
                : base(target, ancestorZombieHolder)
            {
            }

            public override void Execute()
            {
                this.TransferZombiesFromTargetToAncestorHolder();
            }

            public override void Unexecute()
            {
                this.TransferZombiesFromAncestorHolderToTarget();
            }
        }

        IZombieHolder IUndoableZombieCollection.CreateZombieReferences(DocumentNode node, bool forceCreation)
        {
            return this.CreateZombieReferences(node, forceCreation);
        }

        /// <summary>
        /// The key is read from the node's key property. When forced, the holder is built at once.
        /// Otherwise it is built on the first cross-reference that points at the node, so the
        /// computer runs at most once. With no force and no such references, nothing is created and
        /// null is returned.
        /// </summary>
        private IZombieHolder CreateZombieReferences(DocumentNode node, bool forceCreation)
        {
            var document = (TNode)node;
            var key = (TKey)UndoableKeyedCollection<TKey, TNode>.KeyedCollectionEntry.GetKeyValue(document, this.KeyPropertyName);

            KeyedZombieHolder<TKey, TNode, TZombie> zombieHolder = null;
            if (forceCreation)
            {
                zombieHolder = new KeyedZombieHolder<TKey, TNode, TZombie>(key, this.zombieComputer(document));
            }
            var zombieReferences = document.DocumentNodeInternals.GetZombieCrossReferencesThatReferenceThisNode<TNode, TZombie>();
            foreach (var zombieReference in zombieReferences)
            {
                if (zombieHolder == null)
                {
                    zombieHolder = new KeyedZombieHolder<TKey, TNode, TZombie>(key, this.zombieComputer(document));
                }
                // Every cross-reference to the node is given the same holder.
                zombieReference.ReactToDetachOfReferencedNode(zombieHolder);
            }

            if (zombieHolder != null)
            {
                // The holder is added through an AddCommand so the addition joins undo history. If
                // the key is already stored, AddZombie leaves the existing holder in place.
                this.NodeInternals.ExecuteCommand(new AddCommand(this, zombieHolder));
            }
            return zombieHolder;
        }

        IZombieHolder IUndoableZombieCollection.RestoreMatchingZombieReferences(DocumentNode node, out UndoableCommandBase removeZombieHolderCommand)
        {
            return this.RestoreMatchingZombieReferences(node, out removeZombieHolderCommand);
        }

        /// <summary>
        /// Finds a holder by the node's key and restores its references to the node, but does not
        /// remove the holder. The caller receives a RemoveCommand to run. When no holder matches,
        /// both the result and the command are null.
        /// </summary>
        private IZombieHolder RestoreMatchingZombieReferences(DocumentNode node, out UndoableCommandBase removeZombieHolderCommand)
        {
            var document = (TNode)node;
            var key = (TKey)UndoableKeyedCollection<TKey, TNode>.KeyedCollectionEntry.GetKeyValue(document, this.KeyPropertyName);

            removeZombieHolderCommand = null;
            KeyedZombieHolder<TKey, TNode, TZombie> zombieHolder;
            if (this.TryGetZombie(key, out zombieHolder))
            {
                zombieHolder.RestoreReferences(document);
                removeZombieHolderCommand = new RemoveCommand(this, zombieHolder);
            }
            return zombieHolder;
        }

        /// <summary>
        /// Acts directly on the dictionary without a command. A holder that is not a
        /// KeyedZombieHolder of these type arguments fails the cast.
        /// </summary>
        public void AddOwnedZombieHolder(IZombieHolder zombieHolder)
        {
            var keyedZombieHolder = (KeyedZombieHolder<TKey, TNode, TZombie>)zombieHolder;
            this.AddZombie(keyedZombieHolder);
        }

        /// <summary>
        /// Also bypasses commands. Removal is by the holder's key and also detaches the holder.
        /// </summary>
        public void RemoveOwnedZombieHolder(IZombieHolder zombieHolder)
        {
            var keyedZombieHolder = (KeyedZombieHolder<TKey, TNode, TZombie>)zombieHolder;
            this.RemoveZombie(keyedZombieHolder);
        }

        #endregion

        #region Node Sharing.
        /// <summary>
        /// After the base is shared, the current holders are wrapped in a SharedDictionary. The
        /// field is used directly, not the Zombies property.
        /// </summary>
        internal override void ShareNode(SharedComponentFactory sharedComponentFactory)
        {
            base.ShareNode(sharedComponentFactory);
            this.zombies = new SharedDictionary<TKey, KeyedZombieHolder<TKey, TNode, TZombie>>(this.zombies);
        }

        /// <summary>
        /// Copies the shared holders back into a plain Dictionary after the base is unshared.
        /// </summary>
        internal override void UnshareNode(SharedComponentFactory sharedComponentFactory)
        {
            base.UnshareNode(sharedComponentFactory);
            this.zombies = new Dictionary<TKey, KeyedZombieHolder<TKey, TNode, TZombie>>(this.zombies);
        }
        #endregion
    }
}
