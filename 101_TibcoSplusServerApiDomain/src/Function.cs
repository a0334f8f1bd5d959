/*
 * S-PLUS object whose only data is the XML text of its body.
 */
using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class Function : SplusObject
	{
		[XmlText]
		public String Content { get; set; }

		public Function()
		{
		}

	}
}
