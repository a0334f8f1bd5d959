/*
 * Holds the web service specifications the adapter uses, keyed by name, and round-trips them
 * through XML under an ApplicationServices element. The XML constructor reads each child node into
 * a specification. It then rejects the whole set with a SerializationException unless every
 * endpoint host is graph.microsoft.com. The dictionary constructor makes no such check.
 * WriteToXmlCore writes the same element back, with one child per specification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Rest;
using Elteno.Dxp.Data.Adapters.Sharepoint.Properties;
using Elteno.Dxp.Xml;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	[ImmutableObject(true)]
	internal class SharepointAdapterSchemaInfo : AdapterSchemaInfo
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SharepointAdapterSchemaInfo));
		private const string ApplicationServicesXmlLocalName = "ApplicationServices";

		public SharepointAdapterSchemaInfo(IReadOnlyDictionary<string, WebServiceSpecification> webServices)
		{
			WebServices = webServices;
		}

		public SharepointAdapterSchemaInfo(XmlElement element)
		{
			var webServices = new Dictionary<string, WebServiceSpecification>();
			var applicationServicesElement = element.SelectRequiredElement(ApplicationServicesXmlLocalName);
			foreach (var childNode in applicationServicesElement.ChildNodes)
			{
				var webservice = new WebServiceSpecification(childNode as XmlElement);
				// Dictionary.Add throws on a duplicate key, so two services with the same name
				// make loading fail.
				webServices.Add(webservice.Name, webservice);
			}
			WebServices = webServices;

			// The host comparison ignores case, so GRAPH.microsoft.com passes. An empty
			// ApplicationServices element also passes, because All over no items is true.
			if (!WebServices.Values.Select(v => v.Endpoint).All(endpoint => endpoint.Host.Equals("graph.microsoft.com", StringComparison.OrdinalIgnoreCase)))
			{
				Logger.Error("The adapter schema info contained invalid endpoint URLs.");
				throw new SerializationException("Invalid Sharepoint Online endpoint URLs encountered.");
			}
		}

		public IReadOnlyDictionary<string, WebServiceSpecification> WebServices { get; }

		public override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(ApplicationServicesXmlLocalName);
			foreach (var wsSpec in WebServices.Values)
			{
				wsSpec.WriteToXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
