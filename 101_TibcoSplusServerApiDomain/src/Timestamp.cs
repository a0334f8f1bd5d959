/*
 * Wraps a string that XmlSerializer writes as the element's text content; the empty constructor
 * serves the serializer.
 */
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class Timestamp
	{
        [XmlText]
        public string Value { get; set; }
        public Timestamp()
        {

        }

        public Timestamp(string aValue)
        {
            this.Value = aValue;
        }
	}
}
