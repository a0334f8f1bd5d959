/*
 * Keeps an ordered, undoable list of document nodes that can also be looked up by the value of a
 * chosen undoable key property on each node. Two implicit AVL trees back it. In the position tree,
 * each inner node records how many elements its left subtree holds, so reaching an index takes
 * logarithmic time. The dictionary tree is ordered on the key's hash code, and each of its nodes
 * holds a short linked list of the entries that share that hash. Every public mutation validates
 * its input and then, inside an internal transaction, attaches or detaches items and executes one
 * of the nested commands; only those commands change the trees, and their Unexecute reverses the
 * change. Each entry object is referenced from both trees, so every insert, remove and set must
 * update the two trees together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// <c>UndoableNode</c> collection in which elements are also sorted by an <c>UndoableProperty</c> of type <c>TKey</c>.
    /// This collection is intended to be used for internal <c>UndoableNode</c> collections to optimize searches.
    /// The performance of Add, Remove and the indexer will be approximately O(log2(N)) instead of O(N),
    /// and finding an item based on key will be O(log(N)), where N is the number of items.
    /// <para>
    /// The underlying <c>UndoableProperty</c> is specified in the constructor.
    /// </para>
    /// </summary>
    /// <typeparam name="TKey">Type of the underlying property in each <c>TNode</c>.</typeparam>
    /// <typeparam name="TNode">Type of <c>UndoableNode</c> to put in the collection.</typeparam>
    [Serializable]
    [ApiVersion("2.0")]
    [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
    public class UndoableKeyedCollection<TKey,TNode> : UndoableCollectionNode, IList<TNode>
        where TNode : DocumentNode
    {
        /// <summary>
        /// Not serialized, so the deserialization constructor leaves it unassigned and
        /// SetKeyPropertyName is how it gets a value again. It is read by every path that builds a
        /// KeyedCollectionEntry or reads a key from an item being inserted.
        /// </summary>
        [NonSerialized]
        private PropertyName keyPropertyName;

        // This part uses the terminology of an AVL tree, which it is, in a very implicit way.
        // These variables are only really accessed through the Avl-properties
        private int avlCount;
        /// <summary>
        /// Root of the position tree: either a single leaf or an inner list node. It is null only
        /// when the collection is empty.
        /// </summary>
        private KeyedCollectionListEntry avlListRoot;
        /// <summary>
        /// Root of the hash-ordered dictionary tree. It becomes null and non-null together with
        /// avlListRoot, and ForEachChild relies on that by visiting it only when the list root
        /// exists.
        /// </summary>
        private DictionaryTreeNode avlDictionaryRoot;
        /// <summary>
        /// Number of elements in the collection.
        /// </summary>
        private int AvlCount
        {
            // The getter passes the field through GetAvlCountSessionOverride and returns that
            // result. The setter writes the field only when SetAvlCountSessionOverride returns
            // false. Every Avl property below follows this same get/set pattern.
            get { return GetAvlCountSessionOverride(avlCount); }
            set { if (!SetAvlCountSessionOverride(value)) avlCount = value; }
        }
        /// <summary>
        /// Reassigned after every insert or remove, because rebalancing can hand back a different
        /// subtree root.
        /// </summary>
        private KeyedCollectionListEntry AvlListRoot
        {
            get { return GetAvlRootSessionOverride<KeyedCollectionListEntry>(avlListRoot); }
            set
            {
                if (!SetAvlRootSessionOverride(value)) avlListRoot = value;
                // After a rotation the new root was owned by a tree node, so ownership is moved
                // back to the collection. IndexOf walks owners upward and accepts an item only if
                // the chain ends at this collection.
                if (value != null) value.SetOwnerOfAvlNode(this);
                // Runs on each assignment while the collection is attached or shared, including
                // assignments that store the same root object again.
                if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
                {
                    UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
                }
            }
        }
        /// <summary>
        /// Same pattern as AvlListRoot, applied to the dictionary tree, whose root also changes
        /// when rotations or node removals happen.
        /// </summary>
        private DictionaryTreeNode AvlDictionaryRoot
        {
            get { return GetAvlRoot2SessionOverride<DictionaryTreeNode>(avlDictionaryRoot); }
            set
            {
                if (!SetAvlRoot2SessionOverride(value)) avlDictionaryRoot = value;
                if (value != null) value.SetOwnerOfAvlNode(this);
                if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
                {
                    UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
                }
            }
        }

        /// <summary>
        /// Exposes the name used to find the key property on each element.
        /// </summary>
        internal PropertyName KeyPropertyName
        {
            [Protected]
            get { return keyPropertyName; }
        }

        /// <summary>
        /// Both type arguments go through the element-type validation. A key type assignable to
        /// Node is then rejected with ArgumentException before any field is set.
        /// </summary>
        internal UndoableKeyedCollection(PropertyName propertyName, PropertyName keyPropertyName)
            : base(propertyName)
        {
            UndoableNodeInternals.ValidateElementType<TNode>();
            UndoableNodeInternals.ValidateElementType<TKey>();

            Type keyType = typeof(TKey);
            if (typeof(Node).IsAssignableFrom(keyType))
                throw new ArgumentException(Localization.Format("The type '{0}' is not allowed as key type in an UndoableKeyedCollection since it inherits from Node.", keyType));

            // Starts empty: zero count and both roots null, the same state AvlClear leaves behind.
            this.keyPropertyName = keyPropertyName;
            avlCount = 0;
            avlListRoot = null;
            avlDictionaryRoot = null;
        }

        /// <summary>
        /// Rebuilds both trees from the flat array written by non-clone serialization. Each node
        /// first gets the collection added as its owner; the KeyedCollectionEntry constructor then
        /// removes that ownership again and makes the entry the owner. An element whose key is
        /// already present is not inserted, so for [A(key 1), B(key 2), C(key 1)] the result is A
        /// at 0 and B at 1, with a count of 2.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void PerformPostDeserializationInitialization(TNode[] deserializedNodes)
        {
            foreach (TNode node in deserializedNodes)
            {
                UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(node);
                KeyedCollectionEntry entry = new KeyedCollectionEntry(this, node, keyPropertyName);
                if (!AvlContainsKey(entry.Key))
                    AvlInsert(AvlCount, entry);
            }
        }

        #region Internal methods usable by undo/redo commands

        /// <summary>
        /// Replaces only the name. Existing entries keep the property object they captured when
        /// they were built, so their keys are not re-read.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void SetKeyPropertyName(PropertyName keyPropertyName)
        {
            this.keyPropertyName = keyPropertyName;
        }

        /// <summary>
        /// Iterates the children of this <c>Node</c>, as defined ignoring weak references.
        /// </summary>
        /// <param name="action">The <c>Action</c> to perform on each child.</param>
        /// <param name="includeFrozen">Unused.</param>
        internal override void ForEachChild(Action<Node> action, bool includeFrozen)
        {
            if (AvlListRoot != null)
            {
                action(AvlListRoot);
                action(AvlDictionaryRoot);
            }
        }

        /// <summary>
        /// Appends by inserting at the current count. ReplaceAllCommand uses it to refill the trees
        /// in array order.
        /// </summary>
        private void AvlAdd(TNode node)
        {
            AvlInsert(AvlCount, node);
        }

        /// <summary>
        /// Accepts indices from 0 through Count inclusive, so an index equal to Count appends.
        /// Building the entry moves ownership of the node from the collection to the new entry.
        /// </summary>
        private void AvlInsert(int index, TNode node)
        {
            if (index < 0 || index > AvlCount)
                throw new ArgumentOutOfRangeException();

            KeyedCollectionEntry entry = new KeyedCollectionEntry(this, node, keyPropertyName);
            AvlInsert(index, entry);
        }

        /// <summary>
        /// The search key is the key's hash code. Unequal keys with equal hashes share one
        /// dictionary node and are told apart in its entry list.
        /// </summary>
        private void AvlInsert(int index, KeyedCollectionEntry entry)
        {
            int searchKey = entry.Key.GetHashCode();

            // The first element needs fresh roots: a one-leaf position tree and a one-node
            // dictionary tree, both holding the same entry.
            if (AvlCount == 0)
            {
                AvlListRoot = new KeyedCollectionListLeaf(this, entry);
                AvlDictionaryRoot = new DictionaryTreeNode(this, searchKey, entry);
            }
            else
            {
                // Each tree returns its possibly rotated root, which must be stored back. The
                // dictionary tree throws ArgumentException if an equal key is already stored.
                AvlListRoot = AvlListRoot.Insert(this, index, entry);
                AvlDictionaryRoot = AvlDictionaryRoot.Add(this, searchKey, entry);
            }

            // Incremented only after both trees hold the entry. Bounds checks elsewhere compare
            // indices against this count.
            AvlCount++;
        }

        /// <summary>
        /// The entry is fetched by index before the list tree changes, because afterwards that
        /// index no longer reaches it. Its cached Key locates it in the dictionary. The owner
        /// argument receives ownership of the removed node.
        /// </summary>
        private void AvlRemoveAt(int index, UndoableNode owner)
        {
            if (index < 0 || index > AvlCount)
                throw new ArgumentOutOfRangeException();

            KeyedCollectionEntry entry = AvlGetEntry(index);
            AvlRemoveEntryFromDictionary(entry);
            AvlListRoot = AvlListRoot.Remove(index, owner);
            AvlCount--;
        }

        /// <summary>
        /// Removes the entry under the hash of its cached key. The out flag only matters for
        /// rebalancing inside the tree, so the root-level call ignores it. Throws ArgumentException
        /// if no matching entry is stored.
        /// </summary>
        private void AvlRemoveEntryFromDictionary(KeyedCollectionEntry entry)
        {
            int searchKey = entry.Key.GetHashCode();
            bool unusedButNeeded;
            AvlDictionaryRoot = AvlDictionaryRoot.Remove(searchKey, entry.Key, out unusedButNeeded);
        }

        /// <summary>
        /// Handles an empty dictionary separately because Add is an instance method on an existing
        /// root. Used by AvlSet and when an entry's key changes.
        /// </summary>
        private void AvlAddEntryToDictionary(KeyedCollectionEntry entry)
        {
            int searchKey = entry.Key.GetHashCode();
            if (AvlDictionaryRoot == null)
                AvlDictionaryRoot = new DictionaryTreeNode(this, searchKey, entry);
            else
                AvlDictionaryRoot = AvlDictionaryRoot.Add(this, searchKey, entry);
        }

        /// <summary>
        /// Swaps the entry in the list tree and gets the displaced entry back. That entry's key is
        /// removed from the dictionary before the new one is added, so replacing an item with a
        /// different node that has the same key does not trip the duplicate check. The previous
        /// node is returned, which lets SetCommand swap back.
        /// </summary>
        private TNode AvlSet(int index, TNode node)
        {
            if (index < 0 || index > AvlCount)
                throw new ArgumentOutOfRangeException();

            KeyedCollectionEntry newEntry = new KeyedCollectionEntry(this, node, keyPropertyName);
            KeyedCollectionEntry previousEntry = AvlListRoot.Set(index, newEntry, this);
            AvlRemoveEntryFromDictionary(previousEntry);
            AvlAddEntryToDictionary(newEntry);
            return previousEntry.Node;
        }

        /// <summary>
        /// Index lookup through the position tree; bounds are checked in AvlGetEntry.
        /// </summary>
        private TNode AvlGetItem(int index)
        {
            return AvlGetEntry(index).Node;
        }

        /// <summary>
        /// Unlike insertion, the valid range here excludes Count: it is 0 through Count minus 1.
        /// </summary>
        private KeyedCollectionEntry AvlGetEntry(int index)
        {
            if (index < 0 || index >= AvlCount)
                throw new ArgumentOutOfRangeException();

            return AvlListRoot.GetEntry(index);
        }

        /// <summary>
        /// An in-order walk of the position tree yields the elements in list order into a list
        /// pre-sized to the count. Every call builds a new list, so callers can modify or keep the
        /// result freely. When the collection is empty the root is never touched.
        /// </summary>
        private List<TNode> AvlToList()
        {
            List<TNode> nodes = new List<TNode>(AvlCount);
            if (AvlCount > 0)
                AvlListRoot.AddToList(nodes);
            return nodes;
        }

        /// <summary>
        /// The list tree gives each item back to the owner. The dictionary clear only unhooks
        /// entries and nodes. Both roots are then reset. An empty collection is left as it is.
        /// </summary>
        private void AvlClear(UndoableNode owner)
        {
            if (AvlCount > 0)
            {
                AvlListRoot.Clear(owner);
                AvlDictionaryRoot.Clear();
                AvlCount = 0;
                AvlListRoot = null;
                AvlDictionaryRoot = null;
            }
        }

        /// <summary>
        /// A presence test built on the dictionary lookup; the found node is discarded.
        /// </summary>
        private bool AvlContainsKey(TKey key)
        {
            TNode unusedButNecessary;
            return AvlTryGetValue(key, out unusedButNecessary);
        }

        /// <summary>
        /// The empty check is required because the dictionary root is null then. Otherwise the hash
        /// selects one dictionary node and Equals picks the entry inside it; for example, two keys
        /// with the same hash share a node, and a lookup of the second one walks past the first.
        /// </summary>
        private bool AvlTryGetValue(TKey key, out TNode node)
        {
            if (AvlCount == 0)
            {
                node = default(TNode);
                return false;
            }

            int searchKey = key.GetHashCode();
            return AvlDictionaryRoot.TryGetValue(searchKey, key, out node);
        }

        /// <summary>
        /// Goes through the public TryGetValue, so the key is validated again. A missing key
        /// becomes KeyNotFoundException, which the key indexer surfaces.
        /// </summary>
        private TNode AvlGet(TKey key)
        {
            TNode node;
            if (TryGetValue(key, out node))
                return node;

            throw new KeyNotFoundException();
        }

        #endregion

        #region // Implementation of IList

        /// <summary>
        /// Adds an item to the collection. Items in the collection must have unique key value.
        /// </summary>
        /// <param name="item">The item to add to the collection.</param>
        /// <remarks>
        ///   Applying an operation on this property outside the transaction handling methods of the <c>Node</c> will result
        ///   in an <c>InvalidOperationException</c> being thrown. A property modification is allowed only while the
        ///   <c>Node</c> owning this property is processing an Action. This can be verified by calling
        ///   <see cref="Node.InternalNodeIsActionSupported"/> first.
        /// </remarks>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void Add(TNode item)
        {
            // All validation, including the key checks, happens in Insert, with the current count
            // as the append position.
            Insert(AvlCount, item);
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        /// <remarks>
        ///   Applying an operation on this property outside the transaction handling methods of the <c>Node</c> will result
        ///   in an <c>InvalidOperationException</c> being thrown. A property modification is allowed only while the
        ///   <c>Node</c> owning this property is processing an Action. This can be verified by calling
        ///   <see cref="Node.InternalNodeIsActionSupported"/> first.
        /// </remarks>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void Clear()
        {
            // Validation happens before the empty check, so a disallowed modification throws even
            // when there is nothing to clear.
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            // Returning early for an empty collection avoids opening a transaction and recording a
            // command that changes nothing.
            if (AvlCount > 0)
            {
                NodeInternals.InternalTransaction(delegate
                {
                    // The items are captured before the command empties the trees. The command
                    // keeps them as oldNodes so that undo can re-add them, and they are detached
                    // only after the command has run.
                    TNode[] cachedItems = ToArray();
                    NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, cachedItems, new TNode[0]));
                    foreach (TNode item in cachedItems)
                        UndoableNodeInternals.DetachItemFromUndoableNode(item);
                });
            }
        }

        /// <summary>
        /// Determines whether the collection contains the specified item.
        /// </summary>
        /// <param name="item">The item to check for.</param>
        /// <returns><c>true</c> if item is found in the collection;
        /// otherwise, <c>false</c>.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public bool Contains(TNode item)
        {
            // Matches by tree ancestry through IndexOf, not by key. A node whose key is present
            // but which is a different object is therefore not contained. A null item throws
            // ArgumentNullException.
            return (IndexOf(item) != -1);
        }

        /// <summary>
        /// Copies the elements of the collection to the specified array.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="arrayIndex">Index at which to start copying to.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void CopyTo(TNode[] array, int arrayIndex)
        {
            // Builds the whole list first, so this costs O(N) regardless of the target.
            // List.CopyTo throws if the array is too short from arrayIndex onward.
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            AvlToList().CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of items contained in the collection.
        /// </summary>
        [ApiVersion("2.0")]
        public int Count
        {
            [ApiVersion("2.0")]
            [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
            get
            {
                // Reads the count directly; no tree walk is needed.
                UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
                return AvlCount;
            }
        }

        /// <summary>
        /// The collection is always writable through ICollection.
        /// </summary>
        [ApiVersion("2.0")]
        bool ICollection<TNode>.IsReadOnly { [ApiVersion("2.0")] get { return false; } }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public bool Remove(TNode item)
        {
            // The index is resolved before the transaction and captured by the closure.
            // RemoveCommand reads the item at that index when it is constructed, so that Unexecute
            // can reinsert it.
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);
            int index = IndexOf(item);
            if (index < 0)
                return false;

            NodeInternals.InternalTransaction(delegate
            {
                NodeInternals.ExecuteCommand(new RemoveCommand(this, index));
                UndoableNodeInternals.DetachItemFromUndoableNode(item);
            });
            return true;
        }

        /// <summary>
        /// The index of the first occurrence of <paramref name="item"/> in the collection, or -1 if
        /// the specified item is not contained in the collection.
        /// </summary>
        /// <param name="item">The item to find index for.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public int IndexOf(TNode item)
        {
            // Null is rejected here, so Contains and both Remove overloads inherit that check.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("item", item);
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();

            // An empty tree has no root to walk, so the answer is -1 at once.
            if (AvlCount == 0)
                return -1;

            // An element is owned by its entry, and the entry by its leaf, so the nearest leaf
            // ancestor identifies the element's position. An item held by no leaf is not in any
            // collection of this type.
            KeyedCollectionListLeaf leaf = item.NodeInternals.GetAncestor<KeyedCollectionListLeaf>();
            if (leaf == null)
                return -1;

            KeyedCollectionListEntry root = AvlListRoot;
            // When the root is itself the leaf, the collection has one element and this is it.
            if (ReferenceEquals(leaf, root))
                return 0;

            // Walks from the leaf up to the root. Each ancestor reached from its right side adds
            // its Index, the size of its left subtree. Example: the root has Index 2 and its right
            // child is a node with Index 1 over leaves C and D. For D, the inner node adds 1 and
            // the root adds 2, giving 3.
            int indexBase = 0;
            KeyedCollectionListEntry child = leaf;
            IDocumentNodeOwner owner = leaf.NodeInternals.Owner;
            KeyedCollectionListNode node = owner as KeyedCollectionListNode;
            while (node != null)
            {
                if (ReferenceEquals(child, node.Right))
                    indexBase += node.Index;

                child = node;

                owner = node.NodeInternals.Owner;
                node = owner as KeyedCollectionListNode;
            }

            // The walk must end at this collection. If it ends at another collection of the same
            // type, the item lives there and the result is -1.
            if (ReferenceEquals(owner, this))
                return indexBase;

            return -1;
        }

        /// <summary>
        /// Inserts an item in the collection.
        /// </summary>
        /// <param name="index">Index to insert node to.</param>
        /// <param name="item">Node to insert.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void Insert(int index, TNode item)
        {
            // Count plus 1 is the bound, so an index equal to Count appends. GetKeyValue throws
            // ArgumentException when the item lacks the key property. Null and duplicate keys are
            // rejected before anything changes.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentIndex("index", Count + 1, index);
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("item", item);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            TKey key = KeyedCollectionEntry.GetKeyValue(item, keyPropertyName);
            if (key == null)
                throw new ArgumentNullException(null, Localization.Format("Null value not allowed for item key '{0}'.", keyPropertyName.Internals.Name));
            if (AvlContainsKey(key))
                throw new ArgumentException(Localization.Format("The key '{0}' is already in the collection.", key));

            NodeInternals.InternalTransaction(delegate
            {
                // The item is attached to the collection first. The command then builds the entry,
                // which takes over ownership from the collection.
                UndoableNodeInternals.AttachItemToUndoableNode(item);
                NodeInternals.ExecuteCommand(new InsertCommand(this, index, item));
            });
        }

        /// <summary>
        /// Removes an element from the collection at the specified index.
        /// </summary>
        /// <param name="index">Index in the collection to remove at</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void RemoveAt(int index)
        {
            // The bound is Count here, not Count plus 1, because an existing element must be
            // addressed.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentIndex("index", Count, index);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            NodeInternals.InternalTransaction(delegate
            {
                // The item is read before the command removes it, since afterwards the index
                // points at its successor. It is detached only after the removal.
                TNode item = AvlGetItem(index);
                NodeInternals.ExecuteCommand(new RemoveCommand(this, index));
                UndoableNodeInternals.DetachItemFromUndoableNode(item);
            });
        }

        /// <summary>
        /// Gets or sets the item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the node to access.</param>
        /// <returns>The node at the specified index.</returns>
        [ApiVersion("2.0")]
        public TNode this[int index]
        {
            // Validates the index, then descends the position tree in logarithmic time.
            [ApiVersion("2.0")]
            get { Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentIndex("index", Count, index); UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();return AvlGetItem(index); }
            [ApiVersion("2.0")]
            set
            {
                // The getter and setter share the same index bound.
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentIndex("index", Count, index);
                FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

                // A key counts as a clash only when another element holds it. Example: index 2
                // holds X with key 5. Setting Y with key 5 passes because the holder is X itself,
                // but if the element at index 0 held key 5, ArgumentException is thrown.
                TKey key = KeyedCollectionEntry.GetKeyValue(value, keyPropertyName);
                TNode existing;
                if (key != null && AvlTryGetValue(key, out existing) && !ReferenceEquals(existing, AvlGetItem(index)))
                    throw new ArgumentException(Localization.Format("The key '{0}' is already in the collection.", key));

                NodeInternals.InternalTransaction(
                    delegate
                    {
                        // Order matters: the old item is read first, the new one is attached, the
                        // command swaps the entries, and only then is the old item detached.
                        TNode item = AvlGetItem(index);

                        UndoableNodeInternals.AttachItemToUndoableNode(value);
                        NodeInternals.ExecuteCommand(new SetCommand(this, index, value));
                        UndoableNodeInternals.DetachItemFromUndoableNode(item);
                    });
            }
        }

        #region Command definitions

        /// <summary>
        /// Base class helping in the implementation of commands since they all need the Target property.
        /// </summary>
        [Serializable]
        private abstract class CommandBase : Elteno.Dxp.Framework.Commands.UndoableCommandBase
        {
            /// <summary>
            /// The collection each command mutates; every command calls its private Avl methods
            /// directly.
            /// </summary>
            private UndoableKeyedCollection<TKey, TNode> target;

            protected UndoableKeyedCollection<TKey, TNode> Target { get { return target; } }

            protected CommandBase(UndoableKeyedCollection<TKey, TNode> target)
            {
                this.target = target;
            }

            /// <summary>
            /// Commands here have no display name of their own.
            /// </summary>
            public override string DisplayName
            {
                get { return string.Empty; }
            }

            /// <summary>
            /// Redo simply runs Execute again on the state the command kept.
            /// </summary>
            public override void Reexecute()
            {
                Execute();
            }

            /// <summary>
            /// Defers to the base behaviour; each concrete command overrides this.
            /// </summary>
            public override void Unexecute()
            {
                base.Unexecute();
            }

            /// <summary>
            /// Reports the document node that owns the collection, together with the collection's
            /// property name, as the changed property.
            /// </summary>
            public override ChangedProperty GetChangedProperty()
            {
                return new ChangedProperty((DocumentNode)target.NodeInternals.Owner, target.UndoableNodeInternals.PropertyName);
            }
        }

        /// <summary>
        /// Undo removes at the same index, so undo must run against the tree as Execute left it.
        /// </summary>
        [Serializable]
        private class InsertCommand : CommandBase
        {
            private int index;
            private TNode node;

            public InsertCommand(UndoableKeyedCollection<TKey, TNode> target, int index, TNode node)
                : base(target)
            {
                this.index = index;
                this.node = node;
            }

            public override void Execute()
            {
                // The entry built here takes over ownership of the node from the collection.
                Target.AvlInsert(index, node);
            }

            public override void Unexecute()
            {
                // The collection itself is passed as the owner, so the node returns to being owned
                // by the collection.
                Target.AvlRemoveAt(index, Target);
            }
        }

        /// <summary>
        /// Inserts at index, index+1, and so on, so the batch keeps its order. Undo removes at the
        /// same index once per node, because each removal shifts the rest left. Example: index 3
        /// with three nodes inserts at 3, 4 and 5, and undo removes at 3 three times.
        /// </summary>
        [Serializable]
        private class InsertRangeCommand : CommandBase
        {
            private int index;
            private TNode[] nodes;

            public InsertRangeCommand(UndoableKeyedCollection<TKey, TNode> target, int index, TNode[] nodes)
                : base(target)
            {
                this.index = index;
                this.nodes = nodes;
            }

            public override void Execute()
            {
                for (int i = 0; i < nodes.Length; ++i)
                    Target.AvlInsert(index + i, nodes[i]);
            }

            public override void Unexecute()
            {
                for (int i = 0; i < nodes.Length; ++i)
                    Target.AvlRemoveAt(index, Target);
            }
        }

        /// <summary>
        /// Mirror of InsertRangeCommand. It keeps the removed nodes so that undo can reinsert them
        /// at consecutive indices starting from index.
        /// </summary>
        [Serializable]
        private class RemoveRangeCommand : CommandBase
        {
            private int index;
            private TNode[] nodes;

            public RemoveRangeCommand(UndoableKeyedCollection<TKey, TNode> target, int index, TNode[] nodes)
                : base(target)
            {
                this.index = index;
                this.nodes = nodes;
            }

            public override void Execute()
            {
                for (int i = 0; i < nodes.Length; ++i)
                    Target.AvlRemoveAt(index, Target);
            }

            public override void Unexecute()
            {
                for (int i = 0; i < nodes.Length; ++i)
                    Target.AvlInsert(index + i, nodes[i]);
            }
        }

        /// <summary>
        /// Execute stores the displaced node back into the node field, so each call swaps the two
        /// nodes. That is why Unexecute and Reexecute both just call Execute.
        /// </summary>
        [Serializable]
        private class SetCommand : CommandBase
        {
            private int index;
            private TNode node;

            public SetCommand(UndoableKeyedCollection<TKey, TNode> target, int index, TNode node)
                : base(target)
            {
                this.index = index;
                this.node = node;
            }

            public override void Execute()
            {
                node = Target.AvlSet(index, node);
            }

            public override void Unexecute()
            {
                Execute();
            }
        }

        /// <summary>
        /// Captures the node at index when constructed, so it must be created before any removal.
        /// Every caller does so, and the captured node is what Unexecute reinserts.
        /// </summary>
        [Serializable]
        private class RemoveCommand : CommandBase
        {
            private int index;
            private TNode node;

            public RemoveCommand(UndoableKeyedCollection<TKey, TNode> target, int index)
                : base(target)
            {
                this.index = index;
                this.node = Target.AvlGetItem(index);
            }

            public override void Execute()
            {
                Target.AvlRemoveAt(index, Target);
            }

            public override void Unexecute()
            {
                Target.AvlInsert(index, node);
            }
        }


        [Serializable]
        private class ReplaceAllCommand : CommandBase
        {
            private TNode[] oldNodes;
            private TNode[] newNodes;

            /// <summary>
            /// Uses ICollection.CopyTo when the source exposes it and otherwise enumerates once
            /// into a list. The result is always a new array that does not track the source.
            /// </summary>
            public static TNode[] ToArray(IEnumerable<TNode> nodes)
            {
                TNode[] array;
                ICollection<TNode> collection = nodes as ICollection<TNode>;
                if (collection != null)
                {
                    array = new TNode[collection.Count];
                    collection.CopyTo(array, 0);
                }
                else
                {
                    List<TNode> tmpList = new List<TNode>(nodes);
                    array = tmpList.ToArray();
                }

                return array;
            }

            public ReplaceAllCommand(UndoableKeyedCollection<TKey, TNode> target, TNode[] oldNodes, TNode[] newNodes)
                : base(target)
            {
                this.oldNodes = oldNodes;
                this.newNodes = newNodes;
            }

            /// <summary>
            /// Clears the trees, which hands every item back to the collection as owner, then
            /// appends the new nodes in array order. Unexecute repeats this with the old nodes.
            /// </summary>
            public override void Execute()
            {
                Target.AvlClear(Target);
                foreach (TNode node in newNodes)
                    Target.AvlAdd(node);
            }

            public override void Unexecute()
            {
                Target.AvlClear(Target);
                foreach (TNode node in oldNodes)
                    Target.AvlAdd(node);
            }
        }
        #endregion /////////////////////////////////////////////////////////////////////
        #endregion ////////////////////////

        #region Internals for the AVL tree structure underlying the collection



        /// <summary>
        /// Entry in the collection as well as a leaf in the AVL tree.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class KeyedCollectionEntry : AvlNode, IKeyedCollectionEntry<TKey>
        {
            // Using this AvlNode as own terminology, so this is the "value" of the node.
            // Also place to store the key, since that is common for both Sets and Dictionaries.
            private TKey key;
            /// <summary>
            /// The element itself, owned by this entry while it is in the collection.
            /// </summary>
            private TNode node;
            /// <summary>
            /// The key property object captured at construction. KeyChanged re-reads the key from
            /// it, and IsKeyProperty compares by reference against it.
            /// </summary>
            private IUndoableProperty<TKey> undoableProperty;
            /// <summary>
            /// The dictionary list node that references this entry; the list leaf is its main
            /// owner.
            /// </summary>
            private DictionaryEntryListNode dictionaryOwner;

            /// <summary>
            /// Value of this node. Stores the actual element in the <c>UndoableKeyedCollection</c>.
            /// </summary>
            internal TNode Node
            {
                // Assigning also registers the entry as an owner of the item.
                get { return GetAvlNodeValueSessionOverride(node); }
                private set
                {
                    if (!SetAvlNodeValueSessionOverride(value)) node = value;

                    AddAvlNodeAsOwnerToItem(value);
                }
            }

            /// <summary>
            /// A cached copy of the key property's value. Dictionary placement uses this cached
            /// value, which changes only through KeyChanged.
            /// </summary>
            internal TKey Key
            {
                get { return GetAvlNodeKeySessionOverride(key); }
                private set { if (!SetAvlNodeKeySessionOverride(value)) key = value; }
            }

            /// <summary>
            /// Read and written through the secondary-owner override helpers, following the same
            /// pattern as the other Avl properties.
            /// </summary>
            private DictionaryEntryListNode DictionaryOwner
            {
                get { return GetAvlNodeSecondaryOwnerOverride(dictionaryOwner); }
                set { if (!SetAvlNodeSecondaryOwnerOverride(value)) dictionaryOwner = value; }
            }

            /// <summary>
            /// Returns the value of the undoable property specified by <paramref name="propertyName"/>,
            /// which is used as the key of the node in the collection.
            /// </summary>
            /// <param name="node">The document node to access (should contain an undoable property with name specified below).</param>
            /// <param name="propertyName">Name of the property holding the key.</param>
            internal static TKey GetKeyValue(TNode node, PropertyName propertyName)
            {
                // Both arguments must be non-null. A node without an undoable property of that
                // name and type throws ArgumentException.
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("node", node);
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("propertyName", propertyName);

                IUndoableProperty<TKey> undoableProperty = node.DocumentNodeInternals.GetUndoableProperty<TKey>(propertyName);
                if (undoableProperty == null)
                    throw new ArgumentException(Localization.Format("The specified document node does not have an undoable property '{0}'.", propertyName.Internals.Name));

                return undoableProperty.RawGetValue();
            }

            /// <summary>
            /// Ownership changes hands: the collection stops owning the node and the entry becomes
            /// its owner. The key is read once here and cached.
            /// </summary>
            public KeyedCollectionEntry(UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection, TNode node, PropertyName propertyName)
                : base(undoableKeyedCollection)
            {
                undoableProperty = node.DocumentNodeInternals.GetUndoableProperty<TKey>(propertyName);

                undoableKeyedCollection.UndoableNodeInternals.RemoveUndoableNodeAsOwnerToItem(node);

                Node = node;
                key = undoableProperty.RawGetValue();
            }

            /// <summary>
            /// Only the node is a child; the key is a plain value.
            /// </summary>
            internal override void ForEachChild(Action<Node> action, bool includeFrozen)
            {
                action(Node);
            }

            /// <summary>
            /// Removes this entry as an owner of the contained node.
            /// </summary>
            /// <param name="owner">The owner of the entry node.</param>
            internal void Remove(UndoableNode owner)
            {
                RemoveAvlNodeAsOwnerToItem(Node);
                owner.UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(Node);
                DetachAvlNode();
            }

            /// <summary>
            /// Set to the holding list node on insertion into the dictionary, and to null when
            /// unlinked or cleared.
            /// </summary>
            internal void SetDictionaryOwner(DictionaryEntryListNode dictionaryOwner)
            {
                DictionaryOwner = dictionaryOwner;
            }

            /// <summary>
            /// Exposes the dictionary list node as this entry's secondary owner.
            /// </summary>
            public INode SecondaryOwner
            {
                get { return DictionaryOwner; }
            }

            /// <summary>
            /// Re-indexes the entry after its key property changed. Removal must use the old cached
            /// key; removing under the new hash would miss the entry and throw. Example: a key
            /// change from 4 to 9 removes the entry from the node for hash(4) and adds it under
            /// hash(9). The list position does not change.
            /// </summary>
            public void KeyChanged()
            {
                UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection = NodeInternals.GetAncestor<UndoableKeyedCollection<TKey, TNode>>();
                undoableKeyedCollection.AvlRemoveEntryFromDictionary(this);
                Key = undoableProperty.RawGetValue();
                undoableKeyedCollection.AvlAddEntryToDictionary(this);
            }

            /// <summary>
            /// Rejects null, and any value that some element of the owning collection already holds
            /// as its key.
            /// </summary>
            public void ValidateChangeToKey(TKey key)
            {
                if (key == null)
                    throw new ArgumentNullException("Null values are not allowed for properties used as keys in an UndoableKeyedCollection.");

                UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection = this.NodeInternals.GetAncestor<UndoableKeyedCollection<TKey, TNode>>();
                if (undoableKeyedCollection.AvlContainsKey(key))
                    throw new ArgumentException("The value is already present as a key in the owning UndoableKeyedCollection.");
            }

            /// <summary>
            /// Asks the item to restore references in its subtree against the owning collection.
            /// The key argument itself is not read.
            /// </summary>
            public void ReactToKeyChanged(TKey key)
            {
                UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection = NodeInternals.GetAncestor<UndoableKeyedCollection<TKey, TNode>>();

                this.Node.RestoreMatchingZombieReferencesToNodesInSubTree(undoableKeyedCollection);
            }

            /// <summary>
            /// Compares by reference, so only this exact property instance counts as the key
            /// property.
            /// </summary>
            public bool IsKeyProperty(UndoableProperty<TKey> undoableProperty)
            {
                return ReferenceEquals(this.undoableProperty, undoableProperty);
            }

            #region Serialization

            /// <summary>
            /// The key and node are restored and the entry re-registered as the node's owner. The
            /// property object is restored only for clone serialization, from the stored property
            /// name; other contexts leave it unset.
            /// </summary>
            protected KeyedCollectionEntry(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                key = (TKey)info.GetValue("Key", typeof(TKey));
                node = (TNode)info.GetValue("Node", typeof(TNode));
                node.NodeInternals.AddOwner(this);

                if (context.IsCloneSerialization())
                {
                    PropertyName propertyName = (PropertyName)info.GetValue("PropertyName", typeof(PropertyName));
                    undoableProperty = node.DocumentNodeInternals.GetUndoableProperty<TKey>(propertyName);
                }
            }

            /// <summary>
            /// The key and node are always written. The property name is written only for clone
            /// serialization, matching what the constructor reads back.
            /// </summary>
            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("Key", Key);
                info.AddValue("Node", Node);

                if (context.IsCloneSerialization())
                {
                    info.AddValue("PropertyName", undoableProperty.GetPropertyName());
                }
            }
            #endregion ////
        }

        /// <summary>
        /// Base class for the two variants of nodes in the tree possible in the AVL tree.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal abstract class KeyedCollectionListEntry : AvlNode
        {
            // Using the terminology of the AVL tree.

            private int height;

            /// <summary>
            /// A leaf has height 1 and a node built from two leaves has height 2. Balancing
            /// compares sibling heights.
            /// </summary>
            internal int Height
            {
                get { return GetAvlNodeHeightSessionOverride(height); }
                set { if (!SetAvlNodeHeightSessionOverride(value)) height = value; }
            }

            /// <summary>
            /// Sets the height field directly, bypassing the override setter.
            /// </summary>
            internal KeyedCollectionListEntry(UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection, int height)
                : base(undoableKeyedCollection)
            {
                this.height = height;
            }

            // Abstract methods implemented by both variants.
            internal abstract void AddToList(List<TNode> list);
            /// <summary>
            /// Removes the element at a subtree-relative index. Returns the new subtree root, or
            /// null when the subtree has become empty so that the parent can replace itself by its
            /// other child.
            /// </summary>
            internal abstract KeyedCollectionListEntry Remove(int index, UndoableNode owner);
            /// <summary>
            /// The index is relative to this subtree. Returns the possibly rotated subtree root,
            /// which the caller must store.
            /// </summary>
            internal abstract KeyedCollectionListEntry Insert(UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection, int index, KeyedCollectionEntry entry);
            internal abstract void Clear(UndoableNode owner);
            internal abstract KeyedCollectionEntry GetEntry(int index);
            /// <summary>
            /// Replaces the entry at a subtree-relative index and returns the displaced entry,
            /// without changing the tree shape.
            /// </summary>
            internal abstract KeyedCollectionEntry Set(int index, KeyedCollectionEntry entry, UndoableNode owner);

            #region // Serialization
            /// <summary>
            /// The height is serialized explicitly so that balance information survives a clone.
            /// </summary>
            protected KeyedCollectionListEntry(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                height = info.GetInt32("Height");
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("Height", Height);
            }
            #endregion /////
        }

        [DoNotUseOutsideAssembly]
        internal class KeyedCollectionListLeaf : KeyedCollectionListEntry
        {
            /// <summary>
            /// The single entry this leaf holds; ownership is set through the Entry setter.
            /// </summary>
            private KeyedCollectionEntry entry;

            /// <summary>
            /// The setter always makes this leaf the owner of the entry, which is what lets IndexOf
            /// start its walk here.
            /// </summary>
            internal KeyedCollectionEntry Entry
            {
                get { return GetAvlNodeOtherChildSessionOverride(entry); }
                private set
                {
                    if (!SetAvlNodeOtherChildSessionOverride(value)) entry = value;

                    value.SetOwnerOfAvlNode(this);
                }
            }

            /// <summary>
            /// A leaf starts at height 1.
            /// </summary>
            internal KeyedCollectionListLeaf(UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection, KeyedCollectionEntry entry)
                : base(undoableKeyedCollection, 1)
            {
                Entry = entry;
            }

            internal override void ForEachChild(Action<Node> action, bool includeFrozen)
            {
                action(Entry);
            }

            #region Functions that can be called from outside

            internal override void AddToList(List<TNode> list)
            {
                list.Add(Entry.Node);
            }

            /// <summary>
            /// Reaching a leaf means the relative index is 0, so the index is not consulted.
            /// </summary>
            internal override KeyedCollectionEntry GetEntry(int index)
            {
                return Entry;
            }

            /// <summary>
            /// The new entry is installed before the old one releases its item to the owner. The
            /// old entry keeps its cached Key, which AvlSet then needs for the dictionary removal.
            /// </summary>
            internal override KeyedCollectionEntry Set(int index, KeyedCollectionEntry entry, UndoableNode owner)
            {
                KeyedCollectionEntry current = Entry;
                Entry = entry;
                DropSnapshotOfThisAvlNode();
                current.Remove(owner);
                return current;
            }

            /// <summary>
            /// The leaf turns into a two-leaf node, whose Index is 1. A relative index of 0 puts
            /// the new leaf in front; 1 puts it after.
            /// </summary>
            internal override KeyedCollectionListEntry Insert(UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection, int index, KeyedCollectionEntry entry)
            {
                return (index == 0)
                    ? (KeyedCollectionListEntry) new KeyedCollectionListNode(undoableKeyedCollection, new KeyedCollectionListLeaf(undoableKeyedCollection, entry), this)
                    : (KeyedCollectionListEntry) new KeyedCollectionListNode(undoableKeyedCollection, this, new KeyedCollectionListLeaf(undoableKeyedCollection, entry));
            }

            /// <summary>
            /// Returning null tells the parent to collapse onto its other child.
            /// </summary>
            internal override KeyedCollectionListEntry Remove(int index, UndoableNode owner)
            {
                Entry.Remove(owner);
                DetachAvlNode();
                return null;
            }

            /// <summary>
            /// Like Remove, but with no return value, since the whole tree is going away.
            /// </summary>
            internal override void Clear(UndoableNode owner)
            {
                Entry.Remove(owner);
                DetachAvlNode();
            }
            #endregion /////////////////////////////////////////////////////////////////////

            #region // Serialization
            protected KeyedCollectionListLeaf(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // The leaf is re-registered as owner, because the entry setter is bypassed during
                // deserialization.
                entry = (KeyedCollectionEntry)info.GetValue("Entry", typeof(KeyedCollectionEntry));
                entry.NodeInternals.AddOwner(this);
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("Entry", Entry, typeof(TNode));
            }
            #endregion /////
        }

        [DoNotUseOutsideAssembly]
        internal class KeyedCollectionListNode : KeyedCollectionListEntry
        {
            /// <summary>
            /// The number of elements in the left subtree, which is also the first index that falls
            /// in the right subtree.
            /// </summary>
            private int index;
            private KeyedCollectionListEntry left;
            private KeyedCollectionListEntry right;

            internal int Index
            {
                get { return GetAvlNodeValueSessionOverride(index); }
                set { if (!SetAvlNodeValueSessionOverride(value)) index = value; }
            }

            /// <summary>
            /// Both child setters claim ownership of the new child and drop this node's snapshot.
            /// They expect a non-null value, since list nodes always have two children.
            /// </summary>
            internal KeyedCollectionListEntry Left
            {
                get { return GetAvlNodeLeftChildSessionOverride(left); }
                set
                {
                    if (!SetAvlNodeLeftChildSessionOverride(value)) left = value;

                    value.SetOwnerOfAvlNode(this);
                    DropSnapshotOfThisAvlNode();
                }
            }

            internal KeyedCollectionListEntry Right
            {
                get { return GetAvlNodeRightChildSessionOverride(right); }
                set
                {
                    if (!SetAvlNodeRightChildSessionOverride(value)) right = value;

                    value.SetOwnerOfAvlNode(this);
                    DropSnapshotOfThisAvlNode();
                }
            }

            /// <summary>
            /// Only built when a leaf splits, so each side holds one element. That gives Index 1
            /// and height 2.
            /// </summary>
            internal KeyedCollectionListNode(UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection, KeyedCollectionListLeaf left, KeyedCollectionListLeaf right)
                : base(undoableKeyedCollection, 2)
            {
                Left = left;
                Right = right;
                index = 1;
            }

            /// <summary>
            /// Leaves report height 1, so no null handling is needed.
            /// </summary>
            private void UpdateHeight()
            {
                Height = Math.Max(Left.Height, Right.Height) + 1;
            }

            /// <summary>
            /// The left child becomes the subtree root. This node keeps the left child's right
            /// part, so its Index shrinks by the child's Index; the child's own Index is unchanged.
            /// Example: this node has Index 5 and the left child has Index 2, so this node ends
            /// with Index 3. Heights are updated bottom-up.
            /// </summary>
            private KeyedCollectionListNode RotateRight()
            {
                KeyedCollectionListNode root = (KeyedCollectionListNode)Left;
                Left = root.Right;
                Index -= root.Index;

                root.Right = this;

                UpdateHeight();
                root.UpdateHeight();

                return root;
            }

            /// <summary>
            /// The right child becomes the root. Its left subtree now also holds this node's left
            /// subtree, so its Index grows by this node's Index. Example: this node has Index 3 and
            /// the right child has Index 2, so the new root has Index 5.
            /// </summary>
            private KeyedCollectionListNode RotateLeft()
            {
                KeyedCollectionListNode root = (KeyedCollectionListNode)Right;
                Right = root.Left;
                root.Index += Index;

                root.Left = this;

                UpdateHeight();
                root.UpdateHeight();

                return root;
            }

            /// <summary>
            /// Called after the left side grew or the right side shrank. A gap over 1 means the
            /// left height is at least 3, so the left child is an inner node and the cast holds. A
            /// left-leaning or even left child needs one right rotation; otherwise a double
            /// rotation is used.
            /// </summary>
            private KeyedCollectionListNode BalanceRightIfNeeded()
            {
                if (Left.Height > Right.Height + 1)
                {
                    KeyedCollectionListNode left = (KeyedCollectionListNode)Left;
                    if (left.Left.Height >= left.Right.Height)
                        return RotateRight();

                    Left = left.RotateLeft();
                    return RotateRight();
                }

                UpdateHeight();
                return this;
            }

            /// <summary>
            /// Mirror of BalanceRightIfNeeded, called after the right side grew or the left side
            /// shrank.
            /// </summary>
            private KeyedCollectionListNode BalanceLeftIfNeeded()
            {
                if (Right.Height > Left.Height + 1)
                {
                    KeyedCollectionListNode right = (KeyedCollectionListNode)Right;
                    if (right.Right.Height >= right.Left.Height)
                        return RotateLeft();

                    Right = right.RotateRight();
                    return RotateLeft();
                }

                UpdateHeight();
                return this;
            }

            /// <summary>
            /// Only the two subtrees are children; Index is a number.
            /// </summary>
            internal override void ForEachChild(Action<Node> action, bool includeFrozen)
            {
                action(Left);
                action(Right);
            }

            #region  Functions that can be called from outside
            /// <summary>
            /// Left before right, so the list comes out in index order.
            /// </summary>
            internal override void AddToList(List<TNode> list)
            {
                Left.AddToList(list);
                Right.AddToList(list);
            }

            /// <summary>
            /// Example: with Index 3, a request for 4 goes right as relative index 1.
            /// </summary>
            internal override KeyedCollectionEntry GetEntry(int index)
            {
                return (index < Index)
                    ? Left.GetEntry(index)
                    : Right.GetEntry(index - Index);
            }

            /// <summary>
            /// The shape does not change, so there is no rebalancing and Index stays the same. Only
            /// the snapshots along the path are dropped.
            /// </summary>
            internal override KeyedCollectionEntry Set(int index, KeyedCollectionEntry entry, UndoableNode owner)
            {
                KeyedCollectionEntry previousEntry = (index < Index)
                    ? Left.Set(index, entry, owner)
                    : Right.Set(index - Index, entry, owner);

                DropSnapshotOfThisAvlNode();
                return previousEntry;
            }

            /// <summary>
            /// An index equal to Index goes right, at relative index 0. Going left increments
            /// Index, since the left subtree grew. Growth on either side is rebalanced with the
            /// matching mirror method.
            /// </summary>
            internal override KeyedCollectionListEntry Insert(UndoableKeyedCollection<TKey, TNode> undoableKeyedCollection, int index, KeyedCollectionEntry entry)
            {
                if (index < Index)
                {
                    Left = Left.Insert(undoableKeyedCollection, index, entry);
                    Index++;
                    return BalanceRightIfNeeded();
                }

                Right = Right.Insert(undoableKeyedCollection, index - Index, entry);
                return BalanceLeftIfNeeded();
            }

            /// <summary>
            /// When a child reports null it was a leaf, so this node detaches and its other child
            /// takes its place, one level shorter. Removing on the left decrements Index and
            /// rebalances for a shrunken left side.
            /// </summary>
            internal override KeyedCollectionListEntry Remove(int index, UndoableNode owner)
            {
                if (index < Index)
                {
                    KeyedCollectionListEntry node = Left.Remove(index, owner);
                    if (node == null)
                    {
                        DetachAvlNode();
                        return Right;
                    }

                    Left = node;
                    Index--;
                    return BalanceLeftIfNeeded();
                }

                KeyedCollectionListEntry remove = Right.Remove(index - Index, owner);
                if (remove == null)
                {
                    DetachAvlNode();
                    return Left;
                }

                Right = remove;
                return BalanceRightIfNeeded();
            }

            /// <summary>
            /// Post-order, so the children release their items before this node detaches.
            /// </summary>
            internal override void Clear(UndoableNode owner)
            {
                Left.Clear(owner);
                Right.Clear(owner);
                DetachAvlNode();
            }
            #endregion /////////////////////////////////////////////////////////////////////

            #region // Serialization

            /// <summary>
            /// Owners are re-registered by hand, because the child setters are bypassed during
            /// deserialization.
            /// </summary>
            protected KeyedCollectionListNode(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                index = info.GetInt32("Index");
                left = (KeyedCollectionListEntry)info.GetValue("Left", typeof(KeyedCollectionListEntry));
                right = (KeyedCollectionListEntry)info.GetValue("Right", typeof(KeyedCollectionListEntry));
                left.NodeInternals.AddOwner(this);
                right.NodeInternals.AddOwner(this);
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("Index", Index);
                info.AddValue("Left", Left, typeof(KeyedCollectionListEntry));
                info.AddValue("Right", Right, typeof(KeyedCollectionListEntry));
            }

            #endregion /////////////

        }

        /// <summary>
        /// Node in the AVL tree used as dictionary. The tree is ordered on <c>SearchKey</c>, the hash code of the key,
        /// and each node holds a list of the entries whose keys share that hash code.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class DictionaryTreeNode : AvlNode
        {

            /// <summary>
            /// The height of this dictionary subtree. Missing children count as height 0 through
            /// LeftHeight and RightHeight.
            /// </summary>
            private int height;
            /// <summary>
            /// The hash code of the keys stored here; the tree is a binary search tree on this
            /// value.
            /// </summary>
            private int searchKey;
            /// <summary>
            /// The head of the linked list of entries whose keys share SearchKey. It is never null
            /// in a consistent tree; null is only a transient state during Remove.
            /// </summary>
            private DictionaryEntryListNode valueListNode;
            private DictionaryTreeNode left;
            private DictionaryTreeNode right;

            private int Height
            {
                get { return GetAvlNodeHeightSessionOverride(height); }
                set { if (!SetAvlNodeHeightSessionOverride(value)) height = value; }
            }
            private int LeftHeight { get { return (Left == null) ? 0 : Left.Height; } }
            private int RightHeight { get { return (Right == null) ? 0 : Right.Height; } }
            internal int SearchKey
            {
                get { return GetAvlNodeKeySessionOverride(searchKey); }
                private set { if (!SetAvlNodeKeySessionOverride(value)) searchKey = value; }
            }
            private DictionaryEntryListNode ValueListNode
            {
                get { return GetAvlNodeOtherChildSessionOverride(valueListNode); }
                set
                {
                    if (!SetAvlNodeOtherChildSessionOverride(value)) valueListNode = value;

                    if (value != null) value.SetOwnerOfAvlNode(this);
                    DropSnapshotOfThisAvlNode();
                }
            }
            internal DictionaryTreeNode Left
            {
                get { return GetAvlNodeLeftChildSessionOverride(left); }
                set
                {
                    if (!SetAvlNodeLeftChildSessionOverride(value)) left = value;

                    if (value != null) value.SetOwnerOfAvlNode(this);
                    DropSnapshotOfThisAvlNode();
                }
            }
            internal DictionaryTreeNode Right
            {
                get { return GetAvlNodeRightChildSessionOverride(right); }
                set
                {
                    if (!SetAvlNodeRightChildSessionOverride(value)) right = value;

                    if (value != null) value.SetOwnerOfAvlNode(this);
                    DropSnapshotOfThisAvlNode();
                }
            }

            /// <summary>
            /// A new node holds one entry and no children. Ownership of the list node is set
            /// directly, because the fields are assigned without going through the setters.
            /// </summary>
            internal DictionaryTreeNode(UndoableCollectionNode undoableCollectionNode, int searchKey, KeyedCollectionEntry entry)
                : base(undoableCollectionNode)
            {
                height = 1;
                this.searchKey = searchKey;
                valueListNode = new DictionaryEntryListNode(undoableCollectionNode, entry, null);
                valueListNode.SetOwnerOfAvlNode(this);
                left = null;
                right = null;
            }

            /// <summary>
            /// Visits the entry list and then both children, skipping any that are null.
            /// </summary>
            internal override void ForEachChild(Action<Node> action, bool includeFrozen)
            {
                DictionaryEntryListNode entryListNode = ValueListNode;
                if (entryListNode != null)
                    action(entryListNode);
                DictionaryTreeNode leftNode = Left;
                if (leftNode != null)
                    action(leftNode);
                DictionaryTreeNode rightNode = Right;
                if (rightNode != null)
                    action(rightNode);
            }

            #region Functions that are used from the parent collection but not to be seen outside

            /// <summary>
            /// Prepends, so the newest entry with a given hash is checked first.
            /// </summary>
            private void AddEntry(UndoableCollectionNode undoableCollectionNode, KeyedCollectionEntry entry)
            {
                ValueListNode = new DictionaryEntryListNode(undoableCollectionNode, entry, ValueListNode);
            }

            /// <summary>
            /// The list may become null here when its last entry is removed. Remove then either
            /// collapses this tree node or refills it.
            /// </summary>
            private void RemoveEntry(TKey key)
            {
                DictionaryEntryListNode entryListNode = ValueListNode;
                if (entryListNode == null) throw new InvalidOperationException("Operating on node with no values.");
                ValueListNode = entryListNode.Remove(key);
            }

            private void ClearEntries()
            {
                DictionaryEntryListNode entryListNode = ValueListNode;
                if (entryListNode == null) throw new InvalidOperationException("Operating on node with no values.");
                entryListNode.Clear();
                ValueListNode = null;
            }

            private bool ContainsEntryForKey(TKey key)
            {
                DictionaryEntryListNode entryListNode = ValueListNode;
                if (entryListNode == null) throw new InvalidOperationException("Operating on node with no values.");
                return entryListNode.ContainsKey(key);
            }

            private bool TryGetEntryValue(TKey key, out TNode value)
            {
                DictionaryEntryListNode entryListNode = ValueListNode;
                if (entryListNode == null) throw new InvalidOperationException("Operating on node with no values.");
                return entryListNode.TryGetValue(key, out value);
            }

            #endregion /////////////////////////////////////////////////////////////////////
            #region // Dictionary functions that can be called from the collection

            /// <summary>
            /// An equal hash either adds to this node's list or throws for an equal key; the shape
            /// does not change, so no height update is needed. A missing child receives a new
            /// one-node subtree, and only the height is recomputed: with the other side at most one
            /// node tall, attaching a single node cannot unbalance this node.
            /// </summary>
            internal DictionaryTreeNode Add(UndoableCollectionNode undoableCollectionNode, int searchKey, KeyedCollectionEntry entry)
            {
                int existingKey = SearchKey;
                if (existingKey == searchKey)
                {
                    if (ContainsEntryForKey(entry.Key))
                        throw new ArgumentException("The key already exists in the Dictionary.");
                    AddEntry(undoableCollectionNode, entry);
                    return this;
                }
                if (existingKey < searchKey)
                {
                    if (Right != null)
                    {
                        Right = Right.Add(undoableCollectionNode, searchKey, entry);
                        return BalanceLeftIfNeeded();
                    }
                    Right = new DictionaryTreeNode(undoableCollectionNode, searchKey, entry);
                    UpdateHeight();
                }
                else
                {
                    if (Left != null)
                    {
                        Left = Left.Add(undoableCollectionNode, searchKey, entry);
                        return BalanceRightIfNeeded();
                    }
                    Left = new DictionaryTreeNode(undoableCollectionNode, searchKey, entry);
                    UpdateHeight();
                }

                return this;
            }

            /// <summary>
            /// Descends by hash and walks the entry list only at a node whose hash matches.
            /// Reaching a missing child yields false with a default value.
            /// </summary>
            internal bool TryGetValue(int searchKey, TKey key, out TNode value)
            {
                int existingKey = SearchKey;
                if (existingKey == searchKey)
                    return TryGetEntryValue(key, out value);
                if (existingKey < searchKey && Right != null)
                    return Right.TryGetValue(searchKey, key, out value);
                if (searchKey < existingKey && Left != null)
                    return Left.TryGetValue(searchKey, key, out value);

                value = default(TNode);
                return false;
            }

            /// <summary>
            /// The out flag tells ancestors whether a tree node disappeared. If only a list entry
            /// went away, the shape is unchanged and they return themselves without rebalancing. A
            /// hash that is not found throws ArgumentException.
            /// </summary>
            internal DictionaryTreeNode Remove(int searchKey, TKey key, out bool removedAvlTreeNode)
            {
                int existingKey = SearchKey;
                if (existingKey == searchKey)
                {
                    RemoveEntry(key);
                    if (ValueListNode == null)
                    {
                        removedAvlTreeNode = true;
                        // With no left child, the right subtree (possibly null) replaces this node
                        // directly.
                        if (Left == null)
                        {
                            DetachAvlNode();
                            return Right;
                        }

                        int maxSearchKey;
                        DictionaryEntryListNode maxValueListNode;
                        // Otherwise the largest hash from the left subtree moves into this node,
                        // together with its entry list. This node stays in place, and its left
                        // side, now shorter, is rebalanced.
                        Left = Left.RemoveMaxNode(out maxSearchKey, out maxValueListNode);
                        SearchKey = maxSearchKey;
                        ValueListNode = maxValueListNode;
                        return BalanceLeftIfNeeded();
                    }
                    removedAvlTreeNode = false;
                    return this;
                }

                if (existingKey < searchKey)
                {
                    if (Right == null)
                        throw new ArgumentException("No item to remove exists in the Set.");

                    Right = Right.Remove(searchKey, key, out removedAvlTreeNode);
                    if (removedAvlTreeNode)
                        return BalanceRightIfNeeded();

                    return this;
                }

                if (Left == null)
                    throw new ArgumentException("No item to remove exists in the Set.");

                Left = Left.Remove(searchKey, key, out removedAvlTreeNode);
                if (removedAvlTreeNode)
                    return BalanceLeftIfNeeded();

                return this;
            }

            /// <summary>
            /// Every node must still hold entries, since ClearEntries throws
            /// InvalidOperationException on an empty list.
            /// </summary>
            internal void Clear()
            {
                if (Left != null)
                    Left.Clear();
                ClearEntries();
                if (Right != null)
                    Right.Clear();
                DetachAvlNode();
            }

            #endregion /////////////////////////////////////////////////////////////////////
            #region // Internal function for the dictionary tree

            /// <summary>
            /// Null children count as height 0, so a node with no children gets height 1.
            /// </summary>
            private void UpdateHeight()
            {
                Height = Math.Max(LeftHeight, RightHeight) + 1;
            }

            /// <summary>
            /// Hash order needs no index bookkeeping, unlike the list tree's rotations; only child
            /// links and heights change.
            /// </summary>
            private DictionaryTreeNode RotateRight()
            {
                DictionaryTreeNode root = Left;
                Left = root.Right;

                root.Right = this;

                UpdateHeight();
                root.UpdateHeight();

                return root;
            }

            private DictionaryTreeNode RotateLeft()
            {
                DictionaryTreeNode root = Right;
                Right = root.Left;

                root.Left = this;

                UpdateHeight();
                root.UpdateHeight();

                return root;
            }

            /// <summary>
            /// A left height over the right height plus one is at least 2, so Left is non-null
            /// here. The single-versus-double rotation choice matches the list tree's.
            /// </summary>
            private DictionaryTreeNode BalanceRightIfNeeded()
            {
                if (LeftHeight > RightHeight + 1)
                {
                    DictionaryTreeNode left = Left;
                    if (left.LeftHeight >= left.RightHeight)
                        return RotateRight();

                    Left = left.RotateLeft();
                    return RotateRight();
                }

                UpdateHeight();
                return this;
            }

            /// <summary>
            /// Mirror of BalanceRightIfNeeded for a right side that is too tall.
            /// </summary>
            private DictionaryTreeNode BalanceLeftIfNeeded()
            {
                if (RightHeight > LeftHeight + 1)
                {
                    DictionaryTreeNode right = Right;
                    if (right.RightHeight >= right.LeftHeight)
                        return RotateLeft();

                    Right = right.RotateRight();
                    return RotateLeft();
                }

                UpdateHeight();
                return this;
            }

            /// <summary>
            /// Follows right links to the largest hash, hands out its key and list, and replaces
            /// that node with its left subtree. Each ancestor then rebalances for a shorter right
            /// side.
            /// </summary>
            private DictionaryTreeNode RemoveMaxNode(out int maxKey, out DictionaryEntryListNode valueListNode)
            {
                if (Right == null)
                {
                    maxKey = SearchKey;
                    valueListNode = ValueListNode;
                    DetachAvlNode();
                    return Left;
                }

                Right = Right.RemoveMaxNode(out maxKey, out valueListNode);
                return BalanceRightIfNeeded();
            }

            #endregion /////////////////////////////////////////////////////////////////////
            #region Serialization

            /// <summary>
            /// Any of the three child references may be null. Owners are registered only for those
            /// that exist.
            /// </summary>
            protected DictionaryTreeNode(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                searchKey = info.GetInt32("SearchKey");
                left = (DictionaryTreeNode)info.GetValue("Left", typeof(DictionaryTreeNode));
                right = (DictionaryTreeNode)info.GetValue("Right", typeof(DictionaryTreeNode));
                valueListNode = (DictionaryEntryListNode)info.GetValue("DictionaryEntryListNode", typeof(DictionaryEntryListNode));

                height = info.GetInt32("Height");

                if (left != null) left.NodeInternals.AddOwner(this);
                if (right != null) right.NodeInternals.AddOwner(this);
                if (valueListNode != null) valueListNode.NodeInternals.AddOwner(this);
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("SearchKey", SearchKey);
                info.AddValue("Left", Left, typeof(DictionaryTreeNode));
                info.AddValue("Right", Right, typeof(DictionaryTreeNode));
                info.AddValue("DictionaryEntryListNode", ValueListNode, typeof(DictionaryEntryListNode));
                info.AddValue("Height", Height);
            }

            #endregion /////
        }

        /// <summary>
        /// Minimal list used in the dictionary.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class DictionaryEntryListNode : AvlNode
        {
            /// <summary>
            /// The entry is owned by its list leaf; this node is only its secondary owner.
            /// </summary>
            private KeyedCollectionEntry entry;
            private DictionaryEntryListNode next;

            /// <summary>
            /// Reads the entry's cached key, so comparisons use the value the entry was indexed
            /// under.
            /// </summary>
            private TKey Key
            {
                get { return Entry.Key; }
            }

            /// <summary>
            /// The setter also makes this node the entry's dictionary owner.
            /// </summary>
            internal KeyedCollectionEntry Entry
            {
                get { return GetAvlNodeValueSessionOverride(entry); }
                set
                {
                    if (!SetAvlNodeValueSessionOverride(value)) entry = value;

                    value.SetDictionaryOwner(this);
                }
            }

            private DictionaryEntryListNode Next
            {
                get { return GetAvlNodeOtherChildSessionOverride(next); }
                set
                {
                    if (!SetAvlNodeOtherChildSessionOverride(value)) next = value;

                    if(value != null) value.SetOwnerOfAvlNode(this);
                    DropSnapshotOfThisAvlNode();
                }
            }

            /// <summary>
            /// The tail is linked before the entry is set, so the new node becomes the list head.
            /// </summary>
            internal DictionaryEntryListNode(UndoableCollectionNode undoableCollectionNode, KeyedCollectionEntry entry, DictionaryEntryListNode next)
                : base(undoableCollectionNode)
            {
                Next = next;
                Entry = entry;
            }

            /// <summary>
            /// Uses object.Equals, which keeps TKey's own equality.
            /// </summary>
            internal bool ContainsKey(TKey key)
            {
                return Equals(Key, key) || (Next != null && Next.ContainsKey(key));
            }

            /// <summary>
            /// A linear walk; the lists only hold keys whose hashes collide, so they are normally a
            /// single node.
            /// </summary>
            internal bool TryGetValue(TKey key, out TNode value)
            {
                if (Equals(Key, key))
                {
                    value = Entry.Node;
                    return true;
                }

                DictionaryEntryListNode next = Next;
                if (next != null)
                    return next.TryGetValue(key, out value);

                value = default(TNode);
                return false;
            }

            /// <summary>
            /// Returns the list with the matching node unlinked. An unmatched key at the end of the
            /// list throws ArgumentException.
            /// </summary>
            internal DictionaryEntryListNode Remove(TKey key)
            {
                if (Equals(Key, key))
                {
                    Entry.SetDictionaryOwner(null);
                    DetachAvlNode();
                    return Next;
                }

                DictionaryEntryListNode next = Next;
                if (next != null)
                {
                    Next = next.Remove(key);
                    return this;
                }

                throw new ArgumentException("The entry does not exist in the collection.");
            }

            /// <summary>
            /// Clears the whole tail, resetting each entry's dictionary owner before detaching.
            /// </summary>
            internal void Clear()
            {
                Entry.SetDictionaryOwner(null);
                DictionaryEntryListNode next = Next;
                if (next != null)
                    next.Clear();
                DetachAvlNode();
            }

            /// <summary>
            /// The entry is not a child here; it is visited through its list leaf instead.
            /// </summary>
            internal override void ForEachChild(Action<Node> action, bool includeFrozen)
            {
                DictionaryEntryListNode next = Next;
                if (next != null)
                    action(next);
            }

            #region // Serialization
            /// <summary>
            /// The entry's dictionary owner is restored, but this node is not added as its owner;
            /// that role belongs to the leaf.
            /// </summary>
            protected DictionaryEntryListNode(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                entry = (KeyedCollectionEntry)info.GetValue("Entry", typeof(KeyedCollectionEntry));
                next = (DictionaryEntryListNode)info.GetValue("Next", typeof(DictionaryEntryListNode));
                if (next != null)
                    next.NodeInternals.AddOwner(this);
                entry.SetDictionaryOwner(this);

            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("Entry", Entry, typeof(KeyedCollectionEntry));
                info.AddValue("Next", Next, typeof(DictionaryEntryListNode));
            }
            #endregion /////////
        }

        #endregion Internals for the AVL tree structure underlying the collection
        
        #region IEnumerable<TNode> Members

        /// <summary>
        /// Returns an enumerator that will iterate through the collection.
        /// </summary>
        /// <returns>The enumerator.</returns>
        /// <remarks>
        /// The enumerator is guaranteed to remain unaffected by any changes in the
        /// underlying collection. I.e. modifying the underlying collection while using
        /// the enumerator will not change or invalidate it.
        /// </remarks>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public IEnumerator<TNode> GetEnumerator()
        {
            // AvlToList copies every element before the first MoveNext, so the cost is O(N) even
            // if iteration stops early.
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return AvlToList().GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that will iterate through the collection.
        /// </summary>
        /// <returns>The enumerator.</returns>
        [ApiVersion("2.0")]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Shares the typed enumerator, including its snapshot copy.
            return GetEnumerator();
        }
        #endregion

        #region // Dictionary functions
        /// <summary>
        /// Determines whether the collection contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to check for.</param>
        /// <returns><c>true</c> if the contains contains an element with the specified key;
        /// otherwise, <c>false</c>.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public bool ContainsKey(TKey key)
        {
            // A null key throws ArgumentNullException rather than returning false.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("key", key);
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return AvlContainsKey(key);
        }

        /// <summary>
        /// Gets the element with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value associated with the specified key.</param>
        /// <returns>
        /// <c>true if</c> the collection contains an element with the specified key;
        /// otherwise, <c>false</c>.
        /// </returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public bool TryGetValue(TKey key, out TNode value)
        {
            // Null keys are rejected before the dictionary is searched.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("key", key);
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return AvlTryGetValue(key, out value);
        }

        /// <summary>
        /// Removes the element with the specified key.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns><c>true</c> if the element is successfully removed;
        /// otherwise, <c>false</c>.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public bool Remove(TKey key)
        {
            // A missing key returns false without opening a transaction. Otherwise the item's
            // index is found by tree ancestry inside the transaction, and the item is detached
            // after the command.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("key", key);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            TNode deleteItem;
            if (AvlTryGetValue(key, out deleteItem))
            {
                NodeInternals.InternalTransaction(delegate
                {
                    NodeInternals.ExecuteCommand(new RemoveCommand(this, IndexOf(deleteItem)));
                    UndoableNodeInternals.DetachItemFromUndoableNode(deleteItem);
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the element with the specified key.
        /// </summary>
        /// <param name="key">Index to element to get.</param>
        /// <returns>The element with the specified key.</returns>
        [ApiVersion("2.0")]
        public TNode this[TKey key]
        {
            // A missing key throws KeyNotFoundException through AvlGet.
            [ApiVersion("2.0")]
            get { Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("key", key); UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();return AvlGet(key); }
        }

        #endregion

        #region Convenience methods

        /// <summary>
        /// Returns a <c>TNode</c> array containing all elements in the collection.
        /// </summary>
        /// <returns>The array copy.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public TNode[] ToArray()
        {
            // Returns a new array, so later changes to the collection do not show up in it.
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return AvlToList().ToArray();
        }

        /// <summary>
        /// Copies all elements in <paramref name="collection"/> to the end of the collection.
        /// </summary>
        /// <param name="collection">Collection with elements to copy to the collection.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void AddRange(IEnumerable<TNode> collection)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("collection", collection);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            // Validation of keys and the index happens inside InsertRange. That method opens its
            // own transaction within this one.
            NodeInternals.InternalTransaction(delegate { InsertRange(AvlCount, collection); });
        }

        /// <summary>
        /// Copies all elements in <paramref name="collection"/> to the collection starting at <paramref name="index"/>.
        /// </summary>
        /// <param name="index">Start position for insertion.</param>
        /// <param name="collection">Collection with elements to copy to the collection.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void InsertRange(int index, IEnumerable<TNode> collection)
        {
            // Materializes the source once, so a lazy sequence is read a single time.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentIndex("index", Count + 1, index);
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("collection", collection);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            List<TNode> nodes = new List<TNode>(collection);
            Elteno.Dxp.Internal.Utilities.Collections.Set<TKey> newKeys = new Elteno.Dxp.Internal.Utilities.Collections.Set<TKey>();
            // Every key is checked against the collection and against the batch before anything
            // changes. Example: with existing keys {1, 2}, the batch [3, 4, 3] fails on the third
            // element and nothing is inserted.
            foreach (TNode node in nodes)
            {
                TKey key = KeyedCollectionEntry.GetKeyValue(node, keyPropertyName);
                if (key == null)
                    throw new ArgumentNullException(null, Localization.Format("Null value not allowed for argument collection element key."));
                if (AvlContainsKey(key))
                    throw new ArgumentException(Localization.Format("The key '{0}' is already in the collection.", key));
                if (newKeys.Contains(key))
                    throw new ArgumentException(Localization.Format("Duplicate keys '{0}' in the specified collection.", key));
                newKeys.Add(key);
            }

            NodeInternals.InternalTransaction(delegate
            {
                // All items are attached first; one command then inserts them, so undo removes the
                // whole batch in one step.
                using (Elteno.Dxp.Internal.Utilities.Timing.BeginBlock("Configure keyed collection."))
                {
                    foreach (TNode tNode in nodes)
                        UndoableNodeInternals.AttachItemToUndoableNode(tNode);
                }
                NodeInternals.ExecuteCommand(new InsertRangeCommand(this, index, nodes.ToArray()));
            });
        }

        /// <summary>
        /// Removes <paramref name="count"/> elements from the collection starting at <paramref name="index"/>.
        /// </summary>
        /// <param name="index">Start index for removal operation.</param>
        /// <param name="count">Number of elements to remove.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void RemoveRange(int index, int count)
        {
            // The index must be valid even when count is 0, since the bounds check runs before the
            // early return.
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            if (index < 0 || index >= AvlCount)
                throw new ArgumentOutOfRangeException();

            if (count == 0)
                return;

            try
            {
                NodeInternals.InternalTransaction(delegate
                {
                    // A negative count makes the array allocation throw OverflowException. A count
                    // that runs past the end makes List.CopyTo throw. The catch blocks below turn
                    // both into ArgumentException.
                    TNode[] nodes = new TNode[count];
                    AvlToList().CopyTo(index, nodes, 0, count);
                    NodeInternals.ExecuteCommand(new RemoveRangeCommand(this, index, nodes));
                    foreach (TNode node in nodes)
                        UndoableNodeInternals.DetachItemFromUndoableNode(node);
                });
            }
            catch (OverflowException ex) { throw new ArgumentException(ex.Message); }
            catch (ArgumentOutOfRangeException ex) { throw new ArgumentException(ex.Message); }
            catch (ArgumentNullException ex) { throw new ArgumentException(ex.Message); }

        }

        /// <summary>
        /// Completely replaces all elements in the collection with the elements in <paramref name="collection"/>.
        /// </summary>
        /// <param name="collection">Collection with elements to copy to the collection.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void ReplaceAll(IEnumerable<TNode> collection)
        {
            // Keys are checked only for null and for duplicates within the new set. Clashes with
            // existing keys do not matter, because every existing element is replaced.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("collection", collection);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            Elteno.Dxp.Internal.Utilities.Collections.Set<TKey> newKeys = new Elteno.Dxp.Internal.Utilities.Collections.Set<TKey>();
            // The source is enumerated several times here and below, so it must yield the same
            // elements on each pass.
            foreach (TNode node in collection)
            {
                TKey key = KeyedCollectionEntry.GetKeyValue(node, keyPropertyName);
                if (key == null)
                    throw new ArgumentNullException(null, Localization.Format("Null value not allowed for argument collection element key."));
                if (newKeys.Contains(key))
                    throw new ArgumentException(Localization.Format("Duplicate keys '{0}' in the specified collection.", key));
                newKeys.Add(key);
            }

            TNode[] allOldItems = AvlToList().ToArray();
            TNode[] newNodes = ReplaceAllCommand.ToArray(collection);
            // When old and new elements match one to one, the method returns without recording a
            // command, which makes no-op sorts and RemoveAll calls with no matches free.
            if (Elteno.Dxp.Internal.Utilities.Collections.Arrays.AllElementsAreEqual(allOldItems, newNodes))
                return;

            NodeInternals.InternalTransaction(delegate
            {
                // Computes which items stay, arrive or leave. Example: old [A, B, C] and new [C,
                // D] leave {D} to attach and [A, B] to detach, while C stays attached throughout.
                Elteno.Dxp.Internal.Utilities.Collections.Set<TNode> newItems = new Elteno.Dxp.Internal.Utilities.Collections.Set<TNode>();
                newItems.AddRange(collection);
                List<TNode> itemsToRemove = new List<TNode>();

                foreach (TNode item in this)
                    if (!newItems.Remove(item))
                        itemsToRemove.Add(item);

                foreach (TNode node in newItems)
                    UndoableNodeInternals.AttachItemToUndoableNode(node);


                // The command holds both full arrays, so undo restores the exact old order.
                NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, allOldItems, newNodes));

                foreach (TNode tNode in itemsToRemove)
                    UndoableNodeInternals.DetachItemFromUndoableNode(tNode);
            });
        }

        /// <summary>
        /// Removes all elements that matches <paramref name="match"/>.
        /// </summary>
        /// <param name="match">Delegate used to determine whether an element should be removed.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void RemoveAll(Predicate<TNode> match)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("match", match);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            // Filters a copy and applies the result through ReplaceAll as one undoable command.
            List<TNode> list = AvlToList();
            list.RemoveAll(match);
            ReplaceAll(list);
        }

        /// <summary>
        /// Returns a read-only list with the elements of the collection.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public IList<TNode> AsReadOnly()
        {
            // Wraps a copy, so the returned list does not follow later changes.
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return AvlToList().AsReadOnly();
        }

        /// <summary>
        /// Returns a newly created <c>List</c> with all elements copied from the collection.
        /// </summary>
        /// <returns>The newly created list.</returns>
        internal List<TNode> ToList()
        {
            // Used by the search helpers below; each call makes a new copy.
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return AvlToList();
        }

        /// <summary>
        /// Returns a newly created <c>Collection</c> with all elements copied from the collection.
        /// </summary>
        /// <returns>The newly created collection.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public Collection<TNode> ToCollection()
        {
            // The Collection wraps its own list copy.
            UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return new Collection<TNode>(AvlToList());
        }

        #endregion /////////////////////////////////////////////////////////////////////
        #region Operations that create a new list of objects, calculates and replaces the entire list.

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate,
        /// and returns the first occurrence within the entire collection.
        /// </summary>
        /// <param name="match">The predicate to check for each element.</param>
        /// <returns>The first element matching <paramref name="match"/>.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public TNode Find(Predicate<TNode> match)
        {
            // A linear scan over a copy; no key index is involved.
            return ToList().Find(match);
        }

        /// <summary>
        /// Determines whether the collection contains elements that match the conditions defined by
        /// the specified predicate.
        /// </summary>
        /// <param name="match">The predicate to check for each element.</param>
        /// <returns><c>true</c> if any element matches, otherwise <c>false</c>.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public bool Exists(Predicate<TNode> match)
        {
            // A linear scan over a copy.
            return ToList().Exists(match);
        }

        /// <summary>
        /// Sorts the elements in the collection using the default comparer.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void Sort()
        {
            // Sorting only reorders the same nodes, so ReplaceAll attaches and detaches nothing
            // and records a single command. List.Sort throws InvalidOperationException when the
            // default comparer cannot compare TNode.
            List<TNode> list = AvlToList();
            list.Sort();
            ReplaceAll(list);
        }

        /// <summary>
        /// Sorts the elements in the collection using the specified <c>Comparison</c>.
        /// </summary>
        /// <param name="comparison">The comparison method to use.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void Sort(Comparison<TNode> comparison)
        {
            // Same approach as Sort(), with the caller's comparison.
            List<TNode> list = AvlToList();
            list.Sort(comparison);
            ReplaceAll(list);
        }

        /// <summary>
        /// Sorts the elements in the collection using the specified comparer.
        /// </summary>
        /// <param name="comparer">The comparer to use.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void Sort(IComparer<TNode> comparer)
        {
            // Same approach, with the caller's comparer.
            List<TNode> list = AvlToList();
            list.Sort(comparer);
            ReplaceAll(list);
        }

        /// <summary>
        /// Sorts a range of elements in the collection using the specified comparer.
        /// </summary>
        /// <param name="index">Index to start sorting at.</param>
        /// <param name="count">Number of elements to sort.</param>
        /// <param name="comparer">The comparer to use.</param>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public void Sort(int index, int count, IComparer<TNode> comparer)
        {
            // Only the given range is reordered. List.Sort validates index and count and throws
            // before anything changes.
            List<TNode> list = AvlToList();
            list.Sort(index, count, comparer);
            ReplaceAll(list);
        }

        /// <summary>
        /// toIndex is read after the removal. Example: [A, B, C, D] with Move(0, 2) gives [B, C, A,
        /// D]. Indices are checked only by List itself.
        /// </summary>
        internal void Move(int fromIndex, int toIndex)
        {
            NodeInternals.InternalTransaction(delegate
            {
                List<TNode> list = AvlToList();
                TNode toMove = list[fromIndex];
                list.RemoveAt(fromIndex);
                list.Insert(toIndex, toMove);
                ReplaceAll(list);
            });
        }

        /// <summary>
        /// Returns a read-only collection containing all elements that matches the conditions defined
        /// by the specified predicat.
        /// </summary>
        /// <param name="match">The predicate to check for each element.</param>
        /// <returns>The read-only collection.</returns>
        [ApiVersion("2.0")]
        [ActionModsApiAttribute("2.0", ActionModsApproval.NotExposedToScripting, ActionModCapability.Informational, "Extension APIs are not applicable to scripting.")]
        public Collection<TNode> FindAll(Predicate<TNode> match)
        {
            return new Collection<TNode>(ToList().FindAll(match));
        }

        #endregion /////////////////////////////////////////////////////////////////////

        #region Serialization

        [Protected]
        internal UndoableKeyedCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Clone and snapshot contexts carry the whole tree structure and count, so no rebuild
            // is needed; owners are re-registered when the tree is not empty.
            if (context.IsCloneOrSnapshotSerialization())
            {
                avlCount = info.GetInt32("Count");
                avlListRoot = (KeyedCollectionListEntry)info.GetValue("ListRoot", typeof(KeyedCollectionListEntry));
                avlDictionaryRoot = (DictionaryTreeNode)info.GetValue("DictionaryRoot", typeof(DictionaryTreeNode));
                if (avlListRoot != null)
                {
                    avlListRoot.NodeInternals.AddOwner(this);
                    avlDictionaryRoot.NodeInternals.AddOwner(this);
                }
            }
            else
            {
                // Other contexts carry only the element array. The trees stay empty until the
                // post-deserialization callback inserts the elements.
                TNode[] deserializedElements = (TNode[])info.GetValue("Elements", typeof(TNode[]));
                DeserializationContext.AddPostDeserializationCallback(context, delegate
                {
                    PerformPostDeserializationInitialization(deserializedElements);
                });
                avlCount = 0;
                avlListRoot = null;
                avlDictionaryRoot = null;
            }
        }

        /// <summary>
        /// Mirrors the constructor: clone and snapshot contexts write the trees, and other contexts
        /// write the elements in list order.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            if (context.IsCloneOrSnapshotSerialization())
            {
                info.AddValue("Count", AvlCount);
                info.AddValue("ListRoot", AvlListRoot, typeof(KeyedCollectionListEntry));
                info.AddValue("DictionaryRoot", AvlDictionaryRoot, typeof(DictionaryTreeNode));
            }
            else
            {
                TNode[] cachedItemArray = new TNode[AvlCount];
                AvlToList().CopyTo(cachedItemArray, 0);
                info.AddValue("Elements", cachedItemArray, typeof(TNode[]));
            }
        }

        #endregion

        #region Support for redo/undo

        /// <summary>
        /// The undo state is a plain list copy of the elements in order.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override object GetPropertyStateCore()
        {
            return AvlToList();
        }

        /// <summary>
        /// Restores the state through ReplaceAll, so it is validated, recorded and attached like a
        /// user replacement.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override void SetPropertyStateCore(object state)
        {
            List<TNode> stateObject = (List<TNode>)state;
            ReplaceAll(stateObject);
        }

        /// <summary>
        /// Returns the current nodes that are absent from the saved state. Example: a state of [A,
        /// B] with a current list of [B, C] gives [C]. Null nodes are not reported.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override IList<DocumentNode> GetRemovedDocumentNodesCore(object state)
        {
            Elteno.Dxp.Internal.Utilities.Collections.Set<TNode> oldCollection = new Elteno.Dxp.Internal.Utilities.Collections.Set<TNode>((List<TNode>)state);
            List<DocumentNode> removedDocumentNodeList = new List<DocumentNode>();
            foreach (TNode node in this)
            {
                if (!oldCollection.Remove(node))
                {
                    if (node != null)
                        removedDocumentNodeList.Add(node);
                }
            }
            return removedDocumentNodeList;
        }

        #endregion /////////////////////////////////////////////////////////////////////
    }
}
