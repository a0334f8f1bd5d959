using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// Annotation is an comment that is passed to the server and written in the data files.
    /// 
    /// @deprecated no longer is used or passed to the server
    /// </summary>
    public class Annotation
    {
        /// <summary>
        /// Annotation text
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
