using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// SplusObject is base class for all S+ objects.
    /// </summary>
    public abstract class SplusObject
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        protected SplusObject()
        {}

        /// <summary>
        /// Name of the <code>SplusObject</code>.
        /// </summary>
        [XmlAttribute("name")]
        public virtual string Name { get; set; }
    }
}
