/*
 * Abstract base for document model nodes. Each node holds a lifecycle state object and an optional
 * snapshot multiplexor, and most operations recurse over the subtree through the abstract
 * ForEachChild. Those operations include marking, configuring, sharing, disposing, adding and
 * removing cross-reference pointers, and toggling triggers. A node in a shared state keeps its
 * state and multiplexor in SessionOverrides.CurrentOverrides rather than in its fields. Cloning
 * and snapshots use the same path: GetObjectData fills a SerializationInfo, entries are copied or
 * recursively cloned or snapshotted, and CloneInstantiatorCache rebuilds the node through the
 * deserializing constructor. That constructor chooses the initial state from the streaming
 * context. Reads, internal transactions and commands are dispatched on the current state, either
 * running directly or going through the CommandHistory.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.ApplicationModel;
using SerializationContext = Elteno.Dxp.Framework.Persistence.SerializationContext;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Represents a document model node.
    /// </summary>
    /// <remarks>
    /// <para>A <i>document model node</i> is either:</para>
    /// <list type="Bullet">
    /// <item> A <see cref="DocumentNode"/> of a document tree.</item>
    /// <item> An <see cref="UndoableNode"/> of a document tree.</item>
    /// <item> An <see cref="UndoableNodeCopy"/>.</item>
    /// </list>
    /// </remarks>
    /// <seealso cref="INode"/>
    /// <seealso cref="DocumentNode"/>
    /// <seealso cref="UndoableNode"/>
    /// <seealso cref="UndoableNodeCopy"/>
    /// <seealso cref="IDocumentNode"/>
    /// <seealso cref="IUndoableNode"/>
    /// <seealso cref="IUndoableNodeCopy"/>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [EltenoInternal(Justification = "Not meant to be used at all by API users, but also cannot be changed between versions. A private inheritance would have been preferred.")]
    public abstract class Node : ISerializable, INode, IDocumentNodeOwner, IServiceProvider, IDocumentNodeChild
    {
        /// <summary>
        /// Backing field for the lifecycle state. It is marked NonSerialized, so persisted data
        /// never carries it, and every constructor rebuilds it. Reads and writes should go through
        /// the NodeState property, because for shared nodes that property answers from session
        /// overrides instead.
        /// </summary>
        [NonSerialized]
        private NodeState nodeState;

        /// <summary>
        /// Per-node snapshot multiplexor, also non-serialized. It stays null until
        /// SetSnapshotMultiplexor or CreateSnapshotMultiplexorsInSubTree assigns one. While the
        /// node's field state is exactly Shared, the SnapshotMultiplexor property redirects reads
        /// and writes to session overrides and leaves this field unchanged.
        /// </summary>
        [NonSerialized]
        private SnapshotMultiplexor snapshotMultiplexor;

        /// <summary>
        /// Visits the direct children, and every subtree walk in this class is built on it. The
        /// walks that must also reach frozen children pass true. ForEachNonFrozenChild and the
        /// non-frozen walks pass false.
        /// </summary>
        internal abstract void ForEachChild([InstantHandle]Action<Node> action, bool includeFrozen);

        [DoNotUseOutsideAssembly]
        internal Node()
        {
            // A newly constructed node has no state yet, so the NodeState getter returns null and
            // InitializeNodeState creates a New state rather than throwing.
            InitializeNodeState(InternalNodeState.New);
        }

        [ApiVersion("2.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The explicit ISerializable entry point forwards to the protected virtual overload,
            // so derived classes extend serialization by overriding that overload only.
            GetObjectData(info, context);
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="Node"/> class.
		/// </summary>
		/// <param name="info">The information needed to deserialize the instance.</param>
		/// <param name="context">The context for the deserialization.</param>
		protected Node(SerializationInfo info, StreamingContext context)
        {
            // Clones are built through this constructor by Clone via CloneInstantiatorCache. They
            // start as New because they are not yet owned by any tree.
            if (context.State == StreamingContextStates.Clone)
            {
				InitializeNodeState(InternalNodeState.New);
                return;
            }
            // Nodes loaded through persistence also start as New, the same state a freshly
            // constructed node gets.
            if (context.State == StreamingContextStates.Persistence)
            {
				InitializeNodeState(InternalNodeState.New);
				return;
            }
            if (context.State == StreamingContextStates.Other)
            {
                // The Other state always carries the framework's DeserializationContext. A context
                // object of any other type makes this cast throw InvalidCastException.
                DeserializationContext deserializationContext = (DeserializationContext)context.Context;
                if (deserializationContext.State == PersistenceContextState.UndoRedo)
                {
					// Nodes restored for undo or redo start Detached, which is the state that
					// MarkSubtreeAsEnqueuedToBeAttachedOrFrozen requires before it re-enqueues
					// them.
					InitializeNodeState(InternalNodeState.Detached);
					return;
                }
                if (deserializationContext.State == PersistenceContextState.Snapshot)
                {
                    // Reads the child count that GetObjectData writes under the same key during
                    // snapshot serialization. Both key strings must stay identical, or GetInt32
                    // throws SerializationException because the entry is missing.
                    int childCount = info.GetInt32("__sf-ChildCount__");
					// The snapshot state is built by the virtual CreateSnapshotNodeState, so a
					// subclass can supply a more specific snapshot state, and it records the
					// document generation taken from the context.
					InitializeSnapshotNodeState(deserializationContext.DocumentGeneration, childCount);
					return;
                }
                // Persistence states other than UndoRedo and Snapshot are rejected so that no node
                // is ever left without a state object.
                throw ExceptionHelper.InvalidOperation("Unexpected PersistenceContextState '{0}'.", deserializationContext.State);
            }
            // Streaming context states other than Clone, Persistence and Other are rejected here
            // as well.
            throw ExceptionHelper.InvalidOperation("Deserialization of document node in unexpected StreamingContextStates: '{0}'.", context.State.ToString());
        }

        /// <summary>
        /// When overridden in a derived class, adds custom state to the node during serialization.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> for the node.</param>
        /// <param name="context">The <see cref="StreamingContext"/> for the node.</param>
        /// <remarks>
        /// In addition to the documented behavior, this method must also always serialize the
        /// information needed by the corresponding constructor.
        /// </remarks>
        [ApiVersion("2.0")]
        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the framework's persistence contexts are accepted. A standard formatter leaves
            // context.Context null or of another type, so the cast yields null and serialization
            // stops here.
            var persistenceContext = context.Context as PersistenceContextBase;
            if (persistenceContext == null)
            {
                throw ExceptionHelper.InvalidOperation("Document nodes may not be serialized by the BinaryFormatter or any other standard formatter.");
            }

            // The child count is written only when serializing for a snapshot, which matches the
            // deserializing constructor reading it only in that case. For example, a node with
            // three document node children writes 3, and its snapshot copy gets a snapshot state
            // created with childCount 3.
            if (context.State == StreamingContextStates.Other
                && persistenceContext.State == PersistenceContextState.Snapshot)
            {
                info.AddValue("__sf-ChildCount__", NodeState.GetDocumentNodeChildCount());
            }
        }

        #region NodeState
        /// <summary>
        /// Explicit interface access goes through the private property, so callers holding an INode
        /// also see session overrides for shared nodes.
        /// </summary>
        NodeState INode.NodeState
        {
            get { return NodeState; }
            set { NodeState = value; }
        }

        /// <summary>
        /// True only when the field holds Shared, SharedRuntimeAttached or SharedFrozen.
        /// SharedSnapshot is not included, so snapshot nodes always read their own field. With a
        /// null field the answer is false and the getter returns null.
        /// </summary>
        private bool NodeStateCanBeOverridden
        {
            get
            {
                if (nodeState == null)
                {
                    return false;
                }
                switch (nodeState.InternalNodeState)
                {
                    case InternalNodeState.Shared:
                    case InternalNodeState.SharedRuntimeAttached:
                    case InternalNodeState.SharedFrozen:
                        return true;
                }
                return false;
            }
        }

        //The backing field should only be accessed through its property
        private NodeState NodeState
        {
            get
            {
                NodeState nodeStateOverride;
                // For an overridable shared node, a state stored in the current session overrides
                // takes precedence over the field. Otherwise, or when no override exists for this
                // node, the field is returned.
                if (NodeStateCanBeOverridden && SessionOverrides.CurrentOverrides.TryGetNodeState(this, out nodeStateOverride))
                {
                    return nodeStateOverride;
                }
                return nodeState;
            }
            set
            {
                // A DocumentNode only accepts a state whose NodeType is DocumentNode, and an
                // UndoableNode only one whose NodeType is UndoableNode. Null passes both checks.
                // The error message reports the runtime type of the rejected state object.
                if(value!= null &&this is DocumentNode && value.NodeType!= typeof(DocumentNode))
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to set the nodestate of a document node with nodestate of type '{0}'",value.GetType().ToString()); 
                }
                if(value!= null &&this is UndoableNode && value.NodeType!= typeof(UndoableNode))
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to set the nodestate of an undoable node with nodestate of type '{0}'",value.GetType().ToString()); 
                }

                // The shared test reads the field, so writing a state for a shared node stores it
                // in session overrides and leaves the field's shared state in place. Later reads
                // therefore keep consulting the overrides.
                if (NodeStateCanBeOverridden)
                {
                    SessionOverrides.CurrentOverrides.SetNodeState(this, value);
                }
                else
                {
                    nodeState = value;
                }
            }
        }
        void INode.InitializeNodeState(InternalNodeState internalNodeState)
        {
            InitializeNodeState(internalNodeState);
        }

        /// <summary>
        /// Used only by the snapshot branch of the deserializing constructor. It goes through the
        /// same setter, which never redirects here because a fresh node's field is null.
        /// </summary>
        private void InitializeSnapshotNodeState(int generation, int childCount)
        {
            NodeState = CreateSnapshotNodeState(generation, childCount);
        }

        /// <summary>
        /// Behaves idempotently for a repeated state. If the node already holds the requested state
        /// nothing happens, and a different state throws. For example, a New node initialized again
        /// with New returns silently, but the same node initialized with Detached throws
        /// InvalidOperationException.
        /// </summary>
        private void InitializeNodeState(InternalNodeState internalNodeState)
        {
            if (NodeState == null)
            {
                NodeState = CreateNodeState(internalNodeState);
            }
            else if (InternalNodeState != internalNodeState)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to initialize the node state of a node with state '{0}' which is already initialized with the state '{1}'", InternalNodeState, internalNodeState);
            }
        }

        /// <summary>
        /// Frozen and SharedFrozen count as frozen. Every other state, including Uninitialized for
        /// a node without state, does not.
        /// </summary>
        internal bool IsFrozen
        {
            get
            {
                switch (InternalNodeState)
                {
                    case InternalNodeState.Frozen:
                    case InternalNodeState.SharedFrozen:
                        return true;
                }
                return false;
            }
        }

        [DoNotUseOutsideAssembly]
        internal void ShareSubTree(SharedComponentFactory sharedComponentFactory)
        {
            // Top-down walk over the whole subtree, frozen nodes included. Attached nodes become
            // Shared and Frozen nodes become SharedFrozen, and every other state throws. Each node
            // is converted before its children are visited.
            ForEachNodeInSubTree(node =>
            {
                switch (node.InternalNodeState)
                {
                    case InternalNodeState.Attached:
                        // The current snapshot is read while the node is still Attached. Once the
                        // field says Shared, the SnapshotMultiplexor property would look in
                        // session overrides instead of this node's own multiplexor.
                        Node previousSnapshot = node.CurrentSnapshot;
                        NodeState sharedNodeState = node.NodeState.AsAttachedNodeState.CreateSharedNodeState(sharedComponentFactory);
                        // Writes the field directly, because the NodeState setter would redirect a
                        // write into session overrides once the node counts as shared.
                        node.nodeState = sharedNodeState;

                        // Reads the field directly, for the same reason as the state assignment,
                        // and converts the node's own multiplexor.
                        if (node.snapshotMultiplexor != null)
                        {
                            node.snapshotMultiplexor.Share(sharedComponentFactory);
                        }

                        // Virtual hook that runs after the state and multiplexor are already
                        // shared. It is empty in this class.
                        node.ShareNode(sharedComponentFactory);

                        // The snapshot that was current before sharing receives a shared snapshot
                        // state too, so the live node and its snapshot change together.
                        if (previousSnapshot != null)
                        {
                            previousSnapshot.nodeState = previousSnapshot.NodeState.AsSnapshotNodeState.CreateSharedSnapshotNodeState(sharedComponentFactory);
                        }
                        break;

                    case InternalNodeState.Frozen:
                        NodeState sharedFrozenNodeState = node.NodeState.AsFrozenNodeState.CreateSharedFrozenNodeState(sharedComponentFactory);
                        node.nodeState = sharedFrozenNodeState;
                        break;

                    default:
                        throw ExceptionHelper.InvalidOperation("The node is in state '{0}' and cannot be shared, it needs to be in state 'Attached' or 'Frozen'", node.InternalNodeState);
                }
            });
        }

        internal void ShareRuntimeAttachedSubTree(SharedComponentFactory sharedComponentFactory)
        {
            // Same top-down walk for runtime-attached subtrees. Every node, frozen children
            // included, must be RuntimeAttached, and unlike ShareSubTree no ShareNode hook runs.
            ForEachNodeInSubTree(node =>
            {
                if (node.InternalNodeState != InternalNodeState.RuntimeAttached)
                {
                    throw ExceptionHelper.InvalidOperation("The node is in state '{0}' and cannot be shared, it needs to be in state 'RuntimeAttached'", node.InternalNodeState);
                }
                NodeState sharedNodeState = node.NodeState.AsRuntimeAttachedNodeState.CreateSharedNodeState(sharedComponentFactory);
                node.nodeState = sharedNodeState;

                if (node.snapshotMultiplexor != null)
                {
                    node.snapshotMultiplexor.Share(sharedComponentFactory);
                }
            });
        }

        internal void UnshareRuntimeAttachedSubTree(SharedComponentFactory sharedComponentFactory)
        {
            // Reverses ShareRuntimeAttachedSubTree. Each node must be SharedRuntimeAttached and
            // goes back to RuntimeAttached through its state object, and its multiplexor field is
            // unshared.
            ForEachNodeInSubTree(node =>
            {
                if (node.InternalNodeState != InternalNodeState.SharedRuntimeAttached)
                {
                    throw ExceptionHelper.InvalidOperation("The node is in state '{0}' and cannot be shared, it needs to be in state 'SharedRuntimeAttached'", node.InternalNodeState);
                }
                NodeState runtimeAttachedNodeState = node.NodeState.AsSharedRuntimeAttachedNodeState.CreateRuntimeAttachedNodeState(sharedComponentFactory);
                node.nodeState = runtimeAttachedNodeState;

                if (node.snapshotMultiplexor != null)
                {
                    node.snapshotMultiplexor.UnShare(sharedComponentFactory);
                }
            });
        }

        [DoNotUseOutsideAssembly]
        internal void UnshareSubTree(SharedComponentFactory sharedComponentFactory)
        {
            // Reverses ShareSubTree. Shared nodes go back to Attached, with their multiplexor
            // unshared and the UnshareNode hook called afterwards. SharedFrozen nodes go back to
            // Frozen, and any other state throws.
            ForEachNodeInSubTree(node =>
            {
                switch (node.InternalNodeState)
                {
                    case InternalNodeState.Shared:
                        NodeState attachedNodeState = node.NodeState.AsSharedNodeState.CreateAttachedNodeState(sharedComponentFactory);
                        node.nodeState = attachedNodeState;

                        if (node.snapshotMultiplexor != null)
                        {
                            node.snapshotMultiplexor.UnShare(sharedComponentFactory);
                        }

                        node.UnshareNode(sharedComponentFactory);
                        break;

                    case InternalNodeState.SharedFrozen:
                        NodeState frozenNodeState = node.NodeState.AsSharedFrozenNodeState.CreateFrozenNodeState(sharedComponentFactory);
                        node.nodeState = frozenNodeState;
                        break;

                    default:
                        throw ExceptionHelper.InvalidOperation("The node is in state '{0}' and cannot be unshared, it needs to be in state 'Shared' or 'SharedFrozen'", node.InternalNodeState);
                }
            });
        }

        /// <summary>
        /// Unshares sub tree of a result of a shared snapshot. Also unshares sub tree in case the input is non-snapshot
        /// Used to support CrossReferences inside of snapshots, as these cross references might not be snapshotted yet
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void UnShareSnapshotSubTree(SharedComponentFactory sharedComponentFactory)
        {
            // Every node of the subtree, frozen ones included, is expected to hold a shared
            // snapshot state, and that state object supplies the replacement written directly to
            // the field.
            ForEachNodeInSubTree(node =>
            {
                node.nodeState = node.NodeState.AsSharedSnapshotNodeState.UnshareSnapshotNodeState(sharedComponentFactory);
            });
        }

        /// <summary>
        /// Hooks called only from ShareSubTree and UnshareSubTree for nodes moving between Attached
        /// and Shared, after the node's own state and multiplexor have changed.
        /// </summary>
        internal virtual void ShareNode(SharedComponentFactory sharedComponentFactory) { }
        internal virtual void UnshareNode(SharedComponentFactory sharedComponentFactory) { }

        /// <summary>
        /// Creates the node state of a snapshot, to allow for a more concrete nodestate
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal virtual SnapshotNodeState CreateSnapshotNodeState(int generation, int childCount)
        {
            // The child count is not used at this level and exists for overrides that build a more
            // concrete snapshot state.
            return new SnapshotNodeState(generation);
        }

        /// <summary>
        /// Creates the node state for the given internal node state
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal virtual NodeState CreateNodeState(InternalNodeState internalNodeState)
        {
            // Maps a requested state to a fresh state object, and states that take an owner start
            // with a null owner. Uninitialized maps to null. States such as Shared, Snapshot,
            // RuntimeAttached or Disposed cannot be created here and throw, because they only
            // arise from transitions of an existing state object.
            switch (internalNodeState)
            {
                case InternalNodeState.Uninitialized:
                    return null;
                case InternalNodeState.New:
                    return new NewNodeState();
                case InternalNodeState.Detached:
                    return new DetachedNodeState(null);
                case InternalNodeState.Frozen:
                    return new FrozenNodeState((IDocumentNodeOwner)null);
                case InternalNodeState.Attached:
                    return new AttachedNodeState((IDocumentNodeOwner)null);
                case InternalNodeState.Configuring:
                    return new ConfiguringNodeState(null);
                case InternalNodeState.Reconfiguring:
                    return new ReconfiguringNodeState(null);
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    return new ConfiguringForRuntimeAttachNodeState(null);
                case InternalNodeState.EnqueuedToBeAttached:
                    return new EnqueuedToBeAttachedNodeState(null);
                case InternalNodeState.EnqueuedToBeFrozen:
                    return new EnqueuedToBeFrozenNodeState(null);
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to initialize the node state '{0}' through InitializeNodeState.", internalNodeState);
            }
        }

        /// <summary>
        /// Reads through the NodeState property, so a shared node reports any overridden state. A
        /// node with no state object reports Uninitialized instead of failing.
        /// </summary>
        internal InternalNodeState InternalNodeState
        {
            get
            {
                NodeState nodeState = NodeState;
                return nodeState != null ? nodeState.InternalNodeState : InternalNodeState.Uninitialized;
            }
        }

        /// <summary>
        /// Reaches the snapshot bookkeeping of the current state. Generation, RemoveSnapshotOwner
        /// and ReleaseAsCurrentSnapshot all go through it.
        /// </summary>
        private ISnapshotInfo SnapshotInfo
        {
            get { return NodeState.SnapshotInfo; }
        }
        #endregion

        #region SnapshotMultiplexor
		void INode.SetSnapshotMultiplexor()
		{
			SetSnapshotMultiplexor();
		}

        private void SetSnapshotMultiplexor()
        {
			// Replaces any existing multiplexor with one from the virtual factory. For a node in
			// the Shared state, the new value lands in session overrides.
			SnapshotMultiplexor = CreateSnapshotMultiplexor();
		}
        #endregion

        #region Update InternalNodeState
		InternalNodeState INode.InternalNodeState
		{
			get { return InternalNodeState; }
		}

        void INode.MarkSubtreeAsEnqueuedToBeFrozen()
		{
			MarkSubtreeAsEnqueuedToBeFrozen(this);
		}

		/// <summary>
		/// Marks children first, frozen ones included, and the node last. The conversion goes
		/// through the detached state view, so the walk expects every node of the subtree to be
		/// Detached.
		/// </summary>
		private static void MarkSubtreeAsEnqueuedToBeFrozen(Node node)
		{
            //Inverse order because parent needs to be validated when the children are marked
			node.ForEachChild(MarkSubtreeAsEnqueuedToBeFrozen, true);
			node.NodeState = node.NodeState.AsDetachedNodeState.CreateEnqueuedToBeFrozenNodeState();	
		}

        void INode.MarkSubtreeAsEnqueuedToBeAttachedOrFrozen()
        {
            MarkSubtreeAsEnqueuedToBeAttachedOrFrozen(this);
        }

		private static void MarkSubtreeAsEnqueuedToBeAttachedOrFrozen(Node node)
		{
			// The node's own state is checked before any child is touched, although the node is
			// marked only after its children.
			if (node.InternalNodeState != InternalNodeState.Detached)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to mark node that is in state '{0}' with state '{1}' even though the node is not in state '{2}'.",
                    node.InternalNodeState, InternalNodeState.EnqueuedToBeAttached, InternalNodeState.Detached);
			}

            IUndoableNodeCopy undoableNodeCopyOfThisNode = node as IUndoableNodeCopy;
		    // An undoable node copy does not descend into its children. Its embedded SubTree is
		    // marked EnqueuedToBeFrozen as a whole. For example, a Detached copy holding a subtree
		    // leaves that subtree EnqueuedToBeFrozen and itself EnqueuedToBeAttached.
		    if (undoableNodeCopyOfThisNode != null)
		    {
                DocumentNode atomicNode = undoableNodeCopyOfThisNode.SubTree;
                if (atomicNode != null)
                {
                    MarkSubtreeAsEnqueuedToBeFrozen(atomicNode);
                }
		    }
		    else
		    {
                // Other nodes recurse only into non-frozen children, and each child must pass the
                // same Detached check.
                node.ForEachNonFrozenChild( MarkSubtreeAsEnqueuedToBeAttachedOrFrozen);
		    }
			node.NodeState = node.NodeState.AsDetachedNodeState.CreateEnqueuedToBeAttachedNodeState();
		}

		void INode.MarkSubtreeAsFrozen()
		{
			MarkSubtreeAsFrozen(this);
		}

		/// <summary>
		/// Marks top-down, the reverse of the enqueue marking: the node converts from New to Frozen
		/// first, then every child, frozen ones included. Each node must be in the New state.
		/// </summary>
		private static void MarkSubtreeAsFrozen(Node node)
		{
			node.NodeState = node.NodeState.AsNewNodeState.CreateFrozenNodeState();
			node.ForEachChild(MarkSubtreeAsFrozen, true);
		}

		void INode.DisposeRuntimeAttachedSubTree()
		{
            DisposeRuntimeAttachedSubTree();
		}

        private void DisposeRuntimeAttachedSubTree()
        {
            // Post-order, so children reach the disposed state before their owners. Unlike
            // Dispose, the conversion uses the node's current state as it is, without requiring
            // Detached and without calling DisposeDocumentNode.
            ForEachNodeInSubTreeBottomUp(node => { node.NodeInternals.NodeState = node.NodeInternals.NodeState.CreateDisposedNodeState(); });
        }

        void INode.RuntimeAttachedFromConfiguredSubTree()
        {
            RuntimeAttachedFromConfiguredSubTree();
        }
        
        //this.InternalNodeState is assumed to be in state ConfiguringForRuntimeAttach at the time of call.
        //the reason is to allow state validation without transactions
        private void RuntimeAttachedFromConfiguredSubTree()
        {
            // The node transitions before its children. The cross-reference property then records
            // the target's multiplexor, the same assignment that CreateSnapshot makes on the
            // snapshot copy.
            NodeState = NodeState.AsConfiguringForRuntimeAttachNodeState.CreateRuntimeAttachedNodeState();

            IDocumentNode documentNode = this as IDocumentNode;
            if (documentNode != null)
            {
                // To avoid surprises, do the test for DocumentNodes, but not for UndoableNodes, as UndoableNodes are allowed
                // backwards pointers. Note these backwards pointers will not become visible from the document node tree, and
                // will not participate in looking up the live nodes point to from the snapshots.
                documentNode.ValidateNoBackwardsPointersToCrossReferences();
            }

            IUndoableNodeCrossReferenceProperty crossRefProp = this as IUndoableNodeCrossReferenceProperty;
            if (crossRefProp != null)
            {
                DocumentNode target = crossRefProp.Target;
                if(target!=null)
                {
                    crossRefProp.SnapshotMultiplexorOfTargetNode = target.NodeInternals.SnapshotMultiplexor;
                }
            }

            // Cross reference view properties are rejected for runtime attachment. The check comes
            // after this node's own state change and before any child is visited.
            if (this is IUndoableCrossReferenceViewProperty)
            {
                throw new InvalidOperationException("Attempt to run time attach a cross reference view property.");
            }

            // Only non-frozen children are recursed into, and each must itself be in
            // ConfiguringForRuntimeAttach.
            ForEachNonFrozenChild((node) =>
						  {
							  node.RuntimeAttachedFromConfiguredSubTree();
						  });
        }

		void INode.ConfigureSubTree()
        {
            ConfigureSubTree();
		}

		private void ConfigureSubTree()
		{
            //  Duplicated virtual calls to OnConfigure(d) is more readable than having them within an if-statement
            IDocumentNode documentNode = this as IDocumentNode;
            // OnConfigure runs on this node before any child is configured. OnConfigured runs
            // after all children finish, so a parent's OnConfigured sees its whole configured
            // subtree.
            if (documentNode != null)
            {
                documentNode.OnConfigure();
            }

			ForEachNonFrozenChild((node) =>
				{
					// The visited flag keeps a node whose configure pass already completed from
					// being configured again in the same pass. This node sets its own flag only at
					// the end.
					if (!node.NodeState.AsConfiguringNodeState.Visited)
					{
                        node.ConfigureSubTree();
					}
				});

            if (documentNode != null)
            {
                documentNode.OnConfigured();
            }

			NodeState.AsConfiguringNodeState.MarkAsVisited();
		}

		void INode.ReconfigureSubTree()
		{
		    ReconfigureSubTree();
		}

		private void ReconfigureSubTree()
		{
            // Same traversal as ConfigureSubTree, using the reconfigure hooks and the visited flag
            // of the reconfiguring state.
            IDocumentNode documentNode = this as IDocumentNode;
            if (documentNode != null)
            {
                documentNode.OnReconfigure();
            }

            ForEachNonFrozenChild((node) =>
                {
                    if (!node.NodeState.AsReconfiguringNodeState.Visited)
                    {
                        node.ReconfigureSubTree();
                    }
                });

            if (documentNode != null)
            {
                documentNode.OnReconfigured();
            }
            
            NodeState.AsReconfiguringNodeState.MarkAsVisited();
		}

        void INode.ConfigureSubTreeForRuntimeAttach()
        {
            ConfigureSubTreeForRuntimeAttach();
        }

        private void ConfigureSubTreeForRuntimeAttach()
        {
            // Same traversal as ConfigureSubTree, with the OnConfigure and OnConfigured hooks, but
            // the visited flag comes from the ConfiguringForRuntimeAttach state.
            IDocumentNode documentNode = this as IDocumentNode;
            if (documentNode != null)
            {
                documentNode.OnConfigure();
            }

            ForEachNonFrozenChild((node) =>
            {
                if (!node.NodeState.AsConfiguringForRuntimeAttachNodeState.Visited)
                {
                    node.ConfigureSubTreeForRuntimeAttach();
                }
            });

            if (documentNode != null)
            {
                documentNode.OnConfigured();
            }
            
            NodeState.AsConfiguringForRuntimeAttachNodeState.MarkAsVisited();
        }

        void INode.MarkSubtreeIncludingFrozenNodesAsDetached()
        {
            MarkSubtreeIncludingFrozenNodesAsDetachedCore();
        }

        /// <summary>
        /// this code is placed as a virtual method to allow UndoableCrossReferenceWithReplacementFallback implementation
        /// to replace the method with a custom trigger taking care of custom detach handling.
        /// </summary>
        internal virtual void MarkSubtreeIncludingFrozenNodesAsDetachedCore()
        {
            // Post-order over every child, frozen included. Each state object creates the detached
            // state from whatever state it currently holds, so this walk accepts nodes that the
            // other marking walks would reject.
            ForEachChild((node) => node.MarkSubtreeIncludingFrozenNodesAsDetachedCore(), true);
            NodeState = NodeState.CreateDetachedNodeState();
        }

        void INode.FindNodesThatShallBeFrozenAndMarkThem()
		{
			FindNodesThatShallBeFrozenAndMarkThem(this);
		}

		private static void FindNodesThatShallBeFrozenAndMarkThem(Node node)
		{
            // Nothing outside undoable node copies is marked. A copy's embedded SubTree moves from
            // New to Frozen via MarkSubtreeAsFrozen, and other nodes only pass the search on to
            // their non-frozen children.
            IUndoableNodeCopy undoableNodeCopyOfThisNode = node as IUndoableNodeCopy;
			if (undoableNodeCopyOfThisNode != null)
			{
				DocumentNode atomicNode = undoableNodeCopyOfThisNode.SubTree;
				if (atomicNode != null)
				{
					MarkSubtreeAsFrozen(atomicNode);
				}
			}
			else
			{
                node.ForEachNonFrozenChild(FindNodesThatShallBeFrozenAndMarkThem);
			}
		}

        bool INode.IsSharedNode
        {
            get 
            {
                // Reads the field, not session overrides, and counts Shared, SharedSnapshot,
                // SharedRuntimeAttached and SharedFrozen as shared. The field must be non-null
                // here.
                switch (nodeState.InternalNodeState)
                {
                    case InternalNodeState.Shared:
                    case InternalNodeState.SharedSnapshot:
                    case InternalNodeState.SharedRuntimeAttached:
                    case InternalNodeState.SharedFrozen:
                        return true;
                    default:
                        return false;
                }
            }
        }

        bool INode.IsSharedLiveNode
        {
            get 
            {
                // Only the live Shared state qualifies. The frozen, snapshot and runtime shared
                // variants return false.
                if(nodeState.InternalNodeState == InternalNodeState.Shared)
                {
                    return true;
                }

                return false;
            }
        }

        void INode.Dispose()
        {
            Dispose();
        }
        
        /// <summary>
        /// Disposes the node and its subtree. The node must be in the detached state.
        /// </summary>
        private void Dispose()
        {
            // The state check covers only this node. Children disposed through the recursion below
            // each repeat the check and throw if they are not Detached.
            if(this.InternalNodeState == InternalNodeState.Detached)
            {
                IDocumentNode documentNode = this as IDocumentNode;
                if (documentNode != null)
                {
                    // A document node releases its own resources before its children are disposed
                    // and before its state changes.
                    documentNode.DisposeDocumentNode();
                }

                IMutableProperty mutableProperty = this as IMutableProperty;
                if (mutableProperty != null)
                {
                    // A mutable property is validated to have an empty trigger manager before it
                    // is disposed.
                    mutableProperty.ValidateThatTriggerManagerIsEmpty();
                }

                IUndoableNodeCopy undoableNodeCopyOfThisNode = this as IUndoableNodeCopy;
                if (undoableNodeCopyOfThisNode != null)
                {
                    DocumentNode atomicNode = undoableNodeCopyOfThisNode.SubTree;
                    if (atomicNode != null)
                    {
                        // The embedded subtree of a copy is disposed bottom-up, frozen nodes
                        // included, by converting detached states only. DisposeDocumentNode and
                        // the trigger validation are not run for those nodes.
                        atomicNode.ForEachNodeInSubTreeBottomUp(node => { node.NodeInternals.NodeState = node.NodeInternals.NodeState.AsDetachedNodeState.CreateDisposedNodeState(); });
                    }
                }
                else
                {
                    // Other nodes dispose their non-frozen children through this same method, so
                    // each child goes through the full sequence before its parent changes state.
                    ForEachNonFrozenChild(child => child.Dispose());
                }

                // The node's own state changes after its children, so an owner is never disposed
                // while a child is still live.
                NodeInternals.NodeState = NodeInternals.NodeState.AsDetachedNodeState.CreateDisposedNodeState();
                // Tells the runtime not to run a finalizer for this object.
                GC.SuppressFinalize(this);
                if (this.SnapshotMultiplexor != null)
                {
                    //It is important to detatch all snapshots without resolving the live node
                    this.SnapshotMultiplexor.DetachFromLiveNode();
                    this.SnapshotMultiplexor = null;
                }

                //Drop session overrides to avoid any issue with overrides created after this node
                //has been disposed due to node reuse.
                if (NodeInternals.IsSharedNode) { RemoveSessionOverrides(); }
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("Attempt to dispose node in state '{0}'.", this.InternalNodeState);
            }
        }
        
        /// <summary>
        /// This method removes the session overrides for the node.
        /// </summary>
        private void RemoveSessionOverrides()
        {
            // The multiplexor override is removed only when the field holds a multiplexor. After
            // that the node's own state object drops whatever overrides it keeps.
            if (snapshotMultiplexor != null)
            {
                SessionOverrides.CurrentOverrides.RemoveSnapshotMultiplexor(this);
            }
            nodeState.RemoveSessionOverrides();
        }

		void INode.AddBackwardsPointersInSubTree()
		{
			AddBackwardsPointersInSubTree();
		}

		private void AddBackwardsPointersInSubTree()
		{
			// Pre-order: a cross reference property adds its backwards pointer, a zombie reference
			// also adds its zombie pointer, and then every child, frozen included, is processed
			// the same way.
			IUndoableNodeBaseCrossReference crossRefProp = this as IUndoableNodeBaseCrossReference;
			if (crossRefProp != null)
			{
				crossRefProp.AddBackwardsPointer();
				var zombieProperty = crossRefProp as IUndoableZombieCrossReference;
				if (zombieProperty != null)
				{
					zombieProperty.AddZombieBackwardsPointer();
				}
			}
		    ForEachChild(node => node.AddBackwardsPointersInSubTree(), true);
		}

		void INode.RemoveBackwardsPointersInSubTree()
		{
			RemoveBackwardsPointersInSubTree();
		}

		private void RemoveBackwardsPointersInSubTree()
		{
			// Mirror of AddBackwardsPointersInSubTree: it removes both kinds of pointer in
			// pre-order over every child, frozen included.
			IUndoableNodeBaseCrossReference crossRefProp = this as IUndoableNodeBaseCrossReference;
			if (crossRefProp != null)
			{
				crossRefProp.RemoveBackwardsPointer();
				var zombieProperty = crossRefProp as IUndoableZombieCrossReference;
				if (zombieProperty != null)
				{
					zombieProperty.RemoveZombieBackwardsPointer();
				}
			}
		    ForEachChild(node => node.RemoveBackwardsPointersInSubTree(), true);
		}

		void INode.RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached()
		{
			RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached();
		}

		private void RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached()
		{
			// Enqueued nodes and their whole subtrees are left alone. Attached and Frozen nodes
			// remove their pointers and recurse, and any other state throws. For example, an
			// Attached parent with an EnqueuedToBeAttached child loses its own pointer while the
			// child's subtree keeps its pointers.
			switch (InternalNodeState)
			{
				case InternalNodeState.EnqueuedToBeAttached:
				case InternalNodeState.EnqueuedToBeFrozen:
					return;
				case InternalNodeState.Attached:
				case InternalNodeState.Frozen:
					
					IUndoableNodeBaseCrossReference crossRefProp = this as IUndoableNodeBaseCrossReference;
					if (crossRefProp != null)
					{
						crossRefProp.RemoveBackwardsPointer();
                        var zombieProperty = crossRefProp as IUndoableZombieCrossReference;
                        if (zombieProperty != null)
                        {
                            zombieProperty.RemoveZombieBackwardsPointer();
                        }
					}
				    ForEachChild(node => node.RemoveBackwardsPointersInSubTreeIgnoringEnqueuedToBeAttached(), true);
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Unexpected node state '{0}'.", InternalNodeState);
			}
		}

		void INode.ActivateAndUnfoldMutablePropertyTriggersInSubTree()
		{
			ActivateAndUnfoldMutablePropertyTriggersInSubTree(this);
		}

		private static void ActivateAndUnfoldMutablePropertyTriggersInSubTree(Node subTree)
		{
            // Pre-order over non-frozen nodes only. Nodes that are not mutable properties are
            // passed through without any action.
            subTree.ForEachNonFrozenNodeInSubTree(node =>
			{
				IMutableProperty mutProp = node as IMutableProperty;
				if (mutProp != null)
				{
					mutProp.ActivateAndUnfoldMutablePropertyTriggers();
				}
			});
		}

		void INode.InactivateAndFoldMutablePropertyTriggersInSubTree()
		{
			InactivateAndFoldMutablePropertyTriggersInSubTree(this);
		}

		private static void InactivateAndFoldMutablePropertyTriggersInSubTree(Node subTree)
		{
            // Same walk as the activation variant, folding and inactivating the triggers of each
            // mutable property in non-frozen nodes.
            subTree.ForEachNonFrozenNodeInSubTree(node =>
			{
				IMutableProperty mutProp = node as IMutableProperty;
				if (mutProp != null)
				{
					mutProp.FoldAndInactivateMutablePropertyTriggers();
				}
			});
		}

        void INode.InactivateAndFoldMutablePropertyTriggersInSubTreeIgnoringEnqueuedToBeAttached(RestoreContext restoreContext)
		{
            InactivateAndFoldMutablePropertyTriggersInSubTreeIgnoringEnqueuedToBeAttached(restoreContext);
		}

        private void InactivateAndFoldMutablePropertyTriggersInSubTreeIgnoringEnqueuedToBeAttached(RestoreContext restoreContext)
		{
			// Enqueued and Frozen nodes stop the walk. An Attached mutable property keeps its
			// triggers active if restoreContext reports it changed in the current transaction, and
			// its children are still visited.
			switch (InternalNodeState)
			{
				case InternalNodeState.EnqueuedToBeAttached:
				case InternalNodeState.EnqueuedToBeFrozen:
				case InternalNodeState.Frozen:
					return;
				case InternalNodeState.Attached:
			        IMutableProperty mutProp = this as IMutableProperty;
			        if (mutProp != null && !restoreContext.HasBeenChangedInCurrentTransaction(mutProp))
			        {
			            mutProp.FoldAndInactivateMutablePropertyTriggers();
			        }
                    ForEachChild(node => node.InactivateAndFoldMutablePropertyTriggersInSubTreeIgnoringEnqueuedToBeAttached(restoreContext), true);
					break;
				default:
					throw ExceptionHelper.InvalidOperation("Unexpected node state '{0}'.", InternalNodeState);
			}
		}

        void INode.ForEachNonFrozenChild(Action<Node> action)
		{
			ForEachChild(action, false);
		}

        // Duplicate that carries the InstantHandle annotation.
		private void ForEachNonFrozenChild([InstantHandle] Action<Node> action)
		{
			ForEachChild(action, false);
		}

		/// <summary>
		/// Pre-order: the action sees a node before its children, frozen ones included. The share
		/// and unshare walks rely on this order.
		/// </summary>
		internal void ForEachNodeInSubTree([InstantHandle]Action<Node> action)
		{
			action(this);
			ForEachChild(node => node.ForEachNodeInSubTree(action), true);
		}

		/// <summary>
		/// Post-order, frozen ones included: children are handled before their owner, which the
		/// disposal walks rely on.
		/// </summary>
		internal void ForEachNodeInSubTreeBottomUp([InstantHandle] Action<Node> action)
		{
			ForEachChild(node => node.ForEachNodeInSubTreeBottomUp(action), true);
			action(this);
		}

		/// <summary>
		/// Pre-order over non-frozen children only. The root itself is always passed to the action,
		/// even when it is frozen.
		/// </summary>
		internal void ForEachNonFrozenNodeInSubTree([InstantHandle]Action<Node> action)
		{
			action(this);
			ForEachNonFrozenChild(node => node.ForEachNonFrozenNodeInSubTree(action));
		}

		internal void ForEachNonFrozenNodeInSubTree<TNode>([InstantHandle]Action<TNode> action) where TNode : Node
		{
			// The action runs only on nodes of type TNode, but the walk continues through nodes of
			// other types. For example, with TNode set to DocumentNode, an UndoableNode child is
			// skipped while its DocumentNode descendants still receive the action.
			TNode nodeCastedToT = this as TNode;
			if (nodeCastedToT != null)
			{
				action(nodeCastedToT);
			}
			ForEachNonFrozenChild(child => child.ForEachNonFrozenNodeInSubTree(action));
		}

	    #endregion

        CommandHistory IDocumentNodeOwner.GetCommandHistory()
        {
            return GetCommandHistory();
        }

        /// <summary>
        /// Gets the command history from the <see cref="IDocumentNodeOwner">owner</see> of this node.
        /// </summary>
        /// <returns>The command history, or null if the node has no owner.</returns>
        private CommandHistory GetCommandHistory()
        {
            // Climbs the owner chain until some owner supplies a history. A node without an owner
            // returns null.
            IDocumentNodeOwner owner = Owner;
            return owner != null ? owner.GetCommandHistory() : null;
        }

        void INode.AddOwner(IDocumentNodeOwner owner)
        {
            // Ownership is recorded in the current state object, so a state change carries the
            // recorded owners only as far as the new state copies them.
            NodeState.AddOwner(owner);
        }

        void INode.RemoveOwner(IDocumentNodeOwner owner)
        {
            NodeState.RemoveOwner(owner);
        }

        IDocumentNodeOwner IDocumentNodeOwner.Owner
        {
            get { return Owner; }
        }

        private IDocumentNodeOwner Owner
        {
            get { return NodeState.Owner; }
        }

        T INode.GetAncestor<T>()
        {
            return GetAncestor<T>();
        }

        private T GetAncestor<T>() where T : Node
        {
            // Starts at the direct owner, never at the node itself, and returns the first owner of
            // type T. For example, for a property owned by document node A, which is owned by B,
            // GetAncestor<DocumentNode> returns A. At the root it returns null.
            for (IDocumentNodeOwner owner = Owner; owner != null; owner = owner.Owner)
            {
                if (owner is T)
                    return (T)owner;
            }
            return null;
        }

        [ApiVersion("2.0")]
        object IServiceProvider.GetService(Type serviceType)
		{
			return GetService(serviceType);			
		}

		/// <summary>
		/// Gets a service of the given type from the owner of this node, or from the
		/// analysis services when the node has no owner.
		/// </summary>
		/// <param name="serviceType">The type of the service.</param>
		/// <returns>The service, or null if the node is disposed.</returns>
		[ApiVersion("2.0")]
		protected virtual object GetService(Type serviceType)
		{
			// A disposed node returns null without consulting anything. An unowned node falls back
			// to AnalysisServices. Otherwise the request is forwarded to the owner.
			if (this.InternalNodeState == InternalNodeState.Disposed)
				return null;
			var owner = Owner;
			return owner != null ? owner.GetService(serviceType) : AnalysisServices.GetService(serviceType);
		}

        /// <summary>
        /// Clones the node while at the same time fix cross reference pairs. Ambient Properties are also handled.
        /// </summary>
        /// <param name="dict">The dictionary of the nodes being cloned</param>
        /// <param name="targetState">The target context state for the result</param>
        /// <param name="sContext">A streaming context of state source and context source</param>
        /// <param name="dContext">A streaming context of state destination and destination source</param>
        /// <returns>The clone.</returns>
        Node INode.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
        {
            // The interface has no use for the resulting type, which matters only when a clone is
            // stored into a parent's SerializationInfo.
            Type notUsed;
            return Clone(dict, targetState, sContext, dContext, out notUsed);
        }

        internal static SerializationInfo CloneSerializationInfo(SerializationInfo originalInfo, Type thisType,
                                                                 CloneDict dict,
                                                                 PersistenceContextState targetState,
                                                                 StreamingContext sContext, StreamingContext dContext,
                                                                 bool occursInStandIn)
        {
            // Each entry is handled by the first matching kind, in this order: explicitly clonable
            // values, nodes, non-owning references, then everything else copied by reference.
            SerializationInfo result = new SerializationInfo(thisType, PersistenceManager.FormatterConverter);

            SerializationInfoEnumerator enumerator = originalInfo.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                object valueToCopy = entry.Value;
                Type typeToClone = entry.ObjectType;


                //cloning of IExplicitlyClonable
                IExplicitlyClonable clonable = valueToCopy as IExplicitlyClonable;
                if (clonable != null)
                {
                    // The cloned value keeps the entry's original declared type and is recorded in
                    // dict.Clonables.
                    Object clonedClonable = clonable.Clone(dict, targetState, sContext, dContext);
                    result.AddValue(entry.Name, clonedClonable, typeToClone);
                    dict.Clonables.Add((IExplicitlyClonable) clonedClonable);
                    continue;
                }

                //cloning of node 
                Node node = valueToCopy as Node;
                if (node != null)
                {
                    // A node that dict reports as being cloned is stored as the original reference
                    // instead of being cloned again.
                    if (dict.IsBeingCloned(node))
                    {
                        result.AddValue(entry.Name, node, typeToClone);
                        continue;
                    }
                    // With occursInStandIn set, a node outside the subtree being cloned that has
                    // left the New state is referenced as-is. New nodes and nodes inside the
                    // subtree are still copied.
                    if (occursInStandIn && !dict.IsPartOfSubtreeBeingCloned(node) &&
                        node.InternalNodeState != InternalNodeState.New)
                    {
                        result.AddValue(entry.Name, node, typeToClone);
                        continue;
                    }
                    Type targetType;
                    // The recursive clone may change type through a type transform, so the entry
                    // is stored with the clone's target type instead of the original one.
                    Node clonedNode = node.Clone(dict, targetState, sContext, dContext, out targetType);
                    result.AddValue(entry.Name, clonedNode, targetType);
                    continue;
                }

                //cloning of non node cross reference
                NonOwningReference crossRefValue = valueToCopy as NonOwningReference;
                if (crossRefValue != null)
                {
                    // A non-owning reference is unwrapped. The entry receives the referenced
                    // target, transformed first when it is a DocumentNode and a target transform
                    // is configured, stored with the reference's declared type.
                    object crossRefTarget = crossRefValue.Target;
                    DocumentNode crossRefNode = crossRefTarget as DocumentNode;
                    if (crossRefNode != null && dict.Transformations != null && dict.Transformations.CrossReferenceTargetTransform != null)
                    {
                        crossRefTarget = dict.Transformations.CrossReferenceTargetTransform(crossRefNode);
                    }
                    result.AddValue(entry.Name, crossRefTarget, crossRefValue.DeclaredType);
                    continue;
                }

                //cloning of other values
                result.AddValue(entry.Name, valueToCopy, typeToClone);
            }
            ((SerializationContext)sContext.Context).SerializationInfoCloned(originalInfo, result);
            return result;
        }

        private Node Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext, out Type targetType)
        {
            Type thisType = GetType();

            Node clone;
            // Memoized: a node reached twice while cloning returns the clone built the first time,
            // so shared references in the source graph stay shared in the copy.
            if (dict.OriginalToCloneMap.TryGetValue(this, out clone))
            {
                targetType = thisType;
                return clone;
            }

            SerializationInfo originalInfo = new SerializationInfo(thisType, PersistenceManager.FormatterConverter);
            // Serializes with the source context, which must carry a PersistenceContextBase, or
            // GetObjectData throws.
            GetObjectData(originalInfo, sContext);
            // The node is pushed before its entries are cloned and popped after its clone exists.
            // The map entry is added only at the end, so a reference back to this node during that
            // window is handled by the IsBeingCloned check.
            dict.PushNodeToClone(this);

            SerializationInfo resultInfo = CloneSerializationInfo(originalInfo, thisType, dict, targetState, sContext, dContext, false);

            targetType = thisType;
            if (dict.Transformations != null && dict.Transformations.TypeTransform != null)
            {
                targetType = dict.Transformations.TypeTransform(thisType, this, resultInfo);
            }

            // Rebuilds the clone through the deserializing constructor with the destination
            // context, using the possibly transformed type.
            clone = (Node)CloneInstantiatorCache.GetCloneInstantiator(targetType)(resultInfo, dContext);

            dict.PopNodeToClone(this);
            dict.OriginalToCloneMap.Add(this, clone);

            return clone;
        }

        internal delegate T ValueReader<T>();

        #region Snapshot MultiPlexer
        /// <summary>
        /// Returns this as INode so internal code can reach the explicitly implemented interface
        /// members.
        /// </summary>
        internal INode NodeInternals
        {
            get { return this; }
        }

        Node INode.CurrentSnapshot
        {
            get { return CurrentSnapshot; }
        }

        private Node CurrentSnapshot
        {
            get
            {
                // Null when the node has no multiplexor. Otherwise the multiplexor decides which
                // snapshot is current.
                SnapshotMultiplexor multiplexor = SnapshotMultiplexor;
                return multiplexor != null ? multiplexor.GetCurrentSnapshot() : null;
            }
        }

        SnapshotMultiplexor INode.SnapshotMultiplexor
        {
            get { return SnapshotMultiplexor; }
        }

        /// <summary>
        /// Unlike NodeState, only the exact Shared field state consults session overrides.
        /// SharedFrozen and SharedRuntimeAttached nodes always use the field.
        /// </summary>
        private SnapshotMultiplexor SnapshotMultiplexor
        {
            get
            {
                SnapshotMultiplexor multiplexorOverride;
                if (nodeState != null &&
                    nodeState.InternalNodeState == InternalNodeState.Shared &&
                    SessionOverrides.CurrentOverrides.TryGetSnapshotMultiplexor(this, out multiplexorOverride))
                {
                    return multiplexorOverride;
                }
                return snapshotMultiplexor;
            }
            set
            {
                if (nodeState != null &&
                    nodeState.InternalNodeState == InternalNodeState.Shared)
                {
                    SessionOverrides.CurrentOverrides.SetSnapshotMultiplexor(this, value);
                }
                else
                {
                    snapshotMultiplexor = value;
                }
            }
        }

        /// <summary>
        /// Same lookup as the SnapshotMultiplexor getter, except that the override is fetched
        /// through the unsafe accessor of the session overrides.
        /// </summary>
        internal SnapshotMultiplexor GetSnapshotMultiplexorUnsafe()
        {
            SnapshotMultiplexor multiplexorOverride;
            if (nodeState != null &&
                nodeState.InternalNodeState == InternalNodeState.Shared &&
                SessionOverrides.CurrentOverrides.TryGetSnapshotMultiplexorUnsafe(this, out multiplexorOverride))
            {
                return multiplexorOverride;
            }
            return snapshotMultiplexor;
        }

		void INode.DropSnapshots()
        {
            DropSnapshots();
        }

        private void DropSnapshots()
        {
            // Needs a multiplexor and does not tolerate null. Propagation to the owner and the
            // secondary owner happens only when DropSnapshot returns true, so the climb stops at
            // the first node whose drop reports false.
            if (this.SnapshotMultiplexor.DropSnapshot())
            {
                //optimization: just dropping snapshot once. Thereafter it is
                //assured that the direct owner (and direct owner only) will also drop its snapshots
                INode iNodeOwner = Owner as INode;
                if (iNodeOwner != null)
                {
                    iNodeOwner.DropSnapshots();
                }

                //Event copies are owned by its EventHandlers, and will 
                //report to drop snapshot requests to the handlers
                IKeyedCollectionEntry keyedCollectionEntry = this as IKeyedCollectionEntry;
                if (keyedCollectionEntry != null)
                {
                    keyedCollectionEntry.SecondaryOwner.DropSnapshots();
                }
            }
        }

        void INode.DropSnapshotOfThisNode()
        {
            DropSnapshotOfThisNode();
        }

        private void DropSnapshotOfThisNode()
        {
            // Tolerates null and drops only this node's snapshot, without notifying owners.
            SnapshotMultiplexor multiplexor = this.SnapshotMultiplexor;
            if (multiplexor != null)
            {
                multiplexor.DropSnapshot();
            }
        }

        int IDocumentNodeOwner.Generation
        {
            // Reads the generation kept in the snapshot info of the current state.
            // TryGetGeneration calls it on a live node's current snapshot.
            get { return SnapshotInfo.Generation; }
        }

		Node INode.CreateSnapshot(StreamingContext sContext, StreamingContext dContext)
		{
			return CreateSnapshot(sContext, dContext);
		}

        private Node CreateSnapshot(StreamingContext sContext, StreamingContext dContext)
        {
            // Memoized per multiplexor: while a current snapshot exists, the same object is
            // returned and no serialization happens.
            if (CurrentSnapshot != null)
            {
                return CurrentSnapshot;
            }

            Type type = this.GetType();
            SerializationInfo info = new SerializationInfo(type, PersistenceManager.FormatterConverter);
            GetObjectData(info, sContext);

            SerializationInfo otherInfo = new SerializationInfo(type, PersistenceManager.FormatterConverter);

            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            // Node entries are replaced by their own snapshots, and all other entries are copied
            // by reference. A child that already has a current snapshot contributes that same
            // object, so successive parent snapshots can share unchanged child snapshots.
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;
                Node node = entry.Value as Node;
                if (node != null)
                {
                    Node copy = node.CreateSnapshot(sContext, dContext);
                    otherInfo.AddValue(entry.Name, copy, entry.ObjectType);
                }
                else
                {
                    otherInfo.AddValue(entry.Name, entry.Value, entry.ObjectType);
                }
            }

            // The constructor builds a snapshot state only when dContext holds a
            // DeserializationContext in the Snapshot state. Any other context produces a node in
            // the state chosen by that branch.
            Node clone = (Node)CloneInstantiatorCache.GetCloneInstantiator(type)(otherInfo, dContext);

            IUndoableNodeCrossReferenceProperty crossReferenceProperty = this as IUndoableNodeCrossReferenceProperty;
            if (crossReferenceProperty != null)
            {
                // The snapshot of a cross reference property records the live target's
                // multiplexor, mirroring RuntimeAttachedFromConfiguredSubTree.
                DocumentNode target = crossReferenceProperty.Target;
                if (target != null)
                {
                    (clone as IUndoableNodeCrossReferenceProperty).SnapshotMultiplexorOfTargetNode = target.SnapshotMultiplexor;
                }
            }

            IUndoableCrossReferenceViewProperty undoableCrossReferenceViewProperty = this as IUndoableCrossReferenceViewProperty;
            if (undoableCrossReferenceViewProperty != null)
            {
                // A view property's snapshot receives the live property's map of value
                // multiplexors.
                ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueMultiplexors = undoableCrossReferenceViewProperty.GetSnapshotValueInfoMultiplexor();
                (clone as IUndoableCrossReferenceViewProperty).SetSnapshotValueInfoMultiplexor(valueMultiplexors);
            }

            SnapshotMultiplexor multiplexor = SnapshotMultiplexor;
            if (multiplexor == null)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to take a snapshot of a node which has no snapshot multiplexor.");
            }

            // The snapshot is registered with the live node's multiplexor and shares it.
            // GetHashCode relies on this to give snapshots their live node's hash code.
            multiplexor.Add(clone);
            clone.SnapshotMultiplexor = multiplexor;

            if (this is IUndoableNode)
            {
                // An undoable node's snapshot takes over the live node's validity span.
                clone.NodeState.AsSnapshotUndoableNodeState.ValiditySpan = NodeState.ValiditySpan;
            }

            IDocumentNode documentNode = this as IDocumentNode;
            if (documentNode != null)
            {
                // Document nodes transfer their node-specific state to the new snapshot last,
                // after multiplexor registration.
                documentNode.TransferStateToSnapshot((DocumentNode)clone);
            }

            return clone;
        }

        void INode.RemoveSnapshotOwner(IDocumentNodeOwner owner)
        {
            RemoveSnapshotOwner(owner);
        }

        private void RemoveSnapshotOwner(IDocumentNodeOwner owner)
        {
            // Owner bookkeeping for snapshots lives in the snapshot info of the state, not in the
            // node.
            SnapshotInfo.RemoveOwner(owner, this);
        }

        void INode.ReleaseAsCurrentSnapshot()
        {
            ReleaseAsCurrentSnapshot();
        } 

        private void ReleaseAsCurrentSnapshot()
        {
            // The snapshot info decides how this node stops being its multiplexor's current
            // snapshot.
            SnapshotInfo.ReleaseAsCurrentSnapshot(this);
        }
        #endregion

        internal virtual SnapshotMultiplexor CreateSnapshotMultiplexor()
        {
            // Virtual factory, so subclasses can supply a specialized multiplexor. Every creation
            // path in this class goes through it.
            return new SnapshotMultiplexor(this);
        }

        #region ValiditySpan
        void INode.CreateValiditySpansInSubTree()
        {
            CreateValiditySpansInSubTree();
        }

        /// <summary>
        /// Creates a validityspan and transfers information from the current validityspan. 
        /// Should only be called when an atomic node has been atomic blobed.
        /// </summary>
        private void CreateValiditySpansInSubTree()
        {
            // Pre-order over non-frozen nodes. Only undoable nodes create a validity span, and
            // other nodes just pass the walk on.
            IUndoableNode undoableNode = this as IUndoableNode;
            if (undoableNode != null)
            {
                undoableNode.CreateValiditySpan();
            }

            ForEachNonFrozenChild(node => node.CreateValiditySpansInSubTree());
        }
        #endregion

        /// <summary>
        /// Nodes use reference equality.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            // Sealed, so no subclass can introduce value equality. Two nodes are equal only when
            // they are the same object.
            return base.Equals(obj);
        }

        /// <summary>
        /// SnapshotNodes with the same live node has the same hash code.
        /// This fixes the problem with EventArgs in CompareErrorList, where two events
        /// are considered the same if they have the same EventArgs, and EventArgs use 
        /// the hashcode implemented in the base class object. Note that EventArgs have
        /// to be value equals as well. Using the same sorting algorithm across platform
        /// should at this point be ok after this change.
        /// </summary>
        public sealed override int GetHashCode()
        {
            // A snapshot hashes to its live node's hash code through the shared multiplexor, so
            // all snapshots of one live node hash alike. Other nodes use the object identity hash,
            // which stays consistent with reference equality.
            return NodeInternals.NodeState.IsSnapshot ? SnapshotMultiplexor.LiveNodeHashCode : base.GetHashCode();
        }

        #region Transaction
        internal T ReadTransaction<T>(ValueReader<T> valueReader)
        {
            // Snapshots require an open transaction on the current thread and then read directly.
            // New nodes read directly. Live and configuring states read through the
            // CommandHistory. Any other state, such as Frozen, Detached or Disposed, throws.
            switch (InternalNodeState)
            {
                case InternalNodeState.Snapshot:
                case InternalNodeState.SharedSnapshot:
                    ThreadTransactionInfo.ValidateTransactionIsOpen();
                    return valueReader();

                case InternalNodeState.RuntimeAttached:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                case InternalNodeState.SharedRuntimeAttached:
                    // Inside an open transaction that does not operate on live, runtime states
                    // read directly. Otherwise the read goes through the CommandHistory.
                    if (ThreadTransactionInfo.HasOpenTransaction && !ThreadTransactionInfo.CurrentInfo.OperatesOnLive)
                    {
                        return valueReader();
                    }
                    //the document might be opened by an undoable node copy belonging to another document:
                    return CommandHistory.ReadTransaction(valueReader);

                case InternalNodeState.New:
                    return valueReader();

                case InternalNodeState.Configuring:
                case InternalNodeState.Attached:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Shared:
                    return CommandHistory.ReadTransaction(valueReader);

                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to start ReadTransaction in state '{0}'.", this.InternalNodeState);
            }
        }

        void INode.InternalTransaction(Executor executor)
        {
            InternalTransaction(executor, false, false);
        }

        void INode.InternalTransaction(Executor executor,
                                       bool rollbackNestedInternalTransactionAtException,
                                       bool isStreamingProperty)
        {
            InternalTransaction(executor, rollbackNestedInternalTransactionAtException, isStreamingProperty);
        }

        private void InternalTransaction(Executor executor,
                                         bool rollbackNestedInternalTransactionAtException,
                                         bool isStreamingProperty)
        {
            // Cancellation is checked before any transaction opens, so cancelled work never starts
            // one.
            ProgressService.CurrentProgress.CheckCancel();

            using (TransactionHandle transactionHandle = BeginInternalTransaction(rollbackNestedInternalTransactionAtException, isStreamingProperty))
            {
                // The handle is flagged only after executor returns. If executor throws, the
                // handle is disposed unflagged.
                executor();
                transactionHandle.FlagForCommit();
            }
        }

        /// <summary>
        /// This method is used internally for allowing changes to be done without the need for undo, and hence no data strutures allocated for this.
        /// </summary>
        TransactionHandle INode.BeginInternalTransaction()
        {
            return BeginInternalTransaction(false, false);
        }

        //This method starts a sticky transaction with the configured guid. The transaction might be used from another thread
        //than the one in which it is started.
        TransactionHandle INode.BeginStickyTransaction(Guid guid)
        {
            return CommandHistory.BeginStickyTransaction(guid);
        }

        internal TransactionHandle BeginInternalTransaction(bool rollbackNestedInternalTransactionAtException,
                                                            bool isStreamingProperty)
        {
            // New and ConfiguringForRuntimeAttach nodes get a dummy handle. Live, configuring and
            // frozen states open a real internal transaction unless a runtime or facade property
            // is being evaluated. Every other state, snapshots and runtime-attached included,
            // throws.
            switch (this.InternalNodeState)
            {
                case InternalNodeState.New:
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    //Do nothing when starting transactions on nodes that are not attached
                    return TransactionHandle.CreateDummyHandle();

                case InternalNodeState.Configuring:
                case InternalNodeState.Attached:
                case InternalNodeState.Frozen:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Shared:
                case InternalNodeState.SharedFrozen:
                    if (ThreadTransactionInfo.IsEvaluatingRuntimeOrFacadeProperty)
                    {
                        throw ExceptionHelper.InvalidOperation("The document may not be modified while a runtime or facade property is evaluated.");
                    }
                    return CommandHistory.BeginInternalTransaction(rollbackNestedInternalTransactionAtException, isStreamingProperty);

                default:
                    throw InvalidStateError("start an internal transaction");
            }
        }

        private InvalidOperationException InvalidStateError(string operation)
        {
            return FailEarlyHelper.InvalidStateError(operation, this);
        }

        void INode.ExecuteCommand(UndoableCommandBase command)
        {
            ExecuteCommand(command);
        }

        private void ExecuteCommand(UndoableCommandBase command)
        {
            // A null command is rejected before the state is inspected.
            Robustness.ValidateArgumentNotNull("command", command);

            switch (InternalNodeState)
            {
                // Configuring nodes execute the command immediately, invalidate the runtime nodes
                // of the changed property as a modification of live, and then dispose the command
                // if it is disposable.
                case InternalNodeState.Configuring:
                    command.Execute();
				    ChangedProperty changedProperty = command.GetChangedProperty();
					if (changedProperty != null)
					{
						changedProperty.Node.DocumentNodeInternals.InvalidateRuntimeNodes(changedProperty.PropertyName, changedProperty.DocumentViewKey, InvalidationLevel.NotValidInLive, InvalidationReason.ModificationOfLive);
					}
					var disposable = command as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                    break;
                // Same sequence as Configuring, except the invalidation reason marks a
                // modification made during configuration for runtime attach.
                case InternalNodeState.ConfiguringForRuntimeAttach:
                    command.Execute();
					ChangedProperty changedPropertyForRuntimeAttach = command.GetChangedProperty();
					if (changedPropertyForRuntimeAttach != null)
					{
                        changedPropertyForRuntimeAttach.Node.DocumentNodeInternals.InvalidateRuntimeNodes(changedPropertyForRuntimeAttach.PropertyName, changedPropertyForRuntimeAttach.DocumentViewKey, InvalidationLevel.NotValidInLive, InvalidationReason.ModificationOfConfiguringForRuntimeAttach);
					}

                    var runtimeDisposable = command as IDisposable;
                    if (runtimeDisposable != null)
                    {
                        runtimeDisposable.Dispose();
                    }
                    break;
                case InternalNodeState.Attached:
                case InternalNodeState.Frozen:
                case InternalNodeState.Reconfiguring:
                case InternalNodeState.Shared:
                case InternalNodeState.SharedFrozen:
                    // Live, frozen and reconfiguring nodes hand the command to the CommandHistory,
                    // which runs it inside a transaction.
                    CommandHistory.Transaction(command);
                    break;
                case InternalNodeState.New:
                    // New nodes execute and dispose the command with no transaction and no
                    // invalidation of runtime nodes.
                    command.Execute();
                    var newDisposable = command as IDisposable;
                    if (newDisposable != null)
                    {
                        newDisposable.Dispose();
                    }
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to execute a Transaction in state '{0}'.", this.InternalNodeState);
            }
        }
        #endregion Transaction

        #region Teardown Internal Event Handlers
        void INode.TeardownInternalEventHandlersInSubTree()
        {
            TeardownInternalEventHandlersInSubTree();
        }

        private void TeardownInternalEventHandlersInSubTree()
        {
            switch (this.InternalNodeState)
            {
                // Drops this node's snapshot, tears down its own handlers if it is a document
                // node, and then recurses into non-frozen children. A child in any state other
                // than Attached, Shared or EnqueuedToBeAttached throws.
                case InternalNodeState.Attached:
                    DropSnapshotOfThisNode();
                    IDocumentNode documentNode = this as IDocumentNode;
                    if (documentNode != null)
                    {
                        documentNode.TearDownInternalEventHandlersOfThisNode();
                    }
                    ForEachNonFrozenChild(node => node.TeardownInternalEventHandlersInSubTree());
                    break;

                case InternalNodeState.EnqueuedToBeAttached:
                    //The only structure in the enqueued to be attached state which should have event handlers is the
                    //root of the sub tree. And the root is handled in the "Attached" state above with the TeardownInternalEvent call.
                    //So only go down to attached nodes, and not further down..
                    break;

                case InternalNodeState.Shared:
                    //The only shared sub tree which should teardown is an Attached subtree
                    //When unsharing, resharing etc. the sub tree will be in the Attached state.
                    //So for the Shared state, only shared node should be able to tear down.
                    DropSnapshotOfThisNode();
                    IDocumentNode documentNodeShared = this as IDocumentNode;
                    if(documentNodeShared !=null)
                    {
                        documentNodeShared.TearDownInternalEventHandlersOfThisNode();
                    }
                    ForEachNonFrozenChild(node => node.TeardownInternalEventHandlersInSubTree());
                    break;

                default:
                    throw ExceptionHelper.InvalidOperation("Attempt to tear down internal event handlers on a node that is in state '{0}'.", this.InternalNodeState);
            }
        }
        #endregion Teardown Internal Event Handlers
        #region CommandHistory
        CommandHistory INode.CommandHistory
        {
            get { return this.CommandHistory; }
        }

        /// <summary>
        /// Gets the <see cref="CommandHistory">transaction context</see> for this node.
        /// </summary>
        internal CommandHistory CommandHistory
        {
            // A node with a multiplexor takes the history of the current session overrides, and
            // gets null when there are none. A node without a multiplexor climbs the owner chain.
            get { return this.SnapshotMultiplexor != null ? SessionOverrides.CurrentOverrides?.CommandHistory : ((IDocumentNodeOwner) this).GetCommandHistory(); }
        }
        #endregion CommandHistory

        void INode.CreateSnapshotMultiplexorsInSubTree()
        {
		    this.CreateSnapshotMultiplexorsInSubTree();
        }

        private void CreateSnapshotMultiplexorsInSubTree()
        {
            //multiplexor might exist if this node is created as part of a RebaseAction
            //In this case, the snapshot multiplexor will be non-null, but might have been shared
            if (this.SnapshotMultiplexor == null || SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext == null)
            {
                this.SnapshotMultiplexor = CreateSnapshotMultiplexor();
            }
            ForEachNonFrozenChild(node => node.CreateSnapshotMultiplexorsInSubTree());
        }

        internal virtual bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty, bool isUndoableProperty)
        {
            // The base implementation returns true for every input, and overrides decide
            // otherwise.
            return true;
        }

        [Protected]
        internal virtual IPropertyMonitor<T> GetAmbientProperty<T>(AmbientPropertyName ambientPropertyName)
        {
            // Ambient properties resolve by climbing to the nearest Node owner. For example, a
            // property owned by a node that defines the ambient property gets that node's monitor,
            // and a missing or non-Node owner yields null.
            Node node = Owner as Node;
            return node != null ? node.GetAmbientProperty<T>(ambientPropertyName) : null;
        }

        internal static bool TryGetGeneration(Node node, out int generation)
        {
            // Without a current snapshot the generation is reported as -1 and the method returns
            // false. Otherwise it returns the generation of that snapshot, not of the live node.
            Node snapshotNode = node.NodeInternals.CurrentSnapshot;
            if(snapshotNode == null)
            {
                generation = -1;
                return false;
            }

            generation = snapshotNode.NodeInternals.Generation;
            return true;
        }
    }
}
