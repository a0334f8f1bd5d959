using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	/// <summary>
	/// Document metadata. Every part is optional, and constructors leave unset parts null.
	/// </summary>
	public class Header
	{
		[XmlAttribute("copyright")]
		public string Copyright
		{
			get;
			set;
		}

		[XmlAttribute("description")]
		public string Description
		{
			get;
			set;
		}

		public Application Application
		{
			get;
			set;
		}
		public Annotation Annotation
		{
			get;
			set;
		}
		public Timestamp Timestamp
		{
			get;
			set;
		}

		public Header()
		{
		}

		public Header(Application aApplication)
		{
			Application = aApplication;
		}

		public Header(Annotation aAnnotation, Application aApplication, String aCopyright, String aDescription, Timestamp aTimestamp)
		{
			Annotation = aAnnotation;
			Application = aApplication;
			Copyright = aCopyright;
			Description = aDescription;
			Timestamp = aTimestamp;

		}

		public Header(Application aApplication, Timestamp aTimestamp)
		{
			Application = aApplication;
			Timestamp = aTimestamp;
		}
	}
}
