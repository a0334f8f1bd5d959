using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a node collection that is limited to an index subset of an 
    /// index set.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class IndexNodeCollection : DataNodeCollection
    {
        /// <summary>
        /// Every node index handed out by this collection is a position within this subset, not an
        /// index into the column's distinct values. GetValueIndex maps between the two.
        /// </summary>
        private readonly CxxDataColumn column;
        private readonly IndexSet subset;

        /// <summary>
        /// Initializes a new instance of <see cref="IndexNodeCollection"/>.
        /// </summary>
        /// <param name="column">The column to use as parent. Cannot be null.</param>
        public IndexNodeCollection(CxxDataColumn column)
        {
            Robustness.ValidateArgumentNotNull("column", column);
            this.column = column;
            // Starts full: a set sized to the column's distinct value count with every index
            // present, so node i is distinct value i until a narrower subset is applied.
            subset = new IndexSet(TotalNodeCount, true);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="IndexNodeCollection"/>.
        /// </summary>
        /// <param name="column">The column to use as parent. Cannot be null.</param>
        /// <param name="nodes">The nodes to include in the collection. Cannot be null.</param>
        public IndexNodeCollection(CxxDataColumn column, IndexSet nodes)
        {
            Robustness.ValidateArgumentNotNull("column", column);
            Robustness.ValidateArgumentNotNull("nodes", nodes);
            this.column = column;
            // The set is stored by reference, not copied. The set operations below therefore copy
            // before calling Or, Subtract or Xor, so that no existing collection changes under its
            // holders.
            subset = nodes;
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.Count"/>.
        /// </summary>
        public override int Count
        {
            get { return subset.Count; }
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.IndexMap"/>.
        /// </summary>
        public override NodeToRowIndexMap IndexMap
        {
            // A new map is built on every access, over the current subset.
            get { return new NodeToRowIndexMap(column, subset); }
        }

        /// <summary>
        /// The total node count.
        /// </summary>
        private int TotalNodeCount
        {
            get { return column.DistinctValues.Count; }
        }

        /// <summary>
        /// Gets the data formatter used by the data column.
        /// </summary>
        private IDataFormatter Formatter
        {
            get { return column.Properties.Formatter; }
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.this"/>.
        /// </summary>
        public override DataNode this[int index]
        {
            get
            {
                Robustness.ValidateArgumentIndex("index", Count, index);
                // The node holds only this collection and its position, and its value is resolved
                // lazily through GetValueIndex.
                return new DataNode(this, index);
            }
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetParents(IEnumerable{int})"/>.
        /// </summary>
        public override DataNodeCollection GetParents(IEnumerable<int> nodes)
        {
            Robustness.ValidateArgumentNotNull("nodes", nodes);
            // This collection is flat, so every node has no parents or children. The result is
            // always an empty collection over the same column, never null, so callers can go on
            // combining it.
            return CreateEmptyCollection();
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetChildren(IEnumerable{int})"/>.
        /// </summary>
        public override DataNodeCollection GetChildren(IEnumerable<int> nodes)
        {
            Robustness.ValidateArgumentNotNull("nodes", nodes);
            return CreateEmptyCollection();
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetEnumerator(IDataNodeProducer)"/>.
        /// </summary>
        public override IEnumerable<DataNode> GetEnumerator(IDataNodeProducer dataNodeProducer)
        {
            Robustness.ValidateArgumentNotNull("dataNodeProducer", dataNodeProducer);
            // Counts positions 0 to Count - 1 within the subset, not distinct value indexes, to
            // match the indexes the indexer accepts.
            IndexSet indexSet = new IndexSet(Count, true);
            return GetEnumerator(indexSet, dataNodeProducer);
        }

        /// <summary>
        /// See <see cref="IEnumerable{T}.GetEnumerator()"/>.
        /// </summary>
        /// <returns>An enumerator for the collection.</returns>
        public override IEnumerator<DataNode> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return new DataNode(this, i);
            }
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.IndexOf(object)"/>.
        /// </summary>
        /// <param name="value">See <see cref="DataNodeCollection.IndexOf(object)"/>.</param>
        /// <returns>See <see cref="DataNodeCollection.IndexOf(object)"/>.</returns>
        public override int IndexOf(object value)
        {
            // This is the position among all distinct values. It is only valid as a node index
            // when the subset is full.
            int index = column.DistinctValues.IndexOf(value);
            if (index == -1)
            {
                return index;
            }

            // When full, positions and distinct value indexes coincide, so the bit count can be
            // skipped.
            if (subset.IsFull)
            {
                return index;
            }

            if (subset.HasIndex(index))
            {
                // Converts a value index to a position by counting the subset members below it.
                // For example, with subset {1, 4, 6} and a value at index 4, the count over 0 to 4
                // gives position 1, assuming GetSubsetCount counts indexes lower than the end.
                return subset.GetSubsetCount(0, index);
            }

            return -1;
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetEnumerator(IEnumerable{int}, IDataNodeProducer)"/>.
        /// </summary>
        public override IEnumerable<DataNode> GetEnumerator(IEnumerable<int> nodes, IDataNodeProducer dataNodeProducer)
        {
            Robustness.ValidateArgumentNotNull("dataNodeProducer", dataNodeProducer);
            Robustness.ValidateArgumentNotNull("nodes", nodes);
            foreach (int nodeIndex in nodes)
            {
                // The producer may hand back a reused node, so only NodeIndex is set per step.
                // Callers should copy out what they need before advancing.
                DataNode dataNode = dataNodeProducer.Next();
                dataNode.NodeIndex = nodeIndex;
                yield return dataNode;
            }
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.Subset(IEnumerable{int})"/>.
        /// </summary>
        public override DataNodeCollection Subset(IEnumerable<int> nodes)
        {
            Robustness.ValidateArgumentNotNull("nodes", nodes);
            // When this subset is full, an IndexSet passed in is used as is, with no copy, so the
            // new collection shares it with the caller. Otherwise the nodes are built into a set
            // sized to the full distinct value count.
            IndexSet indexSet = subset.IsFull ? nodes as IndexSet : null;
            if (indexSet == null)
            {
                // The indexes are positions within this subset and are mapped to distinct value
                // indexes.
                IndexSetBuilder builder = new IndexSetBuilder(TotalNodeCount);
                builder.AddIndexes(subset.IsFull ? nodes : nodes.Select(n => GetValueIndex(n)));
                indexSet = builder.Build();
            }

            return new IndexNodeCollection(column, indexSet);
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.Union(DataNodeCollection)"/>.
        /// </summary>
        public override DataNodeCollection Union(DataNodeCollection dataNodeCollection)
        {
            ValidateDataNodeCollection(dataNodeCollection);
            // ValidateDataNodeCollection guarantees that this cast succeeds and that both sets
            // belong to the same column, so they have the same size.
            IndexSet addition = ((IndexNodeCollection)dataNodeCollection).subset;
            IndexSet itself = subset;
            // The copy keeps this collection's set unchanged, since Or works in place and returns
            // the same set.
            return new IndexNodeCollection(column, new IndexSet(itself).Or(addition));
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.Intersect(DataNodeCollection)"/>.
        /// </summary>
        public override DataNodeCollection Intersect(DataNodeCollection dataNodeCollection)
        {
            ValidateDataNodeCollection(dataNodeCollection);
            IndexSet other = ((IndexNodeCollection)dataNodeCollection).subset;
            IndexSet itself = subset;
            // The static And builds a new set, so no copy is needed here, unlike Union, Subtract
            // and Toggle.
            return new IndexNodeCollection(column, IndexSet.And(itself, other));
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.Subtract(DataNodeCollection)"/>.
        /// </summary>
        public override DataNodeCollection Subtract(DataNodeCollection dataNodeCollection)
        {
            ValidateDataNodeCollection(dataNodeCollection);
            IndexSet removal = ((IndexNodeCollection)dataNodeCollection).subset;
            IndexSet itself = subset;
            // Subtract also works on the copy, so that neither input set changes.
            return new IndexNodeCollection(column, new IndexSet(itself).Subtract(removal));
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.Toggle(DataNodeCollection)"/>.
        /// </summary>
        public override DataNodeCollection Toggle(DataNodeCollection dataNodeCollection)
        {
            ValidateDataNodeCollection(dataNodeCollection);
            IndexSet toggle = ((IndexNodeCollection)dataNodeCollection).subset;
            IndexSet itself = subset;
            // Toggle is the symmetric difference: it keeps values in exactly one of the two
            // collections.
            return new IndexNodeCollection(column, new IndexSet(itself).Xor(toggle));
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetParents(int)"/>.
        /// </summary>
        public override DataNodeCollection GetParents(int nodeIndex)
        {
            Robustness.ValidateArgumentIndex("nodeIndex", Count, nodeIndex);
            return CreateEmptyCollection();
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetChildren(int)"/>.
        /// </summary>
        public override DataNodeCollection GetChildren(int nodeIndex)
        {
            Robustness.ValidateArgumentIndex("nodeIndex", Count, nodeIndex);
            return CreateEmptyCollection();
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetSiblings(int)"/>.
        /// </summary>
        public override DataNodeCollection GetSiblings(int nodeIndex)
        {
            Robustness.ValidateArgumentIndex("nodeIndex", Count, nodeIndex);
            return CreateEmptyCollection();
        }

        /// <summary>
        /// Maps a position within the subset to a distinct value index. This is a linear walk when
        /// the subset isn't full, so looking up many nodes this way costs O(n) each. It returns -1
        /// past the end, but callers validate the index against Count first.
        /// </summary>
        private int GetValueIndex(int nodeIndex)
        {
            if (subset.IsFull)
            {
                return nodeIndex;
            }

            int offset = 0;
            foreach (int index in subset)
            {
                if (offset == nodeIndex)
                {
                    return index;
                }

                offset++;
            }

            return -1;
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetFormattedNode(int)"/>.
        /// </summary>
        internal override string GetFormattedNode(int nodeIndex)
        {
            Robustness.ValidateArgumentIndex("nodeIndex", Count, nodeIndex);
            int index = GetValueIndex(nodeIndex);
            return Formatter.Format(column.DistinctValues[index]);
        }

        /// <summary>
        /// See <see cref="DataNodeCollection.GetNodeValue(int)"/>.
        /// </summary>
        internal override DataValue GetNodeValue(int nodeIndex)
        {
            Robustness.ValidateArgumentIndex("nodeIndex", Count, nodeIndex);
            int index = GetValueIndex(nodeIndex);
            return DataValue.Create(column.Properties.DataType, column.DistinctValues[index]);
        }

        /// <summary>
        /// Create a collection with an empty index subset.
        /// </summary>
        /// <returns>An empty node collection.</returns>
        private DataNodeCollection CreateEmptyCollection()
        {
            // Sized to the full distinct value count with no indexes set, so it combines with the
            // other collections of the same column.
            return new IndexNodeCollection(column, new IndexSet(TotalNodeCount, false));
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> if the collection
        /// is not compatible.
        /// </summary>
        /// <param name="nodes">The node collection to validate.</param>
        private void ValidateDataNodeCollection(DataNodeCollection nodes)
        {
            Robustness.ValidateArgumentNotNull("nodes", nodes);
            IndexNodeCollection otherCollection = nodes as IndexNodeCollection;
            if (otherCollection == null)
            {
                throw new InvalidOperationException("The node collection is of an incompatible type.");
            }

            // Compared by reference: two collections must share the same column instance, not just
            // an equal one.
            if (column != otherCollection.column)
            {
                throw new InvalidOperationException("The node collections are part of different columns.");
            }
        }
    }
}
