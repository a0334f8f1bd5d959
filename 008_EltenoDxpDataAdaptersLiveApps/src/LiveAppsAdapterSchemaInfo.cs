using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.Rest;
using Elteno.Dxp.Data.Adapters.LiveApps.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// Holds the schema information for a Live Apps adapter.
    /// </summary>
    [ImmutableObject(true)]
    internal class LiveAppsAdapterSchemaInfo : AdapterSchemaInfo
    {
        /// <summary>
        /// Logger which helps with debug and troubleshooting.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (LiveAppsAdapterSchemaInfo));

        /// <summary>
        /// Xml element name for tha details of all web services.
        /// </summary>
        private const string ApplicationServicesXmlLocalName = "ApplicationServices";

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveAppsAdapterSchemaInfo"/> class.
        /// </summary>
        /// <param name="applicationServices">Application services defined as Web service specification.</param>
        public LiveAppsAdapterSchemaInfo(IReadOnlyDictionary<string, WebServiceSpecification> applicationServices)
        {
            // This constructor stores the dictionary as given and skips the host check that the
            // XML constructor performs.
            ApplicationServices = applicationServices;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveAppsAdapterSchemaInfo"/> class.
        /// Restore the this instance from its serialized form.
        /// </summary>
        /// <param name="element">Xml serialized instance.</param>
        public LiveAppsAdapterSchemaInfo(XmlElement element)
        {
            // Services are keyed by their Name; a duplicate name in the persisted XML makes Add
            // throw ArgumentException.
            var applicationServices = new Dictionary<string, WebServiceSpecification>();
            // SelectRequiredElement is used so a missing ApplicationServices element fails instead
            // of yielding an empty schema. An empty element gives an empty dictionary, which
            // passes validation since All is true on no items.
            foreach (XmlNode applicationServicesChildNode in element.SelectRequiredElement(ApplicationServicesXmlLocalName).ChildNodes)
            {
                // A non-element child node, such as a comment or whitespace, becomes null through
                // the as cast and is passed to the specification constructor as null.
                var applicationService = new WebServiceSpecification(applicationServicesChildNode as XmlElement);
                applicationServices.Add(applicationService.Name, applicationService);
            }

            // The property is assigned before validation because the check below reads it.
            ApplicationServices = applicationServices;

            // Validate schema before returning. If URLs are invalid, throwing required exception.
            if (!ApplicationServices.Values.Select(v => v.Endpoint).All(endpoint => endpoint.Host.Equals(Settings.Default.BaseUrl, StringComparison.InvariantCultureIgnoreCase) || endpoint.Host.EndsWith("." + Settings.Default.BaseUrl, StringComparison.InvariantCultureIgnoreCase)))
            {
                // The error is logged before throwing so the rejected schema is visible in logs
                // even if the exception is handled upstream.
                Logger.Error("The adapter schema info contained invalid endpoint URLs.");
                // Hosts are compared by suffix at a dot boundary, ignoring case, against Settings.Default.BaseUrl.
                // For example, if BaseUrl is "example.com", both "api.example.com" and
                // "EXAMPLE.COM" match.
                throw new SerializationException("Invalid Live Apps endpoint URLs encountered.");
            }
        }

        /// <summary>
        /// Gets the dictionary of Web service specifications tp fetch data from.
        /// </summary>
        public IReadOnlyDictionary<string, WebServiceSpecification> ApplicationServices { get; }

        /// <summary>
        /// Called for serializing the schema for the adapter, for persistence..
        /// </summary>
        /// <param name="writer">a writer backed by the xml element that will be saved for persistence</param>
        public override void WriteToXmlCore(XmlWriter writer)
        {
            // The element name written here must match the one read by the XML constructor, or the
            // saved schema cannot be restored.
            writer.WriteStartElement(ApplicationServicesXmlLocalName);
            foreach (WebServiceSpecification service in ApplicationServices.Values)
            {
                service.WriteToXml(writer);
            }

            // Each service writes its own element inside the wrapper, in dictionary value order;
            // the reader keys them by name, so the order is not significant.
            writer.WriteEndElement();
        }
    }
}
