/*
 * Admin result listing cluster nodes, serialized as a nodes element with one node child per
 * ClusterNode. It is built either from a node list or, for failures, from an error message and
 * response code.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain.Cluster
{
    [XmlRoot]
    public class ClusterNodeList : AdminResult
    {
        [XmlArray("nodes")]
        [XmlArrayItem("node")]
        public List<ClusterNode> Nodes { get; set; }

        public ClusterNodeList(string errorMessage, ResponseCode responseCode)
            : base(errorMessage, responseCode)
        {
        }

        public ClusterNodeList(List<ClusterNode> nodes)
        {
            this.Nodes = nodes;
        }

        public ClusterNodeList()
        {
        }
    }
}
