using Tibco.SplusServer.Api.Domain.Configuration;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain.Cluster
{
    /// <summary>
    /// ToNode and ToNodeType are always serialized, even when the action is not REASSIGN.
    /// ToNodeType is a value type, so it cannot be left out.
    /// </summary>
    [XmlRoot]
    public class ClusterNodeJobUpdateRequest
    {
        /// <summary>
        /// Action to perform with the jobs on the node. STOP, CANCEL, REASSIGN
        /// </summary>
        [XmlAttribute("action")]
        public Action Action { get; set; }

        /// <summary>
        /// Node name to use if Action parameter value is REASSIGN
        /// </summary>
        [XmlAttribute("toNode")]
        public string ToNode { get; set; }

        /// <summary>
        /// Specifies to reassign the long running jobs or regular jobs if Action parameter value is REASSIGN
        /// </summary>
        [XmlAttribute("toNodeType")]
        public NodeType ToNodeType { get; set; }

        public ClusterNodeJobUpdateRequest(Action action, string toNode, NodeType toNodeType)
        {
            this.Action = action;
            this.ToNode = toNode;
            this.ToNodeType = toNodeType;
        }

        /// <summary>
        /// Needed by XmlSerializer.
        /// </summary>
        public ClusterNodeJobUpdateRequest()
        {
        }
    }
}
