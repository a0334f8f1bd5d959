using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Internals.Rest
{
	/// <summary>
	/// WebServiceSpecification class which holds the specification of the web service.
	/// </summary>
	[ImmutableObject(true)]
	internal class WebServiceSpecification
	{
		private const string WebServiceSpecificationXmlLocalName = "WebServiceSpecification";

		private const string NameXmlLocalName = "Name";

		private const string EndpointXmlLocalName = "Endpoint";

		private const string ParametersXmlLocalName = "Parameters";
		private const string ParameterXmlLocalName = "Parameter";
		private const string KeyXmlLocalName = "Key";
		private const string ValueXmlLocalName = "Value";

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="endpoint">Endpoint</param>
		/// <param name="treeSchema">Tree schema</param>
		/// <param name="parameters">Parameters</param>
		public WebServiceSpecification(string name, Uri endpoint, ImmutableTreeSchema treeSchema, IReadOnlyDictionary<string, string> parameters)
		{
			Name = name;
			Endpoint = endpoint;
			TreeSchema = treeSchema;
			Parameters = parameters;
		}

		/// <summary>
		/// Constructor from xml element
		/// </summary>
		/// <param name="webServiceSpecificationXml">Specification xml to create WebServiceSpecification from</param>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="webServiceSpecificationXml"/> is <c>null</c>.
		/// </exception>
		public WebServiceSpecification(XmlElement webServiceSpecificationXml)
		{
			// Name, Endpoint and TreeSchema elements are required; Parameters may be missing,
			// which gives an empty dictionary.
			if (webServiceSpecificationXml == null) throw new ArgumentNullException("webServiceSpecificationXml");

			Name = webServiceSpecificationXml.SelectRequiredElement(NameXmlLocalName).InnerText;

			var endpointTexten = webServiceSpecificationXml.SelectRequiredElement(EndpointXmlLocalName).InnerText;
			// Throws UriFormatException unless the text is an absolute URI.
			Endpoint = new Uri(endpointTexten);

			var treeSchemaSchemaXml = webServiceSpecificationXml.SelectRequiredElement("TreeSchema");
			TreeSchema = new ImmutableTreeSchema(treeSchemaSchemaXml);

			var parametersXml = webServiceSpecificationXml.SelectSingleNode(ParametersXmlLocalName) as XmlElement;

			Parameters = PopulateParameters(parametersXml);
		}

		private static IReadOnlyDictionary<string, string> PopulateParameters(XmlElement parametersXml)
		{
			var requiredParameters = new Dictionary<string, string>();

			if(parametersXml != null)
			{
				// Every child node must contain Key and Value elements, and a repeated key throws
				// from Add.
				foreach (XmlNode parameterNode in parametersXml.ChildNodes)
				{
					string key = parameterNode.SelectRequiredElement(KeyXmlLocalName).InnerText;
					string value = parameterNode.SelectRequiredElement(ValueXmlLocalName).InnerText;
					requiredParameters.Add(key, value);
				}
			}

			return requiredParameters;
		}

		#region Properties

		/// <summary>
		/// Name
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Tree schema
		/// </summary>
		public ImmutableTreeSchema TreeSchema { get; }

		/// <summary>
		/// Endpoint
		/// </summary>
		public Uri Endpoint { get; }

		/// <summary>
		/// Query parameters to send with "GET"
		/// </summary>
		public IReadOnlyDictionary<string, string> Parameters { get; }

		#endregion

		/// <summary>
		/// Writes the content of this instance to an XML writer.
		/// The writer must be open for writing the content of this element.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteToXml(XmlWriter writer)
		{
			// Parameters is always written, even when empty, so reading it back gives the same
			// empty dictionary.
			writer.WriteStartElement(WebServiceSpecificationXmlLocalName);

			// The constructor only searches for these elements by name, so the element order here
			// is not required for reading.
			writer.WriteElementString(NameXmlLocalName, Name);
			writer.WriteElementString(EndpointXmlLocalName, Endpoint.ToString());

			writer.WriteStartElement(ParametersXmlLocalName);
			foreach (var parameter in Parameters)
			{
				writer.WriteStartElement(ParameterXmlLocalName);

				writer.WriteElementString(KeyXmlLocalName, parameter.Key);
				writer.WriteElementString(ValueXmlLocalName, parameter.Value);

				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			TreeSchema.WriteToXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Build GET url.
		/// </summary>
		/// <returns>Url</returns>
		public string BuildGetUrl()
		{
			var urlBuilder = new StringBuilder(Endpoint.ToString());

			if (Parameters.Count > 0)
				urlBuilder.Append('?');//if there are valid parameters, add a '?'

			urlBuilder.Append(String.Join("&", Parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))));
			return urlBuilder.ToString();
		}
	}
}
