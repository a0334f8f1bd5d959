using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain.Cluster
{
    /// <summary>
    /// With no name given, the root element uses the class name.
    /// </summary>
    [XmlRoot]
    public class ClusterNodeDetails : AdminResult
    {
        /// <summary>
        /// IDs of the jobs queued on the node
        /// </summary>
        [XmlArray("jobsQueued")]
        [XmlArrayItem("jobQueued")]
        public List<long> JobsQueued { get; set; }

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
        /// Current operational state of the node
        /// </summary>
        [XmlAttribute("nodeState")]
        public NodeState NodeState { get; set; }

        /// <summary>
        /// Engine create on the node
        /// </summary>
        [XmlAttribute("engineCount")]
        public int EngineCount { get; set; }

        /// <summary>
        /// The base error state is left at its default, so this constructor is for successful
        /// results only.
        /// </summary>
        public ClusterNodeDetails(string nodeName, NodeType nodeType, NodeState nodeState,
                                  List<long> jobsQueued, int engineCount)
        {            
            this.NodeName = nodeName;
            this.NodeType = nodeType;
            this.NodeState = nodeState;
            // The list is kept, not copied. A null list produces no jobsQueued element.
            this.JobsQueued = jobsQueued;
            this.EngineCount = engineCount;
        }

        /// <summary>
        /// Only the error is set. The node fields keep their defaults and JobsQueued stays null.
        /// </summary>
        public ClusterNodeDetails(string errorMessage, ResponseCode responseCode)
            : base(errorMessage, responseCode)
        {
        }

        /// <summary>
        /// Needed by XmlSerializer.
        /// </summary>
        public ClusterNodeDetails()
        {
        }
    }
}
