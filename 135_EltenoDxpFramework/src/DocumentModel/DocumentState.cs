/*
 * Captures the changed part of a document tree as a compressed byte package and can later replay
 * it onto a tree, or build an inverse package holding the values it would overwrite.
 * CreateFromDocument walks the tree with FindModifiedNodesInTree to collect one PersistedChange
 * per changed property, plus optional per-node extra state, along with the nodes inside each
 * change's serialized subtree and the node ids each change needs. Build then computes ordering
 * dependencies between changes, and PackSerializer writes a Serializer and its embedded resources
 * into a zip held in packedData. ApplyTo reverses the path: FindDestinationNodes indexes the live
 * tree, Serializer.Instantiate rebuilds the changes in dependency order, dropping those whose
 * nodes are absent, and a visitor applies them inside a transaction. ChangeCollector holds back
 * notifications until every state is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Services;


namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// The only instance data is packedData; the private constructor means instances come only from
	/// the factory members of this class.
	/// </summary>
	[PersistenceVersion(1, 0)]
	[Serializable]
	class DocumentState
	{
		/// <summary>
		/// Walks from the node up through its DocumentNode ancestors and returns false as soon as
		/// the node or any ancestor carries the not-persisted marker. A node counts as persisted
		/// only when its whole chain up to the root is clear; a null node yields true.
		/// </summary>
		public static bool IsSubtreePersisted(DocumentNode node)
		{
			for (; node != null; node = node.GetAncestor<DocumentNode>())
			{
				if (NotPersistedAttributeHelper.SetForType(node.GetType()))
				{
					// Root of pruned sub-tree found
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks three interfaces independently, so a node implementing more than one contributes
		/// targets from each. Null targets are dropped. With allViews the view property contributes
		/// Targets from every view, otherwise only its current Target. The result is a new list,
		/// possibly empty.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static List<DocumentNode> GetCrossReferences(Node node, bool allViews)
		{
			List<DocumentNode> ret = new List<DocumentNode>();

			IUndoableNodeCrossReferenceProperty undoableProperty = node as IUndoableNodeCrossReferenceProperty;
			if (undoableProperty != null)
			{
				if (undoableProperty.Target != null)
				{
					ret.Add(undoableProperty.Target);
				}
			}
			IUndoableCrossReferenceViewProperty viewProperty = node as IUndoableCrossReferenceViewProperty;
			if (viewProperty != null)
			{
				// Possibility of null cross references inside collections (which will be filtered)
				if (allViews)
				{
					foreach (DocumentNode target in viewProperty.Targets)
					{
						if (target != null)
							ret.Add(target);
					}
				}
				else if (viewProperty.Target != null)
				{
					ret.Add(viewProperty.Target);
				}
			}

			IUndoableCrossReferenceList undoableListProperty = node as IUndoableCrossReferenceList;
			if(undoableListProperty != null)
			{
				foreach (DocumentNode target in undoableListProperty.Targets)
				{
					if (target != null)
						ret.Add(target);
				}
			}

			return ret;
		}

		/// <summary>
		/// The not-persisted marker is checked on the node's own type only, while the
		/// exclude-subtree marker is checked on the node and on every DocumentNode above it. A node
		/// is therefore left out of the state when it, or any document node enclosing it, excludes
		/// its subtree.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static bool IncludeInState(DocumentNode node)
		{
			Type nodeType = node.GetType();

			if (NotPersistedAttributeHelper.SetForType(nodeType))
			{
				return false;
			}

			do
			{
				if (ExcludeSubtreeFromStateAttribute.SetForType(node.GetType()))
				{
					return false;
				}
				node = node.GetAncestor<DocumentNode>();
			}
			while (node != null);

			return true;
		}

		/// <summary>
		/// Clears the new flag on document nodes and the changed flag on undoable nodes across the
		/// whole tree, recursing through every child. This sets the baseline that
		/// CreateFromDocument later compares against; nodes of other kinds are only traversed.
		/// </summary>
		public static void InitializeDocument(Node root)
		{
			DocumentNode aDocumentNode = root as DocumentNode;
			if (aDocumentNode != null)
			{
				// Ensure new-flag is reset for all document nodes
				aDocumentNode.ClearNewFlag();
			}

			// Ensure changed flag is reset for all undoable nodes
			IUndoableNodeBase undoableNodeBase = root as IUndoableNodeBase;
			if (undoableNodeBase != null)
			{
				undoableNodeBase.ClearChangedFlag();
			}

			// Recurse down the tree
			root.ForEachChild(delegate(Node child)
			{
				InitializeDocument(child);
			}, false);
		}

		private DocumentState() { }

        /// <summary>
        /// These delegates let the same tree walk run either against the live new and changed flags
        /// or against the sets that CreateInverse builds.
        /// </summary>
        internal delegate bool IsDocumentNodeNewDelegate(DocumentNode documentNode);
        internal delegate bool IsUndoableNodeChangedDelegate(UndoableNodeBase undoableNodeBase, bool allViews);
        internal delegate void PropertyStateVisitor(DocumentNode documentNode, UndoableNodeBase destination, object state);


        internal static bool IsDocumentNodeNew(DocumentNode documentNode)
        {
            return documentNode.New;
        }

        /// <summary>
        /// Declared against IUndoableNodeBase; the method group still converts to
        /// IsUndoableNodeChangedDelegate because that delegate passes an UndoableNodeBase, which is
        /// accepted here.
        /// </summary>
        internal static bool IsUndoableNodeChanged(IUndoableNodeBase undoableNodeBase, Boolean allViews)
        {
            return undoableNodeBase.GetChanged(allViews);
        }

		/// <summary>
		/// Records the modifications made since InitializeDocument. The root doubles as the
		/// IServiceProvider handed to Build for serialization. With allViews false only the current
		/// view's values are captured.
		/// </summary>
		public static DocumentState CreateFromDocument(DocumentNode root, bool allViews = false)
		{
			return CreateFromDocumentInternal(root, IsDocumentNodeNew, IsUndoableNodeChanged, allViews);
		}

		private static DocumentState CreateFromDocumentInternal(
			DocumentNode root,
            IsDocumentNodeNewDelegate isDocumentNodeNew,
            IsUndoableNodeChangedDelegate isUndoableNodeChanged,
            Boolean allViews)
		{
			// Bucket/classify all changed properties according to its document node
			List<PersistedChange> changes = new List<PersistedChange>();

			// Maps each node in a serialized subtree to the change that owns the subtree
			Dictionary<Node, PersistedChange> persistedSubset = new Dictionary<Node, PersistedChange>();

			// Document nodes outside the serialized subtrees that a change depends on are referenced
			// by their document node id
			Dictionary<PersistedChange, Set<Guid>> idDependencies = new Dictionary<PersistedChange, Set<Guid>>();

			// Bucket all properties (and document nodes) according to where they have been serialized (their node id).
			FindModifiedNodesInTree(root, changes, persistedSubset, idDependencies, null, isDocumentNodeNew, isUndoableNodeChanged, allViews);

			// FindModifiedNodesInTree must run first, because Build consumes the changes, subtree
			// map and id dependencies it filled. The changes array keeps tree-walk order.
			DocumentState documentState = new DocumentState();
			documentState.Build(changes.ToArray(), persistedSubset, idDependencies, root, allViews);
			return documentState;
		}

		/// <summary>
		/// Replays this state against root without applying it, to learn which properties it would
		/// touch and which document nodes it would remove. It then snapshots root with those sets
		/// standing in for the flags. Nodes the forward state would remove count as new, so they
		/// are serialized whole rather than referenced by id and can be recreated on undo. The
		/// snapshot reads root's current values, so it reflects the tree as it is when this is
		/// called.
		/// </summary>
		public DocumentState CreateInverse(DocumentNode root, bool allViews)
		{
			// An empty state inverts to another empty state, using the same one-zero-byte marker
			// that Build writes.
			if (Empty)
				return new DocumentState { packedData = new byte[1] { 0 } };

			Set<DocumentNode> removedNodes = new Set<DocumentNode>();
			Set<UndoableNodeBase> changedNodes = new Set<UndoableNodeBase>();

			UnpackAndVisitChangedState(root, delegate(DocumentNode parent, UndoableNodeBase destination, object propertyState)
			{
				if (destination != null)
				{
					changedNodes.Add(destination);
					// Asks the property which document nodes applying the incoming state would
					// drop; a null answer adds nothing.
					IList<DocumentNode> oldRemovedNodes = destination.UndoableNodeBaseInternals.GetRemovedDocumentNodes(propertyState);
					if (oldRemovedNodes != null)
					{
						removedNodes.AddRange(oldRemovedNodes);
					}
				}
			});

            IsDocumentNodeNewDelegate isDocumentNodeNewDelegate = delegate(DocumentNode documentNode)
            {
                return removedNodes.Contains(documentNode);
            };

            // The allViews argument is ignored here; membership in changedNodes alone decides
            // whether a property counts as changed.
            IsUndoableNodeChangedDelegate isUndoableNodeChangedDelegate = delegate(UndoableNodeBase undoableNode, bool allViewsDummy)
            {
                return changedNodes.Contains(undoableNode);
            };

            return CreateFromDocumentInternal(root, isDocumentNodeNewDelegate, isUndoableNodeChangedDelegate, allViews);
		}

		/// <summary>
		/// Outside any serialized subtree, parentChangeOwner is null. When an undoable child of a
		/// document node has changed, a PersistedChange is created for it and becomes the owner of
		/// everything below that child. Every DocumentNode and UndoableNodeBase inside an owned
		/// subtree is mapped to its owner in persistedSubset. Example: property P of node N1
		/// changes and holds a new node N2 and an existing node N3. Then N2 is mapped to P's
		/// change, while N3 is only recorded as an id dependency, and its own changed properties
		/// become separate changes.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void FindModifiedNodesInTree(Node node,
			List<PersistedChange> changes,
			Dictionary<Node, PersistedChange> persistedSubset,
			Dictionary<PersistedChange, Set<Guid>> idDependencies,
			PersistedChange parentChangeOwner,
			IsDocumentNodeNewDelegate isDocumentNodeNew,
			IsUndoableNodeChangedDelegate isUndoableNodeChanged,
            Boolean allViews)
		{
			DocumentNode dn = node as DocumentNode;
			// An excluded document node stops the walk, so nothing beneath it is recorded.
			if (dn != null && !IncludeInState(dn))
			{
				return;
			}

			IDocumentNodeState iDocumentNodeState = dn as IDocumentNodeState;

			// True for an existing, not-new document node reached inside another change's subtree.
			// Such a node is referenced by its id instead of being stored. The owner is then reset
			// to null, so change detection starts afresh at this node.
			bool serializeNode = (dn != null && parentChangeOwner != null && !isDocumentNodeNew(dn));

			if (serializeNode)
			{
				Set<Guid> idSet = null;
				if (!idDependencies.TryGetValue(parentChangeOwner, out idSet))
				{
					idSet = new Set<Guid>();
					idDependencies.Add(parentChangeOwner, idSet);
				}
				idSet.Add(dn.DocumentNodeId);
				parentChangeOwner = null;
			}

			// Read after the possible reset, so a node referenced by id is itself kept out of
			// persistedSubset.
			bool addSubtree = (parentChangeOwner != null);
			bool documentNodeHasChangedProperties = false;

			node.ForEachChild(delegate(Node child)
			{
				PersistedChange childrensOwner = null;
			
				UndoableNodeBase childAsUndoable = (child as UndoableNodeBase);
				// New changes start only outside an owner; inside a subtree the property's value
				// is already part of the owner's serialized state.
				if (parentChangeOwner == null && dn != null && childAsUndoable != null && isUndoableNodeChanged(childAsUndoable, allViews))
				{
					if (iDocumentNodeState == null || iDocumentNodeState.IncludePropertyInState(childAsUndoable))
					{
						childrensOwner = new PersistedChange(dn, childAsUndoable, allViews);
						changes.Add(childrensOwner);
						documentNodeHasChangedProperties = true;
					}
				}

				// Properties that the node's IDocumentNodeState excludes are neither recorded nor
				// descended into; all other children are walked.
				if (childAsUndoable == null || iDocumentNodeState == null || iDocumentNodeState.IncludePropertyInState(childAsUndoable))
				{
					// An inherited owner wins; otherwise the child's subtree belongs to the change
					// just created for it, or to none.
					FindModifiedNodesInTree(child, changes, persistedSubset, idDependencies, parentChangeOwner ?? childrensOwner, isDocumentNodeNew, isUndoableNodeChanged, allViews);
				}
			}, true);

			// Recorded after the children, so the map is filled in post-order. Only DocumentNode
			// and UndoableNodeBase nodes become keys.
			if (addSubtree)
			{
				// Add this document node to the set of nodes in the sub tree
				if (dn != null || (node as UndoableNodeBase) != null)
				{
					persistedSubset.Add(node, parentChangeOwner);
				}
			}

			// Extra node-level state is recorded whenever the node has its own changed properties
			// or lies inside an owned subtree. It is stored as a separate change under
			// DocumentNodeStateIdentifier and follows the node's property changes in the list.
			if ((documentNodeHasChangedProperties || addSubtree) && dn != null)
			{
				if (iDocumentNodeState != null)
				{
					object data = iDocumentNodeState.GetAdditionalStateData();
					if (data != null)
					{
						changes.Add(new PersistedChange(dn, data));
					}
				}
			}
		}

		/// <summary>
		/// Makes three passes. First, every change gets an id set, and each property change depends
		/// on its own node's id, so it is dropped on apply when that node is missing. Second, each
		/// cross reference from a serialized node either links its owning change to the target's
		/// owning change or adds the target's id. Third, a change attached to a document node that
		/// lies inside another change's subtree depends on that owner, so it is applied after the
		/// owner has recreated the node.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void FindDependencies(
			PersistedChange[] changes,
			Dictionary<Node, PersistedChange> persistedSubset,
			Dictionary<PersistedChange, Set<PersistedChange>> changeDependencies,
			Dictionary<PersistedChange, Set<Guid>> idDependencies,
            Boolean allViews)
		{
			// Set up id dependencies for change/state data belonging to document nodes
			foreach (PersistedChange persistedChange in changes)
			{
				Set<Guid> idSet = null;
				if (!idDependencies.TryGetValue(persistedChange, out idSet))
				{
					idSet = new Set<Guid>();
					idDependencies.Add(persistedChange, idSet);
				}
				// Only property changes get the dependency on their own node id; node-level state
				// entries get no such entry here.
				if (!persistedChange.IsDocumentNodeState)
				{
					idSet.Add(persistedChange.DocumentNodeId);
				}
			}

			// Handles dependencies from serialized document nodes and properties to other properties and document nodes
			foreach (KeyValuePair<Node, PersistedChange> kv in persistedSubset)
			{
				IEnumerable<DocumentNode> crossReferences = GetCrossReferences(kv.Key, allViews);
                foreach (DocumentNode crossReference in crossReferences)
                {
                    PersistedChange cross= kv.Value; // owner of subtree containing cross reference
                    PersistedChange target = null; // lookup target subtree owner
                    if (persistedSubset.TryGetValue(crossReference, out target))
					{
						// References within the same subtree are serialized together and need no
						// ordering.
						if (cross != target)
						{
							Set<PersistedChange> crossSet = null;
							if (!changeDependencies.TryGetValue(cross, out crossSet))
							{
								crossSet = new Set<PersistedChange>();
								changeDependencies.Add(cross, crossSet);
							}
							crossSet.Add(target);
						}
					}
					else
					{
						// Targets outside every subtree add an id requirement only when their
						// whole ancestor chain is persisted.
						if (IsSubtreePersisted(crossReference))
						{
							// The indexer relies on the first pass having created a set for every
							// change, and every subtree owner is one of those changes.
							idDependencies[cross].Add(crossReference.DocumentNodeId);
						}
					}
				}
			}

			// Map to convert from a document node id to the change owning its subtree
			Dictionary<Guid, PersistedChange> mapDocumentNodeToStateChange = new Dictionary<Guid, PersistedChange>();

			foreach (KeyValuePair<Node, PersistedChange> kv in persistedSubset)
			{
				DocumentNode documentNode = kv.Key as DocumentNode;
				if (documentNode != null)
				{
					// Add requires each document node id to appear at most once among the subtree
					// nodes.
					mapDocumentNodeToStateChange.Add(documentNode.DocumentNodeId, kv.Value);
				}
			}

			// Document node change/state data is dependent upon all other change/state data in it's subtree
			foreach (PersistedChange persistedChange in changes)
			{
				PersistedChange subtreeOwner;

				// Example: change A stores property P of N1, whose subtree holds the new node N2,
				// and B is N2's node-level state. N2's id maps to A, so B gets A as a dependency.
				if (mapDocumentNodeToStateChange.TryGetValue(persistedChange.DocumentNodeId, out subtreeOwner))
				{
					Set<PersistedChange> set = null;
					if (!changeDependencies.TryGetValue(persistedChange, out set))
					{
						set = new Set<PersistedChange>();
						changeDependencies.Add(persistedChange, set);
					}
					set.Add(subtreeOwner);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal void Build(
			PersistedChange[] changes,
			Dictionary<Node, PersistedChange> persistedSubset,
			Dictionary<PersistedChange, Set<Guid>> idDependencies,
			IServiceProvider serviceProvider,
            Boolean allViews)
		{
			// FindDependencies fills changeDependencies and adds to idDependencies before the
			// Serializer turns both into its item list.
			Dictionary<PersistedChange, Set<PersistedChange>> changeDependencies = new Dictionary<PersistedChange, Set<PersistedChange>>();
			FindDependencies(changes, persistedSubset, changeDependencies, idDependencies, allViews);

			DocumentState.Serializer serializer = new DocumentState.Serializer(changes, persistedSubset.Keys, changeDependencies, idDependencies, serviceProvider);

			// An empty result is stored as a single zero byte, which Empty treats as having no
			// content.
			if (changes.Length == 0)
			{
				// Empty
				packedData = new byte[1] { 0 };
				return;
			}

			packedData = PackSerializer(serializer);
		}

		/// <summary>
		/// Forwards to the node's IDocumentNodeState when it implements that interface; otherwise
		/// nothing happens.
		/// </summary>
		private static void OnPropertyStateChanged(DocumentNode dn, Set<UndoableNodeBase> properties, object additionalData)
		{
			IDocumentNodeState documentNodeState = dn as IDocumentNodeState;
			if (documentNodeState != null)
			{
				documentNodeState.OnPropertyStateChanged(properties, additionalData);
			}
		}

		/// <summary>
		/// Indexes every document node by its id, and every UndoableNodeBase that is a direct child
		/// of a document node by the pair of that node's id and the property name. Dictionary.Add
		/// throws on a repeat, so both keys must be unique within the tree.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void FindDestinationNodes(
			Node node,
			Dictionary<Guid, DocumentNode> documentNodes,
			Dictionary<Pair<Guid, string>, UndoableNodeBase> destinationProperties)
		{
			DocumentNode dn = (node as DocumentNode);
			if (dn != null)
			{
				documentNodes.Add(dn.DocumentNodeId, dn);
			}

			node.ForEachChild(delegate(Node child)
			{
				if (dn != null)
				{
					UndoableNodeBase nodeProperty = child as UndoableNodeBase;
					if (nodeProperty != null)
					{
						destinationProperties.Add(new Pair<Guid, string>(dn.DocumentNodeId, nodeProperty.Name), nodeProperty);
					}
				}

				FindDestinationNodes(child, documentNodes, destinationProperties);
			}, true);
		}

		/// <summary>
		/// Reads the zip that PackSerializer writes. The content-bytes entry with suffix 0 is bound
		/// as object 0 in the deserialization context before serializer.xml is read, so the
		/// fragment's content resolves to it. Each embeddedResource.N entry whose N parses and
		/// falls inside the resource array is then attached to resource N. Any other name is
		/// ignored.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static DocumentState.Serializer UnpackSerializer(byte[] packedData)
		{
			using (MemoryStream stream = new MemoryStream(packedData))
			using (ZipReader zipReader = new ZipReader(stream, false))
			{
				if (zipReader.ContainsEntry("fragment2"))
					throw new SerializationException("Legacy state encountered which cannot be applied.");

				DeserializationContext context = new Persistence.DeserializationContext();
				StreamingContext streamingContext = new StreamingContext(StreamingContextStates.Persistence, context);

				using (Stream contentBytes = zipReader.Stream4Entry(ZipIdentifierEmbeddedContentBytes + 0))
				{
					if (contentBytes == null)
						throw new SerializationException("Expected embedded resource " + ZipIdentifierEmbeddedContentBytes + 0);

					EmbeddedResource embeddedResource = new EmbeddedResource("ContentBytes");
					embeddedResource.SetZipStream(contentBytes, contentBytes.Length);
					context.BindObject<EmbeddedResource>(0, embeddedResource);

					NotBinaryFormatter serializer = new NotBinaryFormatter(streamingContext);

					DocumentState.Serializer rv;
					using (Stream serializerStream = zipReader.Stream4Entry(ZipIdentifierSerializerXml))
					{
						rv = (DocumentState.Serializer)serializer.Deserialize(serializerStream);
					}

					// The resource array exists before any data is attached, because the
					// Serializer's deserialization constructor recreates resources by name only.
					KeyValuePair<long, EmbeddedResource>[] resources = rv.EmbeddedResources;
					foreach (var name in zipReader.GetEntries())
					{
						int index;
						if (name.StartsWith(ZipIdentifierEmbeddedResource, StringComparison.Ordinal) &&
							int.TryParse(name.Substring(ZipIdentifierEmbeddedResource.Length), out index) &&
							(index >= 0) && (index < resources.Length))
						{
							using (Stream resourceStream = zipReader.Stream4Entry(name))
							{
								EmbeddedResource resource = resources[index].Value;
								resource.SetZipStream(resourceStream, resourceStream.Length);
								// Called while the entry is still open, since the zip and the
								// memory stream are disposed when this method returns.
								resource.MoveZipEntryToTempFileIfUnread();
							}
						}
					}
					return rv;
				}
			}
		}

		/// <summary>
		/// Writes serializer.xml first, then each scheduled resource as contentBytes.xml.N, then
		/// each of the serializer's embedded resources as embeddedResource.N. The validation
		/// requires exactly one scheduled resource, which UnpackSerializer reads back with suffix
		/// 0. Suffixes use the invariant culture, so resource i always maps back to position i on
		/// read.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static byte[] PackSerializer(DocumentState.Serializer serializer)
		{
			using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
			{
				using (ZipWriter zipWriter = new ZipWriter(stream, true))
				{
					SerializationContext context = new SerializationContext(null, null, null);
					StreamingContext streamingContext = new StreamingContext(StreamingContextStates.Persistence, context);
					NotBinaryFormatter formatter = new NotBinaryFormatter(streamingContext);

					using (Stream serializerStream = zipWriter.Stream4Entry(ZipIdentifierSerializerXml))
						formatter.Serialize(serializerStream, serializer);

					KeyValuePair<long, EmbeddedResource>[] embeddedResources = context.GetScheduledEmbeddedResources();
					Robustness.Validate(embeddedResources.Length == 1, "Unexpected number of embedded resources in the Serializer");
					for (int i = 0; i < embeddedResources.Length; ++i)
					{
						using (Stream resourceStream = embeddedResources[i].Value.OpenRead())
						using (Stream zipStream = zipWriter.Stream4Entry(ZipIdentifierEmbeddedContentBytes + i.ToString(System.Globalization.CultureInfo.InvariantCulture)))
							resourceStream.CopyTo(zipStream);
					}

					KeyValuePair<long, EmbeddedResource>[] additionalResources = serializer.EmbeddedResources;
					for (int i = 0; i < additionalResources.Length; ++i)
					{
						using (Stream resourceStream = additionalResources[i].Value.OpenRead())
						using (Stream zipStream = zipWriter.Stream4Entry(ZipIdentifierEmbeddedResource + i.ToString(System.Globalization.CultureInfo.InvariantCulture)))
							resourceStream.CopyTo(zipStream);
					}
				}

				// Read only after the writer's using block has disposed it, so everything the
				// writer emits on close is included.
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The helper visits children first, then notifies each document node with the set of its
		/// direct undoable children and its entry from additional, or null. After every root has
		/// been walked, the document node enclosing the first root is notified once with the roots
		/// set itself. ChangeCollector passes one set per document node, so all roots in a call
		/// share that ancestor.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void BroadcastPropertyStateChanged(Set<UndoableNodeBase> roots, Dictionary<Guid, object> additional)
		{
			Action<Node> help = null;
			help = delegate(Node node)
			{
				node.ForEachChild(help, false);

				DocumentNode documentNode = node as DocumentNode;
				if (documentNode != null)
				{
					Set<UndoableNodeBase> unSet = new Set<UndoableNodeBase>();
					node.ForEachChild(delegate(Node undoableProperty)
					{
						UndoableNodeBase unNp = undoableProperty as UndoableNodeBase;
						if (unNp != null)
						{
							unSet.Add(unNp);
						}
					}, false);

					object moreData = null;
					if (!additional.TryGetValue(documentNode.DocumentNodeId, out moreData))
					{
						moreData = null;
					}

					OnPropertyStateChanged(documentNode, unSet, moreData);
				}
			};

			DocumentNode enclosing = null;
			foreach (Node root in roots)
			{
				if (enclosing == null)
				{
					enclosing = root.NodeInternals.GetAncestor<DocumentNode>();
				}
				help(root);
			}
			if (enclosing != null)
			{
				object moreData = null;
				if (!additional.TryGetValue(enclosing.DocumentNodeId, out moreData))
				{
					moreData = null;
				}
				OnPropertyStateChanged(enclosing, roots, moreData);
			}
		}

		/// <summary>
		/// Runs the same steps as ApplyTo's body on already prepared arrays and indexes, without a
		/// transaction and without wrapping exceptions.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void ApplyChanges(
			PersistedChange[] changes,
			Dictionary<Pair<Guid, string>, UndoableNodeBase> destinationProperties,
			Dictionary<Guid, DocumentNode> documentNodes,
			bool allViews)
		{
			ChangeCollector collector = new ChangeCollector();

			VisitEachChangedPropertyState(changes, destinationProperties, documentNodes, delegate(DocumentNode parent, UndoableNodeBase destination, object propertyState)
			{
				if (destination != null)
				{
					destination.UndoableNodeBaseInternals.SetPropertyState(propertyState, allViews);
				}
				collector.Collect(parent, destination, propertyState);
			});

			collector.BroadcastChanges();
		}

		/// <summary>
		/// Changes are visited in array order, and Instantiate returns them in dependency order.
		/// After a property change is visited, every document node now found in that property's
		/// subtree is added to documentNodes. Later changes can then find nodes this state has just
		/// created.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static void VisitEachChangedPropertyState(
			PersistedChange[] changes,
			Dictionary<Pair<Guid, string>, UndoableNodeBase> destinationProperties,
			Dictionary<Guid, DocumentNode> documentNodes,
			PropertyStateVisitor visitor)
		{
			foreach (PersistedChange serialized in changes)
			{
				object state = serialized.PropertyState;
				DocumentNode destinationNode = null;
				documentNodes.TryGetValue(serialized.DocumentNodeId, out destinationNode);
				// A change is skipped when its node is not in the tree or its state is null.
				bool skip = destinationNode == null || state == null;

				if (!skip)
				{
					UndoableNodeBase destinationProperty = null;
					// Node-level state entries have no property to look up and reach the visitor
					// with a null destination.
					if (!serialized.IsDocumentNodeState)
					{
						if (!destinationProperties.TryGetValue(new Pair<Guid, string>(serialized.DocumentNodeId, serialized.PropertyName), out destinationProperty))
						{
							skip = true;
						}
					}

					if (!skip)
					{
						visitor(destinationNode, destinationProperty, serialized.PropertyState);
						if (destinationProperty != null)
						{
							destinationProperty.ForEachNodeInSubTree(delegate(Node node)
							{
								DocumentNode documentNode = node as DocumentNode;
								if (documentNode != null && !documentNodes.ContainsKey(documentNode.DocumentNodeId))
								{
									documentNodes.Add(documentNode.DocumentNodeId, documentNode);
								}
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// An empty state is a no-op. Failures of the two types caught in
		/// UnpackAndVisitChangedState are logged there and never reach this catch. Any other
		/// exception raised in the transaction is rethrown wrapped in ApplyStateException.
		/// </summary>
		public void ApplyTo(DocumentNode root, bool allViews = false)
		{
			if (Empty)
				return;
			try
			{
				root.NodeInternals.InternalTransaction((Executor)delegate()
				{
					ChangeCollector collector = new ChangeCollector();

					UnpackAndVisitChangedState(root, delegate(DocumentNode documentNode, UndoableNodeBase destination, object state)
					{
						if (destination != null)
						{
							destination.UndoableNodeBaseInternals.SetPropertyState(state, allViews);
						}
						collector.Collect(documentNode, destination, state);
					});

					// Notifications go out only after every state has been set, so listeners see
					// the final values.
					collector.BroadcastChanges();
				});
			}
			catch (Exception e)
			{
				throw new ApplyStateException(e);
			}
		}

		/// <summary>
		/// The tree is indexed first because Instantiate needs the node ids to bind id holes and to
		/// discard changes whose nodes are absent.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void UnpackAndVisitChangedState(DocumentNode root, PropertyStateVisitor visitor)
		{
			try
			{
				Dictionary<Guid, DocumentNode> documentNodes = new Dictionary<Guid, DocumentNode>();
				Dictionary<Pair<Guid, string>, UndoableNodeBase> destinationProperties = new Dictionary<Pair<Guid, string>, UndoableNodeBase>();

				FindDestinationNodes(root, documentNodes, destinationProperties);

				PersistedChange[] serializedChanges = UnpackSerializer(packedData).Instantiate(documentNodes);
				VisitEachChangedPropertyState(serializedChanges, destinationProperties, documentNodes, visitor);
			}
			catch (FileLoadException)
			{
				Log.Info("Ignoring deserialized document state due to assembly version difference");
			}
			catch (SerializationException e)
			{
				Log.Warn("Failed to deserialize document state", e);
			}
		}

		/// <summary>
		/// One recorded change: the target node's id, the property name or the reserved node-state
		/// name, and the state object. The id is serialized as a string.
		/// </summary>
		[PersistenceVersion(1, 0), Serializable]
		[DoNotUseOutsideAssembly]
		internal class PersistedChange : ISerializable
		{
			private Guid documentNodeId;
			private String propertyName;
			private object propertyState;

			public PersistedChange(DocumentNode documentNode, object state)
			{
				this.documentNodeId = documentNode.DocumentNodeId;
				this.propertyName = DocumentNodeStateIdentifier;
				this.propertyState = state;
			}

			public PersistedChange(DocumentNode documentNode, UndoableNodeBase undoableNodeBase, bool allViews)
			{
				this.documentNodeId = documentNode.DocumentNodeId;
				this.propertyName = undoableNodeBase.Name;
				// The state is fetched from the property at construction time.
				this.propertyState = undoableNodeBase.UndoableNodeBaseInternals.GetPropertyState(allViews);
			}

			public Guid DocumentNodeId { get { return documentNodeId; } }
			public object PropertyState { get { return propertyState; } }
			public String PropertyName { get { return propertyName; } }
			public bool IsDocumentNodeState { get { return propertyName == DocumentNodeStateIdentifier; } }

			internal PersistedChange(SerializationInfo info, StreamingContext context)
			{
				// Parses back the string form written by GetObjectData.
				this.documentNodeId = new Guid(info.GetString("documentNodeId"));
				this.propertyName = info.GetString("propertyName");
				this.propertyState = info.GetValue("propertyState", typeof(Object));
			}

			void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("documentNodeId", documentNodeId.ToString());
				info.AddValue("propertyName", propertyName);
				info.AddValue("propertyState", propertyState);
			}
		}

		/// <summary>
		/// Holds the serialized change array as a fragment, with references to outside document
		/// nodes left as id holes. It also holds one Item per change, in the same order, describing
		/// what each change needs before it can be applied.
		/// </summary>
		[PersistenceVersion(1, 0), Serializable]
		[DoNotUseOutsideAssembly]
		internal class Serializer : ISerializable
		{
			private const string FragmentKeyStr = "fragment";
			private const string ChangeDataKeyStr = "changeData";
			private const string EmbeddedResourcesKeyStr = "embedded";

			private SerializedFragment<PersistedChange[]> fragment;
			private Item[] changeData;

			[DoNotUseOutsideAssembly]
			internal static void ReplaceDocumentNodesWithIds(IEnumerable<FragmentHoleInfo> holes)
			{
				foreach (FragmentHoleInfo hi in holes)
				{
					DocumentNode documentNode = hi.ReplacedObject as DocumentNode;
					if (documentNode != null)
					{
						hi.ExternalId = documentNode.DocumentNodeId;
						hi.ClearReplacedObject();
					}
				}
			}

			/// <summary>
			/// Index to item for each change
			/// </summary>			
			[DoNotUseOutsideAssembly]
			internal static List<Item> BuildItemList(
				IEnumerable<PersistedChange> changes,
				Dictionary<PersistedChange, Set<PersistedChange>> changeDependencies,
				Dictionary<PersistedChange, Set<Guid>> idDependencies,
				ObjectIDGenerator idGen)
			{
				// Used to map from a persisted change => its item representation when building the serialized
				// state below.
				Dictionary<PersistedChange, int> index = new Dictionary<PersistedChange, int>();
				// Takes two passes, because a change's dependees may come later in the list. Each
				// Item's object id comes from the same generator used to serialize the fragment,
				// so it identifies that change inside the fragment. Item positions match the order
				// of the changes.
				List<Item> items = new List<Item>();

				foreach (PersistedChange persistedChange in changes)
				{
					bool scratch = false;
					long serializedObjectId = idGen.GetId(persistedChange, out scratch);

					Item item = new Item();
					item.SerializedObjectId = serializedObjectId;
					// The indexer relies on FindDependencies having created an id set for every
					// change.
					Set<Guid> set = idDependencies[persistedChange];
					item.DocumentNodeIds = new Guid[set.Count];
					set.CopyTo(item.DocumentNodeIds, 0);

					index.Add(persistedChange, items.Count);
					items.Add(item);
				}

				int i = 0;
				foreach (PersistedChange persistedChange in changes)
				{
					Set<PersistedChange> dependencies = null;
					if (changeDependencies.TryGetValue(persistedChange, out dependencies))
					{
						List<Item> dependees = new List<Item>();

						foreach (PersistedChange dependee in dependencies)
						{
							dependees.Add(items[index[dependee]]);
						}

						items[i].Dependees = dependees.ToArray();
					}

					++i;
				}

				return items;
			}


			/// <summary>
			/// Removes the item both as a key and from every remaining dependency set, which lowers
			/// the counts that ExtractBestChange compares.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static void RemoveItem(Dictionary<Item, Set<Item>> items, Item item)
			{
				items.Remove(item);

				foreach (KeyValuePair<Item, Set<Item>> kv in items)
				{
					kv.Value.Remove(item);
				}
			}

			/// <summary>
			/// Add dependencies based upon the item list above
			/// </summary>			
			[DoNotUseOutsideAssembly]
			internal static void AddDirectDependencies(Dictionary<Item, Set<Item>> globalDependencies, IEnumerable<Item> items)
			{
				foreach (Item item in items)
				{
					Set<Item> set = null;
					if (!globalDependencies.TryGetValue(item, out set))
					{
						set = new Set<Item>();
						globalDependencies.Add(item, set);
					}

					if (item.Dependees != null)
					{
						set.AddRange(item.Dependees);
					}
				}
			}

			/// <summary>
			/// Repeats until no set grows, turning the direct sets into their transitive closure
			/// while also spreading unavailability. Example: A needs B, B needs C, and C is
			/// unavailable. One pass gives A the item C and marks B. Closure then leaves C directly
			/// in A's set, so the final pass marks A. A's set lists every item it transitively
			/// needs.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static void AddIndirectDependencies(Dictionary<Item, Set<Item>> dependencies, Set<Item> unavailable)
			{
				bool change;
				do
				{
					change = false;
					foreach (KeyValuePair<Item, Set<Item>> kv in dependencies)
					{
						Set<Item> indirect = new Set<Item>();

						foreach (Item item in kv.Value)
						{
							if (unavailable.Contains(item))
							{
								// If you depend on an unavailable object then it is also unavailable
								unavailable.Add(kv.Key);
							}

							// Add all dependencies of dependencies
							indirect.AddRange(dependencies[item]);

							// Remove reference to ourselves
							indirect.Remove(kv.Key);
						}

						// Growth in any set forces another round; a round with no growth means the
						// closure is complete.
						int old = kv.Value.Count;
						kv.Value.AddRange(indirect);
						if (old != kv.Value.Count)
						{
							change = true;
						}
					}
				}
				while (change);
			}


			/// <summary>
			/// Picks the remaining item with the fewest remaining dependencies, taking the earliest
			/// on ties, and removes it. Both lists are read by the same index. Example: A needs B
			/// and B needs nothing, giving counts of 1 and 0, so B comes first and A then drops to
			/// 0. With transitive sets and no cycles, a change always comes out after everything it
			/// needs.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static PersistedChange ExtractBestChange(Dictionary<Item, Set<Item>> dependencies, IList<PersistedChange> persistedChanges, IList<Item> items)
			{
				// Look for the smallest item
				PersistedChange bestPersistedChange = null;
				Item best = null;
				int score = 0;
				for (int i = 0; i < persistedChanges.Count; ++i)
				{
					Item item = items[i];
					if (item != null && dependencies.ContainsKey(item))
					{
						PersistedChange thisPersistedChange = persistedChanges[i];
						int thisCount = dependencies[item].Count;

						if (best == null || thisCount < score)
						{
							bestPersistedChange = thisPersistedChange;
							best = item;
							score = thisCount;
						}
					}
				}

				RemoveItem(dependencies, best);

				return bestPersistedChange;
			}


			/// <summary>
			/// An item is unavailable when any node id it requires is missing from the tree.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static Set<Item> FindUnavailableItems(
				IEnumerable<Item> items,
				Dictionary<Guid, DocumentNode> documentNodes)
			{
				Set<Item> unavailable = new Set<Item>();
				foreach (Item item in items)
				{
					foreach (Guid id in item.DocumentNodeIds)
					{
						DocumentNode documentNode = null;
						if (!documentNodes.TryGetValue(id, out documentNode))
						{
							unavailable.Add(item);
							break;
						}
					}
				}

				return unavailable;
			}

			/// <summary>
			/// The pruner keeps the subtree nodes inside the fragment, while other document nodes
			/// become holes that are then reduced to ids.
			/// </summary>
			public Serializer(PersistedChange[] changes,
				ICollection<Node> subset,
				Dictionary<PersistedChange, Set<PersistedChange>> changeDependencies,
				Dictionary<PersistedChange, Set<Guid>> idDependencies,
				IServiceProvider serviceProvider)
			{
				// Document nodes not in the subset are replaced with theirs - so that they don't get serialized - ids.
				SubtreePruner subtreePruner = new SubtreePruner(subset);
				Pair<SerializedFragment<PersistedChange[]>, ObjectIDGenerator> result = PersistenceManager.SerializeFragmentForNodeCopy(changes, subtreePruner, serviceProvider);

				fragment = result.First;
				ReplaceDocumentNodesWithIds(fragment.GetHoles());

				ObjectIDGenerator idGen = result.Second;

				List<Item> items = BuildItemList(changes, changeDependencies, idDependencies, idGen);

				changeData = items.ToArray();
			}

			/// <summary>
			/// Finds the items whose required nodes are missing, then builds the transitive
			/// dependencies that spread unavailability. Unavailable items are pruned from the
			/// model, and the id holes are bound to live nodes. The fragment is deserialized
			/// without the pruned changes, and the rest are returned fewest-dependencies first.
			/// </summary>
			public PersistedChange[] Instantiate(Dictionary<Guid, DocumentNode> documentNodes)
			{
				// If a document node id can't be found the change depending on it should not be applied.
				Set<Item> unavailable = FindUnavailableItems(changeData, documentNodes);

				// Model the dependency structure based upon what has been stored in the compressed structure
				Dictionary<Item, Set<Item>> dependencies = new Dictionary<Item, Set<Item>>();

				AddDirectDependencies(dependencies, changeData);

				// Exclude items that has unavailable items as direct or indirect dependees (as specified by dependees)
				AddIndirectDependencies(dependencies, unavailable);

				// Unavailable items are pruned from the model and are not instantiated
				Set<long> removedSet = new Set<long>();

				foreach (Item item in unavailable)
				{
					RemoveItem(dependencies, item);
					removedSet.Add(item.SerializedObjectId);
				}

				// Now instantiate all persisted changes (document nodes sometimes has to be created 
				// before we can apply changes on them). 
				//
				PersistenceManager pm = new PersistenceManager();
				FragmentHoleBinder binder = new FragmentHoleBinder();

				// Bind all document node id holes
				foreach (FragmentHoleInfo hi in fragment.GetHoles())
				{
					DocumentNode documentNode;
					if (documentNodes.TryGetValue(hi.ExternalId, out documentNode))
					{
						binder.Bind(hi, documentNode);
					}
				}

				// removedSet holds the object ids of unavailable items so the fragment skips them.
				// ExtractBestChange reads this array and changeData by the same position.
				PersistedChange[] instantiatedPersistedData = pm.DeserializeFragment(fragment, binder, removedSet);

				// Extract the changes in dependency order (the one with the fewest dependencies first).
				List<PersistedChange> store = new List<PersistedChange>();
				// Each pass removes one item, so the result holds exactly the items still in the
				// model.
				while (dependencies.Count > 0)
				{
					PersistedChange best = ExtractBestChange(dependencies, instantiatedPersistedData, changeData);
					store.Add(best);
				}

				return store.ToArray();
			}

			/// <summary>
			/// Yields an empty array rather than null when the fragment has no resources.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal KeyValuePair<long, EmbeddedResource>[] EmbeddedResources { get { return fragment.GetEmbeddedResources() ?? new KeyValuePair<long, EmbeddedResource>[0]; } }

			#region ISerializable Members and ctor

			/// <summary>
			/// Embedded resources come back as named placeholders only; UnpackSerializer attaches
			/// their data from the zip afterwards.
			/// </summary>
			private Serializer(SerializationInfo info, StreamingContext context)
			{
				SerializedFragment<PersistedChange[]> tmpFragment = (SerializedFragment<PersistedChange[]>)info.GetValue(
					FragmentKeyStr,
					typeof(SerializedFragment<PersistedChange[]>));
				changeData = (Item[])info.GetValue(
					ChangeDataKeyStr,
					typeof(Item[]));
				KeyValuePair<long, string>[] serializedEmbeddedResources = (KeyValuePair<long, string>[])info.GetValue(
					EmbeddedResourcesKeyStr,
					typeof(KeyValuePair<long, string>[]));

				KeyValuePair<long, EmbeddedResource>[] embeddedResources = null;
				if (serializedEmbeddedResources != null)
				{
					embeddedResources = new KeyValuePair<long, EmbeddedResource>[serializedEmbeddedResources.Length];
					for (int i = 0; i < embeddedResources.Length; ++i)
						embeddedResources[i] = new KeyValuePair<long, EmbeddedResource>(serializedEmbeddedResources[i].Key, new EmbeddedResource(serializedEmbeddedResources[i].Value));
				}

				this.fragment = new SerializedFragment<PersistedChange[]>(
					tmpFragment.contentBytes,
					tmpFragment.GetHoles(),
					embeddedResources);
			}

			/// <summary>
			/// The fragment is written without its resources, which are listed as pairs of id and
			/// name. PackSerializer stores their content as separate zip entries.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				SerializedFragment<PersistedChange[]> tmpFragment =
					new SerializedFragment<PersistedChange[]>(fragment.contentBytes, fragment.GetHoles(), null);
				info.AddValue(FragmentKeyStr, tmpFragment);
				info.AddValue(ChangeDataKeyStr, changeData);
				KeyValuePair<long, EmbeddedResource>[] embeddedResources = fragment.GetEmbeddedResources();
				KeyValuePair<long, string>[] serializedEmbeddedResources = null;
				if (embeddedResources != null)
				{
					serializedEmbeddedResources = new KeyValuePair<long, string>[embeddedResources.Length];
					for (int i = 0; i < embeddedResources.Length; ++i)
						serializedEmbeddedResources[i] = new KeyValuePair<long, string>(embeddedResources[i].Key, embeddedResources[i].Value.Name);
				}
				info.AddValue(EmbeddedResourcesKeyStr, serializedEmbeddedResources);
			}

			#endregion


			// A serialized change: its object id, the document node ids it depends on, and the
			// items it depends on.
			[PersistenceVersion(1, 0), Serializable]
			[DoNotUseOutsideAssembly]
			internal class Item
			{
				public long SerializedObjectId { get { return this.serializedObjectId; } set { serializedObjectId = value; } }
				public Guid[] DocumentNodeIds { get { return this.documentNodeIds; } set { documentNodeIds = value; } }
				public Item[] Dependees { get { return this.dependees; } set { dependees = value; } }

				private long serializedObjectId;
				private Guid[] documentNodeIds;

				private Item[] dependees;
			}
		}

		/// <summary>
		/// Groups applied properties by their document node and keeps node-level state by node id,
		/// so notifications can be sent after all states are set.
		/// </summary>
		private class ChangeCollector
		{
			private Dictionary<Guid, object> additionalState = new Dictionary<Guid, object>();
			private Dictionary<DocumentNode, Set<UndoableNodeBase>> changedProperties = new Dictionary<DocumentNode, Set<UndoableNodeBase>>();

			public void Collect(DocumentNode documentNode, UndoableNodeBase destination, object state)
			{
				Set<UndoableNodeBase> set = null;
				// Every visited node gets a set, even one that has only node-level state.
				if (!changedProperties.TryGetValue(documentNode, out set))
				{
					set = new Set<UndoableNodeBase>();
					changedProperties.Add(documentNode, set);
				}

				if (destination == null)
				{
					additionalState.Add(documentNode.DocumentNodeId, state);
				}
				else
				{
					set.Add(destination);
				}
			}

			/// <summary>
			/// Each node's set is broadcast separately; the whole additionalState map goes with
			/// each call, and lookups by node id pick out the relevant entries.
			/// </summary>
			public void BroadcastChanges()
			{
				foreach (KeyValuePair<DocumentNode, Set<UndoableNodeBase>> kv in changedProperties)
				{
					DocumentState.BroadcastPropertyStateChanged(kv.Value, additionalState);
				}
			}
		}

		private const string ZipIdentifierSerializerXml = "serializer.xml";
		/// <summary>
		/// The content-bytes and resource entry names get a numeric suffix when written and read.
		/// </summary>
		private const string ZipIdentifierEmbeddedContentBytes = "contentBytes.xml.";
		private const string ZipIdentifierEmbeddedResource = "embeddedResource.";
		/// <summary>
		/// Either the zip bytes built by PackSerializer or a single zero byte marking an empty
		/// state.
		/// </summary>
		private byte[] packedData;
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DocumentState));

		private const string DocumentNodeStateIdentifier = "$documentNodeState";

		/// <summary>
		/// A null array or one of at most one byte means there is nothing to apply.
		/// </summary>
		public bool Empty
		{
			get
			{
				return packedData == null || packedData.Length <= 1;
			}
		}

		/// <summary>
		/// Taken once from this assembly's own version.
		/// </summary>
		private static System.Version version = typeof(DocumentState).Assembly.GetName().Version;
		public static System.Version Version
		{
			get
			{
				return version;
			}
		}

		/// <summary>
		/// Copies the bytes as they are; they are only checked when the state is unpacked.
		/// </summary>
		internal static DocumentState Create(System.IO.Stream src)
		{
			using (ChunkedMemoryStream dst = new ChunkedMemoryStream())
			{
				src.CopyTo(dst);
				return new DocumentState { packedData = dst.ToArray() };
			}
		}

		/// <summary>
		/// Writes the bytes unchanged, so Create can read them back into an equivalent state.
		/// </summary>
		internal void Save(System.IO.Stream dst)
		{
			using (MemoryStream src = new MemoryStream(packedData))
			{
				src.CopyTo(dst);
			}
		}
	}
}
