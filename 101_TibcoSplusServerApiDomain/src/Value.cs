/*
 * Result whose single string is the text of a value root element.
 */
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	[XmlRoot("value")]
	public class Value : AbstractSplusResult
	{
		[XmlText]
		public string ValueContent
		{
			get;
			set;
		}

		public Value()
		{
		}

		public Value(string aValue)
		{
			ValueContent = aValue;
		}
	}
}
