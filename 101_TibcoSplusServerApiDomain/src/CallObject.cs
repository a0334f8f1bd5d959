using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// CallObject contains S+ expressions
    /// </summary>
    public class CallObject : SplusObject
    {
        /// <summary>
        /// S+ expresssions
        /// </summary>
        [XmlText]
        public string Content { get; set; }
    }
}
