using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// Authentication can be sent if the server requires authentication information in the request.
    /// 
    /// @deprecated no longer is used or passed to the server. Use basic authentication instead.
    /// </summary>
    [XmlRoot("authentication")]
    public class Authentication : AbstractSplusResult
    {
       
        /// <summary>
        /// Boolean flag to indicate authentication status
        /// 
        /// @deprecated no longer is used or passed to the server. Use basic authentication instead.
        /// </summary>
        [XmlAttribute("status")]
        public bool Status { get; set; }
    }
}
