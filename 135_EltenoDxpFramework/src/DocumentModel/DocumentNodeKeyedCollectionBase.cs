using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Base class for list of child nodes to <see cref="DocumentNode"/>.
    /// </summary>
    /// <remarks>
    /// Not thread-safe.
    /// </remarks>
    /// <typeparam name="TKey">Type of key used to map child nodes.</typeparam>
    /// <typeparam name="TNode">Type of child node.</typeparam>
    [Serializable]
    [PersistenceVersion(3, 0)]
    [ApiVersion("2.0")]
    [Obsolete("Use ColorMap or ShapeMap instead")]
    public abstract class DocumentNodeKeyedCollectionBase<TKey, TNode> : DocumentNode, System.Collections.Generic.IEnumerable<TNode>
        where TNode : DocumentNode
    {
        /// <summary>
        /// When implemented in a derived class gets the number of child nodes within the collection.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected abstract int GetCountCore();

        /// <summary>
        /// When implemented in a derived class indicates whether a certain child node is part of this collection.
        /// </summary>
        /// <param name="node"> The node to check.</param>
        [ApiVersion("2.2.0")]
        protected abstract bool ContainsCore(TNode node);

        /// <summary>
        /// When implemented in a derived class gets the index of a certain child node within the collection.
        /// </summary>
        /// <param name="node">The child node to find the index of.</param>
        [ApiVersion("2.2.0")]
        protected abstract int IndexOfCore(TNode node);

        /// <summary>
        /// When implemented in a derived class retrieves a node from its index.
        /// </summary>
        /// <param name="index">The position of the node within the collection.</param>
        [ApiVersion("2.2.0")]
        protected abstract TNode GetIndexedCore(int index);

        /// <summary>
        /// When implemented in a derived class indicates whether the collection contains a certain key.
        /// </summary>
        /// <param name="key">The key to check.</param>
        [ApiVersion("2.2.0")]
        protected abstract bool ContainsKeyCore(TKey key);

        /// <summary>
        /// When implemented in a derived class gets an <see cref="System.Collections.Generic.IEnumerator{TNode}"/> for iterating over the child nodes of this collection.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected abstract System.Collections.Generic.IEnumerator<TNode> GetEnumeratorCore();

        /// <summary>
        /// When implemented in a derived class gets a array representation of all child nodes within this collection.
        /// </summary>
        [ApiVersion("2.2.0")]
        protected abstract TNode[] ToArrayCore();

        /// <summary>
        /// The internal constructor means only this assembly can derive from this public abstract
        /// class.
        /// </summary>
        internal DocumentNodeKeyedCollectionBase()
        {
        }

        /// <summary>
        /// List of child node names.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Base name for child nodes.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName(
                "Items");

            /// <summary>
            /// Protected so derived collections can extend the name list with their own names.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Gets the number of child nodes within the collection.
        /// </summary>
        [ApiVersion("2.0")]
        public int Count
        {
            // The public members forward to the Core methods without checking arguments. Null
            // nodes, unknown nodes and an empty collection are handled entirely by the derived
            // class.
            [ApiVersion("2.0")]
            get { return GetCountCore(); }
        }

        /// <summary>
        /// Indicates whether a certain child node is part of this collection.
        /// </summary>
        /// <param name="node"> The node to check.</param>
        [ApiVersion("2.0")]
        public bool Contains(TNode node)
        {
            return ContainsCore(node);
        }

        /// <summary>
        /// Gets the index of a certain child node within the collection.
        /// </summary>
        /// <param name="node">The child node to find the index of.</param>
        [ApiVersion("2.0")]
        public int IndexOf(TNode node)
        {
            // The result for a node that is not in the collection is defined by the derived class.
            return IndexOfCore(node);
        }

        /// <summary>
        /// Gets the child node at a specific position within the collection.
        /// </summary>
        /// <param name="index">The position of the node within the collection.</param>
        [ApiVersion("2.0")]
        public TNode this[int index]
        {
            // An index outside the range 0 to Count-1 is handled, or not, by the derived class.
            [ApiVersion("2.0")]
            get { return GetIndexedCore(index); }
        }

        /// <summary>
        /// Indicates whether the collection contains a certain key.
        /// </summary>
        /// <param name="key">The key to check.</param>
        internal bool ContainsKey(TKey key)
        {
            // This internal member is the only lookup by key; the public API finds nodes only by
            // node or by index.
            return ContainsKeyCore(key);
        }

        /// <summary>
        /// Gets an <see cref="System.Collections.Generic.IEnumerator{TNode}"/> for iterating over the child nodes of this collection.
        /// </summary>
        [ApiVersion("2.0")]
        public System.Collections.Generic.IEnumerator<TNode> GetEnumerator()
        {
            return GetEnumeratorCore();
        }

        /// <summary>
        /// Gets a array representation of all child nodes within this collection.
        /// </summary>
        [ApiVersion("2.0")]
        public TNode[] ToArray()
        {
            return ToArrayCore();
        }

        [ApiVersion("2.0")]
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Routes the non-generic enumerator through the generic one, so both go through
            // GetEnumeratorCore and yield the same sequence.
            return GetEnumerator();
        }

        /// <summary>
        /// Deserialization constructor for the ISerializable pattern; derived serializable
        /// collections must chain to it.
        /// </summary>
        protected DocumentNodeKeyedCollectionBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // This class writes no data of its own. The serialized state is whatever the base and
            // derived classes add, so overrides must call this method.
            base.GetObjectData(info, context);
        }
    }
}
