using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class NameObject : SplusObject
	{
		/// <summary>
		/// A symbol name, held as the element's text.
		/// </summary>
		[XmlText]
		public String Content { get; set; }

		public NameObject()
		{
		}
	}
}
