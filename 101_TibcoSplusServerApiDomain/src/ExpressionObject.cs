/*
 * S-PLUS object whose only data is its XML text content.
 */
using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class ExpressionObject : SplusObject
	{
		[XmlText]
		public String Content { get; set; }

		public ExpressionObject()
		{
		}
	}
}
