using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// The association table is used to give stable ids to nodes.
    /// Since GUIDs were not stable, (old) serialized IDocumentNodeReferences would be broken when clone/pasting etc.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal class AssociationTable : ISerializable
    {
        private readonly Dictionary<long, Node> idToNodeDict;
        private readonly Dictionary<Node, long> nodeToIdDict;
        private int nextId;

        public AssociationTable()
        {
            nextId = 0;
            idToNodeDict = new Dictionary<long, Node>();
            // Nodes are matched by reference, so two equal but distinct nodes get separate ids.
            nodeToIdDict = new Dictionary<Node, long>(ReferenceEqualityComparer<Node>.Default);
        }

        public AssociationTable(SerializationInfo info, StreamingContext context)
        {
            // Names must match those written in GetObjectData.
            nextId = info.GetInt32("NextId");
            idToNodeDict = (Dictionary<long, Node>)info.GetValue("IdToNodeDict", typeof(Dictionary<long, Node>));
            nodeToIdDict = (Dictionary<Node, long>)info.GetValue("NodeToIdDict", typeof(Dictionary<Node, long>));
        }

        /// <summary>
        /// The next id that will be used if a new node is added to the document
        /// </summary>
        internal int NextId => nextId;

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("NextId", nextId);
            info.AddValue("IdToNodeDict", idToNodeDict);
            info.AddValue("NodeToIdDict", nodeToIdDict);
        }

        #endregion

        /// <summary>
        /// adds a node to the association table. Will only add the node if it is not already present in the dictionary.
        /// </summary>
        /// <param name="node">The node to associate with an id</param>
        /// <returns>The id that the node is associated with</returns>
        internal long IdempotentAdd(Node node)
        {
            long nodeId;
            // Ids rise from zero and are never reused here; removed ids leave gaps, for example
            // ids 0 and 2 remaining after 1 is removed.
            if (!nodeToIdDict.TryGetValue(node, out nodeId))
            {
                nodeId = nextId++;
                idToNodeDict.Add(nodeId, node);
                nodeToIdDict.Add(node, nodeId);
            }
            return nodeId;
        }

        /// <summary>
        /// Removed pairs are appended to the slice so they can be restored later through Add.
        /// </summary>
        internal void Remove(Node node, List<KeyValuePair<long, Node>> associationTableSlice)
        {
            if (nodeToIdDict.TryGetValue(node, out long nodeId))
            {
                idToNodeDict.Remove(nodeId);
                nodeToIdDict.Remove(node);
                associationTableSlice.Add(new KeyValuePair<long, Node>(nodeId, node));
            }
        }

        internal Node GetNode(long nodeId)
        {
            // Throws KeyNotFoundException for an unknown id.
            return idToNodeDict[nodeId];
        }

        /// <summary>
        /// Releases the most recently assigned id and removes the node associated with it.
        /// Used when we wish to serialize the document while avoiding polluting the AssociationTable and NextId variable.
        /// If this action is performed, no document related action may be performed between this method call and the corresponding `IdempotentAdd` call.
        /// </summary>
        internal void ReleaseLastId()
        {
            // Assumes the last id given out is still assigned; if it was removed, the lookup below
            // throws and nextId is already decremented.
            nextId--;
            long idVal = nextId;
            Node node = idToNodeDict[idVal];
            idToNodeDict.Remove(idVal);
            nodeToIdDict.Remove(node);
        }

        internal void Add(KeyValuePair<long, Node> association)
        {
            // Throws if the id or node is already present, so a pair is restored only once.
            idToNodeDict.Add(association.Key, association.Value);
            nodeToIdDict.Add(association.Value, association.Key);
        }
    }
}
