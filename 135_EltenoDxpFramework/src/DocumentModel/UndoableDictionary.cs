/*
 * Keeps a dictionary in a tree of DictionaryTreeNode entries, found by key hash code, and routes
 * every change through an undoable command. Each public change validates its arguments and checks
 * that modification is allowed. Inside one internal transaction it then attaches incoming values,
 * executes an AddCommand, RemoveCommand, SetCommand or ReplaceAllCommand, and detaches values the
 * dictionary no longer holds. The commands call the private Avl helpers, which read and write the
 * root and count through properties that consult the session overrides and close the current
 * validity span while the dictionary is attached or shared. Reads call
 * LimitGenerationUsedByRuntimeProperty first, and most of them hand back a fresh list rather than
 * the tree. Serialization stores the tree itself for clones and snapshots, and otherwise a flat
 * entry array that is rebuilt after deserialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.AvlNodes;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A collection class that represents a dictionary. It supports undo and redo.
    /// </summary>
    /// <typeparam name="TKey">The type of keys in the dictionary.</typeparam>
    /// <typeparam name="TValue">The type of values in the dictionary.</typeparam>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
public sealed class UndoableDictionary<TKey, TValue> : UndoableCollectionNode, IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Entry count; always read and written through AvlCount except in the constructors.
        /// </summary>
        private int avlCount;
        /// <summary>
        /// Root of the tree, null while the dictionary is empty; always accessed through AvlRoot
        /// except in the constructors.
        /// </summary>
        private DictionaryTreeNode<TKey, TValue> avlRoot;

        /// <summary>
        /// The getter returns whatever GetAvlCountSessionOverride yields for the field, and the
        /// setter writes the field only when SetAvlCountSessionOverride returns false.
        /// </summary>
        private int AvlCount
        {
            get
            { return GetAvlCountSessionOverride(this.avlCount); }
            set
            {
                if (!SetAvlCountSessionOverride(value))
                    this.avlCount = value;
            }
        }

        /// <summary>
        /// Add, Remove and Clear all reassign the root, so the ownership call and the span closing
        /// in this setter run for each of those structural changes.
        /// </summary>
        private DictionaryTreeNode<TKey, TValue> AvlRoot
        {
            get
            { return GetAvlRootSessionOverride(this.avlRoot); }
            set
            {
                // Same pattern as AvlCount: the field is written only when
                // SetAvlRootSessionOverride returns false.
                if (!SetAvlRootSessionOverride(value))
                    this.avlRoot = value;
                // Null is stored when the tree is cleared, and a null root has no owner to set.
                if (value != null)
                    value.SetOwnerOfAvlNode(this);

                // Snapshots are dropped only while the dictionary is attached or shared; a
                // detached dictionary can change without touching validity spans.
                if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
                {
                    UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
                }
            }
        }

        /// <summary>
        /// Used by AvlSet when the tree is empty; the message includes the key's string form.
        /// </summary>
        private static void ThrowKeyNotExists(TKey key)
        {
            throw new InvalidOperationException(Localization.Format("Attempt to set value of key that does not exist: '{0}'.", key));
        }

        /// <summary>
        /// Replaces the value of an existing key and returns the previous value, which SetCommand
        /// keeps so that undo can put it back.
        /// </summary>
        private TValue AvlSet(TKey key, TValue value)
        {
            // An empty tree has no root to search, so setting any key fails here.
            if (this.AvlCount == 0)
                ThrowKeyNotExists(key);

            // The hash code locates the entry in the tree, and the key itself is passed along with
            // it.
            int hashkey = key.GetHashCode();
            TValue oldValue = this.AvlRoot.Set(hashkey, key, value, this);

            // Set leaves AvlRoot unassigned, so the root setter's span closing does not run; the
            // same step is repeated here.
            if (InternalNodeState == InternalNodeState.Attached || InternalNodeState == InternalNodeState.Shared)
            {
                UndoableNodeInternals.CloseCurrentValiditySpanAndDropSnapshots();
            }
            return oldValue;
        }

        /// <summary>
        /// Does not check for an existing key; Add does that before the command is created. The
        /// first entry becomes a new root, and later entries go through the root's Add, whose
        /// result is stored back as the root.
        /// </summary>
        private void AvlAdd(TKey key, TValue value)
        {
            int hashkey = key.GetHashCode();
            if (this.AvlCount == 0)
                this.AvlRoot = new DictionaryTreeNode<TKey, TValue>(this, hashkey, key, value);
            else
                this.AvlRoot = this.AvlRoot.Add(this, hashkey, key, value);
            // The count goes up after the root is stored, so AvlCount matches the tree once the
            // method returns.
            this.AvlCount++;
        }

        /// <summary>
        /// Flattens the tree into a new list sized to the count, in the order AddToList produces.
        /// Keys, Values, enumeration, CopyTo and serialization all read from this copy, so later
        /// changes to the dictionary do not affect a list already returned.
        /// </summary>
        private List<KeyValuePair<TKey, TValue>> AvlToList()
        {
            List<KeyValuePair<TKey, TValue>> list = new List<KeyValuePair<TKey, TValue>>(this.AvlCount);
            if (this.AvlCount > 0)
                this.AvlRoot.AddToList(list);
            return list;
        }

        /// <summary>
        /// Callers remove only keys known to be present: Remove looks the key up first, and
        /// AddCommand.Unexecute reverses an earlier add. An empty tree is left alone.
        /// </summary>
        private void AvlRemove(TKey key)
        {
            if (this.AvlCount > 0)
            {
                bool removed;
                int hashkey = key.GetHashCode();
                // The root's Remove returns the root to keep, which is assigned back so ownership
                // and span closing apply.
                this.AvlRoot = this.AvlRoot.Remove(hashkey, key, out removed, this);
                this.AvlCount--;
            }
        }

        /// <summary>
        /// Lets the root's Clear run on the whole tree before the root is dropped; on an empty
        /// dictionary nothing happens.
        /// </summary>
        private void AvlClear()
        {
            if (this.AvlCount > 0)
            {
                this.AvlRoot.Clear(this);
                this.AvlRoot = null;
                this.AvlCount = 0;
            }
        }

        /// <summary>
        /// Builds a tree by adding the entries in array order and sets the count to the array
        /// length, so the array must hold distinct keys. ReplaceAll checks new keys for that, and
        /// old arrays come from the tree itself. Both command paths call AvlClear first.
        /// </summary>
        private void AvlCreateTreeFromArray(KeyValuePair<TKey, TValue>[] entries)
        {
            DictionaryTreeNode<TKey, TValue> treeNode = null;
            foreach (KeyValuePair<TKey, TValue> kvp in entries)
            {
                int hashkey = kvp.Key.GetHashCode();
                if (treeNode == null)
                    treeNode = new DictionaryTreeNode<TKey, TValue>(this, hashkey, kvp.Key, kvp.Value);
                else
                    treeNode = treeNode.Add(this, hashkey, kvp.Key, kvp.Value);
            }
            // An empty array leaves treeNode null, giving an empty dictionary with count zero.
            this.AvlRoot = treeNode;
            this.AvlCount = entries.Length;
        }

        /// <summary>
        /// Looks the key up and discards the value.
        /// </summary>
        private bool AvlContainsKey(TKey key)
        {
            TValue value;
            return this.AvlTryGetValue(key, out value);
        }

        /// <summary>
        /// Empty dictionaries answer false with the default value without computing a hash code.
        /// </summary>
        private bool AvlTryGetValue(TKey key, out TValue value)
        {
            if (this.AvlCount == 0)
            {
                value = default(TValue);
                return false;
            }
            int hashkey = key.GetHashCode();
            return this.AvlRoot.TryGetValue(hashkey, key, out value);
        }

        /// <summary>
        /// Goes through the public TryGetValue, so the key is validated and the generation limited
        /// a second time; a missing key raises KeyNotFoundException.
        /// </summary>
        private TValue AvlGet(TKey key)
        {
            TValue value;
            if (TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Validates both element types through the node internals, then rejects keys of any type
        /// that derives from Node. It starts empty by writing the fields directly, bypassing the
        /// session-override properties.
        /// </summary>
        internal UndoableDictionary(PropertyName propertyName)
            : base(propertyName)
        {
            ((IUndoableNodeBase)UndoableNodeInternals).ValidateElementType<TValue>();
            ((IUndoableNodeBase)this.UndoableNodeInternals).ValidateElementType<TKey>();
            Type keyType = typeof(TKey);
            if (typeof(Node).IsAssignableFrom(keyType))
                throw new ArgumentException(Localization.Format("The type '{0}' is not allowed as key type in an UndoableDictionary since it inherits from Node.", keyType));

            this.avlCount = 0;
            this.avlRoot = null;
        }

        [DoNotUseOutsideAssembly]
        internal override void ForEachChild(Action<Node> action, bool includeFrozen)
        {
            // Only the root tree node is a direct child; entries are reached through it.
            DictionaryTreeNode<TKey, TValue> tmp = this.AvlRoot;
            if (tmp != null)
                action(tmp);
        }

        //// implementation of ISerializable

        private UndoableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // For clones and snapshots the tree is read back as a whole, and this dictionary is
            // added as an owner of its root.
            if (context.IsCloneOrSnapshotSerialization())
            {
                this.avlCount = info.GetInt32("Count");
                this.avlRoot = (DictionaryTreeNode<TKey, TValue>)info.GetValue("Root", typeof(DictionaryTreeNode<TKey, TValue>));
                if (this.avlRoot != null)
                {
                    this.avlRoot.NodeInternals.AddOwner(this);
                }
            }
            else
            {
                // For other contexts only the flat entries are read. They are added to the tree by
                // a callback that DeserializationContext runs later, so the dictionary stays empty
                // until that callback fires.
                KeyValuePair<TKey, TValue>[] entries = (KeyValuePair<TKey, TValue>[])info.GetValue("Entries", typeof(KeyValuePair<TKey, TValue>[]));
                DeserializationContext.AddPostDeserializationCallback(context, delegate { this.PerformPostDeserializationInitialization(entries); });
                this.avlCount = 0;
                this.avlRoot = null;
            }
        }

        /// <summary>
        /// The names written here ("Count" and "Root", or "Entries") must match those read by the
        /// deserializing constructor, and the same context test selects the branch.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            if (context.IsCloneOrSnapshotSerialization())
            {
                info.AddValue("Count", this.AvlCount);
                info.AddValue("Root", this.AvlRoot, typeof(DictionaryTreeNode<TKey, TValue>));
            }
            else
            {
                // The flat form is an array of key/value pairs taken from AvlToList.
                info.AddValue("Entries", this.AvlToList().ToArray(), typeof(KeyValuePair<TKey, TValue>[]));
            }
        }

        /// <summary>
        /// Rebuilds the tree from deserialized entries. Each value gets this dictionary as an owner
        /// and is added with AvlAdd directly, so no command runs and nothing is recorded for undo.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void PerformPostDeserializationInitialization(KeyValuePair<TKey, TValue>[] deserializedEntries)
        {
            foreach (KeyValuePair<TKey, TValue> entry in deserializedEntries)
            {
                UndoableNodeInternals.AddUndoableNodeAsOwnerToItem(entry.Value);
                AvlAdd(entry.Key, entry.Value);
            }
        }

        #region IDictionary<TKey, TValue> Members

        /// <summary>
        /// Adds a key/value pair to the dictionary.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public void Add(TKey key, TValue value)
        {
            // A null key is rejected first, since every lookup needs its hash code.
            Robustness.ValidateArgumentNotNull("key", key);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);
            // Duplicate keys fail before the transaction opens, so no value has been attached at
            // that point.
            if (AvlContainsKey(key))
            {
                throw new ArgumentException(Localization.Format("There is already an entry for the specified key '{0}'.", key.ToString()));
            }

            // Attaching and executing share one transaction, and the value is attached before it
            // enters the tree.
            NodeInternals.InternalTransaction(delegate
                    {
                        UndoableNodeInternals.AttachItemToUndoableNode(value);
                        NodeInternals.ExecuteCommand(new AddCommand(this, key, value));
                    });
        }

        /// <summary>
        /// Execute adds the pair and Unexecute removes it by key; redo runs Execute again through
        /// CommandBase.Reexecute.
        /// </summary>
        [Serializable]
        private class AddCommand : CommandBase
        {
            public AddCommand(UndoableDictionary<TKey, TValue> target, TKey key, TValue value)
                : base(target, key, value)
            {
            }

            public override void Execute()
            {
                target.AvlAdd(key, value);
            }

            public override void Unexecute()
            {
                target.AvlRemove(key);
            }
        }
        #endregion

        /// <summary>
        /// Removes a key/value pair from the dictionary.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public bool Remove(TKey key)
        {
            Robustness.ValidateArgumentNotNull("key", key);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            TValue valueToRemove;
            // A missing key returns false without opening a transaction or executing a command.
            if (AvlTryGetValue(key, out valueToRemove))
            {
                NodeInternals.InternalTransaction(delegate
                    {
                        // The order is the reverse of Add: the command takes the pair out of the
                        // tree first, and the value is detached afterwards.
                        NodeInternals.ExecuteCommand(new RemoveCommand(this, key, valueToRemove));
                        UndoableNodeInternals.DetachItemFromUndoableNode(valueToRemove);
                    });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes all key/value pairs from the dictionary.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public void Clear()
        {
            // Clearing is a ReplaceAll with no entries, so it records a single ReplaceAllCommand.
            // On an already empty dictionary nothing changes and no command runs.
            this.ReplaceAll(new KeyValuePair<TKey, TValue>[0]);
        }

        /// <summary>
        /// Stores the removed value along with the key, so Unexecute can add back the same pair.
        /// </summary>
        [Serializable]
        private class RemoveCommand : CommandBase
        {
            public RemoveCommand(UndoableDictionary<TKey, TValue> target, TKey key, TValue value)
                : base(target, key, value)
            {
            }

            public override void Execute()
            {
                target.AvlRemove(key);
            }

            public override void Unexecute()
            {
                target.AvlAdd(key, value);
            }
        }

        /// <summary>
        /// Determines wheter the dictionary contains a specific key.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public bool ContainsKey(TKey key)
        {
            Robustness.ValidateArgumentNotNull("key", key);

            // Every public read in this class makes this call before touching the tree.
            this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return this.AvlContainsKey(key);
        }

        /// <summary>
        /// Gets the value associated with the specified key, or the default
        /// value if key does not exist.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value for the specified key if it exists in the collection.</param>
        /// <returns>
        /// <b>true</b> if the collection contains the specified key; otherwise, <b>false</b>.
        /// </returns>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public bool TryGetValue(TKey key, out TValue value)
        {
            Robustness.ValidateArgumentNotNull("key", key);

            this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            return this.AvlTryGetValue(key, out value);
        }

        /// <summary>
        /// Gets the number of elements in the dictionary.
        /// </summary>
        [ApiVersion("2.0")]
        public int Count
        {
            [ApiVersion("2.0")]
            [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
            get
            {
                this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
                return this.AvlCount;
            }
        }

        /// <summary>
        /// Gets or sets the value associated with the specified key.
        /// </summary>
        [ApiVersion("2.0")]
        public TValue this[TKey key]
        {
            [ApiVersion("2.0")]
            get
            {
                // A missing key throws KeyNotFoundException from AvlGet; TryGetValue is the
                // non-throwing alternative.
                Robustness.ValidateArgumentNotNull("key", key);

                this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
                return this.AvlGet(key);
            }
            [ApiVersion("2.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("key", key);
                FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

                // The lookup and the change run in one transaction, including the fallback to Add
                // for a new key.
                NodeInternals.InternalTransaction(delegate
                    {
                        TValue oldValue;
                        if (this.AvlTryGetValue(key, out oldValue))
                        {
                            // Only a real change records a command. If both the old and new values
                            // are null, or the old value equals the new one (for example 5 set
                            // over 5), nothing happens. If only the old value is null and the new
                            // one is not, it counts as a change.
                            if (oldValue != null ? !oldValue.Equals(value) : value != null)
                            {
                                // Same order as the other changes: the new value is attached
                                // before the command, and the replaced value is detached after it.
                                UndoableNodeInternals.AttachItemToUndoableNode(value);
                                NodeInternals.ExecuteCommand(new SetCommand(this, key, value));
                                UndoableNodeInternals.DetachItemFromUndoableNode(oldValue);
                            }
                        }
                        else
                            Add(key, value);
                    });
            }
        }

        /// <summary>
        /// Gets a collection containing the keys of the dictionary.
        /// </summary>
        [ApiVersion("2.0")]
        public ICollection<TKey> Keys
        {
            [ApiVersion("2.0")]
            [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
            get
            {
                this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
                // Each call builds a new list in tree order, so changing the returned collection
                // does not change the dictionary.
                return this.AvlToList().ConvertAll<TKey>(ConvertKey);
            }
        }

        /// <summary>
        /// Projection used by ConvertAll in Keys.
        /// </summary>
        private TKey ConvertKey(KeyValuePair<TKey, TValue> kvp)
        {
            return kvp.Key;
        }

        /// <summary>
        /// Projection used by ConvertAll in Values.
        /// </summary>
        private TValue ConvertValue(KeyValuePair<TKey, TValue> kvp)
        {
            return kvp.Value;
        }

        /// <summary>
        /// Gets a collection containing the values in the dictionary.
        /// </summary>
        [ApiVersion("2.0")]
        public ICollection<TValue> Values
        {
            [ApiVersion("2.0")]
            [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
            get
            {
                this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
                return this.AvlToList().ConvertAll<TValue>(ConvertValue);
            }
        }

        #region IEnumerable<KeyValuePair<TKey, TValue>> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.</returns>
        [ApiVersion("2.0")]
[ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            // Enumerates a copied list, so the dictionary can be modified during a foreach without
            // disturbing the enumeration; changes made meanwhile are not seen.
            return this.AvlToList().GetEnumerator();
        }
        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        /// <summary>
        /// Adds a key-value pair to the collection.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            // Delegates to Add(key, value), which applies all checks and the duplicate-key rule.
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Determines whether the collection contains a specific key and value.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Values are compared with Object.Equals, so a stored null matches a null in item.
            Robustness.ValidateArgumentNotNull("item.Key", item.Key);

            TValue value;
            return TryGetValue(item.Key, out value) && Object.Equals(item.Value, value);
        }

        /// <summary>
        /// Copies the elements of the dictionary to an array, starting at a particular array index.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            this.UndoableNodeInternals.LimitGenerationUsedByRuntimeProperty();
            // List.CopyTo does the bounds checks, so a null array or too little room past
            // arrayIndex throws there.
            AvlToList().CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            [ApiVersion("2.0")]
            [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
            get { return false; }
        }

        /// <summary>
        /// Removes a key-value pair from the collection.
        /// </summary>
        [ApiVersion("2.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes the pair only when the stored value equals item.Value; a matching key with a
            // different value returns false and changes nothing.
            Robustness.ValidateArgumentNotNull("item.Key", item.Key);
            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            TValue value;
            // Remove(item.Key) validates and looks up the key again before executing its command.
            return AvlTryGetValue(item.Key, out value) && Object.Equals(item.Value, value) && Remove(item.Key);
        }


        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.</returns>
        [ApiVersion("2.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator uses the same list copy as the generic one.
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Replaces all items in the collection with the given items.
        /// </summary>
        /// <param name="collection">The collection of items to become the new contents of the collection.</param>
        [ApiVersion("3.0.0")]
        [ActionModsApi("2.0", ActionModsApproval.Unreviewed)]
        public void ReplaceAll(IEnumerable<KeyValuePair<TKey, TValue>> collection)
        {
            // All validation happens before any command runs, so a bad collection leaves the
            // dictionary as it was.
            Robustness.ValidateArgumentNotNull("collection", collection);

            FailEarlyHelper.ValidateModificationAllowed(InternalNodeState);

            NodeInternals.InternalTransaction(delegate
                {
                    // since enumeration of the tree is slower than the list, get the list immediately
                    KeyValuePair<TKey, TValue>[] oldElements = AvlToList().ToArray();

                    // This set starts with every non-null new value; after the second loop it
                    // holds only values the dictionary did not already contain, and those get
                    // attached.
                    Set<TValue> newDocumentNodeElements = new Set<TValue>();
                    // Filled with every new key; after the second loop only keys absent from the
                    // dictionary remain.
                    Set<TKey> newKeysSet = new Set<TKey>();
                    bool valueOfKeyChanged = false;
                    foreach (KeyValuePair<TKey, TValue> kvp in collection)
                    {
                        // The collection is enumerated once here and again by the command
                        // constructor, so it must yield the same pairs both times.
                        if (newKeysSet.Contains(kvp.Key))
                            throw new ArgumentException(Localization.Format("Duplicate keys '{0}' in the specified collection.", kvp.Key));
                        newKeysSet.Add(kvp.Key);

                        // A key that keeps its place but is given another value, as when two keys
                        // swap their values, leaves both sets unchanged, so it is noted here.
                        TValue oldValue;
                        if (AvlTryGetValue(kvp.Key, out oldValue) && !Object.Equals(oldValue, kvp.Value))
                            valueOfKeyChanged = true;

                        // Only DocumentNode values must be unique. Other values may repeat, so two
                        // keys both mapping to the number 5 are allowed and the set keeps one
                        // copy.
                        if (kvp.Value is DocumentNode && newDocumentNodeElements.Contains(kvp.Value))
                            throw new ArgumentException(Localization.Format("Duplicate document node elements '{0}' in the specified collection.", kvp.Value));

                        if (kvp.Value != null)
                            newDocumentNodeElements.Add(kvp.Value);
                    }

                    // Worked case: the dictionary holds a:X and b:Y, and the new collection is
                    // a:X, c:Z. X and key a are struck from the sets, while Y and b are not found,
                    // so removedNodes is [Y] and removedKeys is [b]. The sets keep Z and c, so Z
                    // is attached, the command runs, and Y is detached.
                    List<TValue> removedNodes = new List<TValue>();
                    List<TKey> removedKeys = new List<TKey>();
                    // Enumerating this uses a copied list, so the loop sees the contents as they
                    // were before the replacement.
                    foreach (KeyValuePair<TKey, TValue> kvp in this)
                    {
                        if (kvp.Value != null && !newDocumentNodeElements.Remove(kvp.Value))
                            removedNodes.Add(kvp.Value);
                        if (!newKeysSet.Remove(kvp.Key))
                            removedKeys.Add(kvp.Key);
                    }

                    // When every key keeps its value, no command is executed, so nothing is
                    // recorded for undo.
                    if (valueOfKeyChanged || removedNodes.Count > 0 || newDocumentNodeElements.Count > 0 || newKeysSet.Count > 0 || removedKeys.Count > 0)
                    {
                        // Attach before the command and detach after it, in the same order as Add
                        // and the indexer.
                        foreach (TValue element in newDocumentNodeElements)
                            UndoableNodeInternals.AttachItemToUndoableNode(element);
                        NodeInternals.ExecuteCommand(new ReplaceAllCommand(this, oldElements, collection));
                        foreach (TValue element in removedNodes)
                            UndoableNodeInternals.DetachItemFromUndoableNode(element);
                    }
                });
        }

        /// <summary>
        /// Keeps complete old and new arrays. Execute and Unexecute each clear the tree and rebuild
        /// it from one of them, so undo and redo cost grows with the dictionary size rather than
        /// with the size of the change.
        /// </summary>
        [Serializable]
        private class ReplaceAllCommand : UndoableCommandBase
        {
            private UndoableDictionary<TKey, TValue> target;
            private KeyValuePair<TKey, TValue>[] oldElements;
            private KeyValuePair<TKey, TValue>[] newElements;
            public ReplaceAllCommand(UndoableDictionary<TKey, TValue> target, KeyValuePair<TKey, TValue>[] oldElements, IEnumerable<KeyValuePair<TKey, TValue>> newElements)
            {
                this.oldElements = oldElements;
                this.target = target;
                // The new entries are copied when the command is created, so later changes to the
                // caller's collection do not alter redo. A plain ICollection is copied with CopyTo
                // into an array of its Count; any other sequence is copied through a List.
                ICollection<KeyValuePair<TKey, TValue>> c = newElements as ICollection<KeyValuePair<TKey, TValue>>;
                if (c != null)
                {
                    this.newElements = new KeyValuePair<TKey, TValue>[c.Count];
                    c.CopyTo(this.newElements, 0);
                }
                else
                {
                    List<KeyValuePair<TKey, TValue>> list = new List<KeyValuePair<TKey, TValue>>(newElements);
                    this.newElements = list.ToArray();
                }
            }

            public override void Execute()
            {
                target.AvlClear();
                target.AvlCreateTreeFromArray(newElements);
            }

            public override void Unexecute()
            {
                target.AvlClear();
                target.AvlCreateTreeFromArray(oldElements);
            }

            public override string DisplayName
            {
                get { return string.Empty; }
            }

            /// <summary>
            /// Redo rebuilds the tree from the stored new entries, exactly as the first execution
            /// did.
            /// </summary>
            public override void Reexecute()
            {
                Execute();
            }

            /// <summary>
            /// The change is reported against the owner, which must be a DocumentNode for this cast
            /// to succeed, and against the dictionary's property name.
            /// </summary>
            public override ChangedProperty GetChangedProperty()
            {
                return new ChangedProperty((DocumentNode)target.NodeInternals.Owner, target.UndoableNodeInternals.PropertyName);
            }
        }

        [DoNotUseOutsideAssembly]
        internal override object GetPropertyStateCore()
        {
            // The state is a fresh list copy; SetPropertyStateCore and GetRemovedDocumentNodesCore
            // both expect exactly this List type.
            return this.AvlToList();
        }

        [DoNotUseOutsideAssembly]
        internal override void SetPropertyStateCore(object state)
        {
            // Restoring goes through ReplaceAll, so it uses the same validation, ownership
            // handling and undo recording as any other replacement.
            List<KeyValuePair<TKey, TValue>> kvps = (List<KeyValuePair<TKey, TValue>>)state;
            ReplaceAll(kvps);
        }

        /// <summary>
        /// Swaps values in place: Execute stores the value AvlSet returns, so each call exchanges
        /// the stored and held values. If key k holds 1 and the command holds 2, Execute leaves 2
        /// in the dictionary and keeps 1; Unexecute puts 1 back and keeps 2; redo puts 2 back
        /// again.
        /// </summary>
        [Serializable]
        private class SetCommand : CommandBase
        {
            public SetCommand(UndoableDictionary<TKey, TValue> target, TKey key, TValue value)
                : base(target, key, value)
            {
            }

            public override void Execute()
            {
                this.value = target.AvlSet(key, value);
            }

            public override void Unexecute()
            {
                Execute();
            }
        }

        /// <summary>
        /// Shared base for the key-level commands. It holds the target, key and value, makes redo
        /// the same as Execute, and reports the change as the owner's property.
        /// </summary>
        [Serializable]
        private abstract class CommandBase : UndoableCommandBase
        {
            protected UndoableDictionary<TKey, TValue> target;
            protected TKey key;
            /// <summary>
            /// Not read-only, because SetCommand overwrites it on every execution.
            /// </summary>
            protected TValue value;

            public CommandBase(UndoableDictionary<TKey, TValue> target, TKey key, TValue value)
            {
                this.target = target;
                this.key = key;
                this.value = value;
            }

            public override string DisplayName
            {
                get { return string.Empty; }
            }

            public override void Reexecute()
            {
                Execute();
            }

            public override ChangedProperty GetChangedProperty()
            {
                return new ChangedProperty((DocumentNode)target.NodeInternals.Owner, target.UndoableNodeInternals.PropertyName);
            }
        }

        /// <summary>
        /// Given a state list, returns the DocumentNode values now in the dictionary that the state
        /// does not contain, so the caller can learn which nodes applying that state would drop.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override IList<DocumentNode> GetRemovedDocumentNodesCore(object state)
        {
            List<KeyValuePair<TKey, TValue>> newElements = (List<KeyValuePair<TKey, TValue>>)state;

            Set<TValue> newDocumentNodeElements = new Set<TValue>();
            foreach (KeyValuePair<TKey, TValue> kvp in newElements)
            {
                // A value listed once in the state covers only one current occurrence. If the same
                // node is stored under two keys and the state holds it once, the second occurrence
                // is reported.
                newDocumentNodeElements.Add(kvp.Value);
            }

            List<DocumentNode> removedNodes = new List<DocumentNode>();
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                // Values that are not DocumentNode instances are matched the same way but never
                // reported.
                if (!newDocumentNodeElements.Remove(kvp.Value))
                {
                    DocumentNode documentNode = kvp.Value as DocumentNode;
                    if (documentNode != null)
                        removedNodes.Add(documentNode);
                }
            }
            return removedNodes;
        }
    }
}
