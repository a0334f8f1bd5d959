/*
 * S-PLUS object that carries a class name, a list of attributes and one nested value. The
 * XmlElement attributes on Value tell the serializer which SplusObject subclasses it may read or
 * write there, and it picks the element for a value by the value's runtime type.
 */
using Tibco.SplusServer.Api.Domain.Converter;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class Generic : SplusObject
	{
		private List<Attr> attrs = new List<Attr>();

		[XmlAttribute("class")]
		public string Clazz { get; set; }

		public List<Attr> Attrs
		{
			get
			{
				return attrs;
			}
			set
			{
				attrs = value;
			}
		}

		/// <summary>
		/// A subclass that is not listed here cannot be serialized as Value.
		/// </summary>
		[XmlElement(Type = typeof(Null)), XmlElement(Type = typeof(MultiDimensionalArray)),
		XmlElement(Type = typeof(DataFrame)), XmlElement(Type = typeof(CallObject)),
		XmlElement(Type = typeof(ExpressionObject)), XmlElement(Type = typeof(Function)),
		XmlElement(Type = typeof(Generic)), XmlElement(Type = typeof(List)),
		XmlElement(Type = typeof(Matrix)), XmlElement(Type = typeof(NameObject)),
		XmlElement(Type = typeof(Vector))]
		public SplusObject Value { get; set; }
	}
}
