using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain.Cluster
{
    /// <summary>
    /// The enum properties are written by XmlSerializer as member names.
    /// </summary>
    public class ClusterNode
    {
        /// <summary>
        /// Name of the node
        /// </summary>
        [XmlAttribute("nodeName")]
        public string NodeName { get; set; }

        /// <summary>
        /// Type of the node
        /// </summary>
        [XmlAttribute("nodeType")]
        public NodeType NodeType { get; set; }

        /// <summary>
        /// Current operational state of the node.
        /// </summary>
        [XmlAttribute("nodeState")]
        public NodeState NodeState { get; set; }

        public ClusterNode(string nodeName, NodeType nodeType, NodeState nodeState)
        {
            this.NodeName = nodeName;
            this.NodeType = nodeType;
            this.NodeState = nodeState;
        }

        /// <summary>
        /// Needed by XmlSerializer.
        /// </summary>
        public ClusterNode()
        {}
    }
}
