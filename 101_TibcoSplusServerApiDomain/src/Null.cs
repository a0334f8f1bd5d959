using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class Null : SplusObject
	{
		/// <summary>
		/// Text content is kept only so the element round-trips through XML.
		/// </summary>
		[XmlText]
		public string Content { get; set; }

		public Null()
		{
		}
	}
}
