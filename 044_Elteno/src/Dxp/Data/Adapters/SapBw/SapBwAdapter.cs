/*
 * Represents a SAP BW data source as an adapter that holds one connection settings object and
 * passes it to the surrounding adapter framework. Settings come either directly from the builder
 * or from an XML element, and WriteToXmlCore writes the same SapBw element shape that the XML
 * constructor reads. Connecting and testing credentials both go through SapBwClientManager, which
 * prepares shared client settings and lends out client proxies that must be handed back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    [ImmutableObject(true)]
    internal sealed class SapBwAdapter : DataAdapter
    {
        private const string AdapterXmlLocalName = "SapBw";
        protected override DataAdapterCapabilities CapabilitiesCore { get; } = new SapBwCapabilities();

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwAdapter));

        public SapBwAdapter(SapBwConnectionSettings connectionSettings)
        {
            this.ConnectionSettings = connectionSettings;
        }

        /// <summary>
        /// Reads the required SapBw child element; if that element has no ConnectionSettings child,
        /// ConnectionSettings stays null, and WriteToXmlCore then writes an empty SapBw element.
        /// </summary>
        internal SapBwAdapter(XmlElement adapterElement)
        {
            XmlElement connectionSettingsElement = adapterElement.SelectRequiredElement(
                SapBwAdapter.AdapterXmlLocalName).SelectSingleNode("ConnectionSettings") as XmlElement;
            this.ConnectionSettings = connectionSettingsElement == null
                                          ? null
                                          : SapBwConnectionSettings.CreateFrom(connectionSettingsElement);
        }

        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Logging part of method")]
        public static bool IsAvailable
        {
            get
            {
                // A failed client initialization makes the adapter unavailable; the environment
                // lookup below only adds debug output and never changes the result.
                if (!SapBwClientManager.Initialize())
                {
                    Logger.Debug("Failed to initialize SAP BW clients");
    
                    return false;
                }
    
                if (Logger.IsDebugEnabled)
                {
                    // Errors while reading the variable are logged as a warning and swallowed, so
                    // debug logging cannot make IsAvailable fail.
                    try
                    {
                        string sncLibPath = Environment.GetEnvironmentVariable("ELTENO_SNC_LIB") ?? string.Empty;
                        if (!string.IsNullOrEmpty(sncLibPath))
                        {
                            Logger.Debug("ELTENO_SNC_LIB is set to " + sncLibPath);
                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Warn("Error retrieving ELTENO_SNC_LIB", exception);
                    }
                }

                return true;
            }
        }

        public static string UnavailableMessage
        {
            get { return Mdolap.Properties.Resources.FailedToLoadAdomdClient; }
        }

        public SapBwConnectionSettings ConnectionSettings { get; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore
        {
            get { return SapBwAdapterFactory.TypeIdSingleton; }
        }

        protected override DataSourceInfo ConnectionInfoCore
        {
            get { return this.ConnectionSettings.ToDataSourceInfo(); }
        }

        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get { return this.ConnectionSettings.ToAdapterDisplayInfo(); }
        }

        protected override CubeViewHierarchyLoader CreateCubeHierarchyNodeLoaderCore()
        {
            return new SapBwCubeViewHierarchyLoader();
        }

        protected override DataAdapterConnection ConnectCore(
            IDataAdapterExecutionContext executionContext,
            AdapterCredentialsValue credentials)
        {
            // Client settings are defined from the execution context before the connection object
            // is created.
            SapBwClientManager.DefineSettings(executionContext);
            return new SapBwAdapterConnection(this, executionContext, credentials);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            // Starts as null so the finally block can return it even when acquisition fails or
            // throws before assigning it.
            SapBwClientOperationProxy proxy = null;
            try
            {
                DataAdapterMethodError error;
                // Returns null on success and otherwise the error filled in by AcquireClientProxy;
                // the proxy is used only to prove the credentials work.
                return SapBwClientManager.AcquireClientProxy(this.ConnectionSettings, credentials, out proxy, out error)
                           ? null
                           : error;
            }
            finally
            {
                SapBwClientManager.ReturnClientProxy(proxy);
            }
        }

        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
        {
            // Integrated security is tested by the same proxy acquisition, with null credentials.
            return TestDatabaseCredentialsCore(null);
        }

        protected override DataAdapterSettingsPromptModel CreateSettingsPromptModelCore(
            IDataSourceLinkExecutionContext dataSourceLink,
            AdapterDataSchema schema,
            HierarchyNode node,
            NamedValues values,
            ReadOnlyAttributes attributes)
        {
            MutableHierarchyNode mutableNode = node.ShallowCopy;
            // The node's type string is parsed by name into HierarchyNodeType, and a missing type
            // counts as Unknown; a string that matches no member name makes Enum.Parse throw
            // ArgumentException.
            var nodeType = (HierarchyNodeType)Enum.Parse(
                typeof(HierarchyNodeType), mutableNode.NodeType ?? HierarchyNodeType.Unknown.ToString());

            switch (nodeType)
            {
                case HierarchyNodeType.BexVariable:
                    // The node's Value is the key into the schema's variable metadata; the schema
                    // info must be SapBwMetadata, or the cast throws InvalidCastException.
                    SapBwVariableMetadata variable = ((SapBwMetadata)schema.AdapterSchemaInfo).Variables[node.Value];
                    return new SapBwVariableSettingsPromptModel(dataSourceLink, variable, values, attributes);

                case HierarchyNodeType.Hierarchy:
                    var sapMetaData = (SapBwMetadata)schema.AdapterSchemaInfo;
                    string name = node.Value;
                    string displayName = node.Text;
                    return new SapBwDimensionSettingsPromptModel(dataSourceLink, name, displayName, sapMetaData, attributes);
            }

            // Unknown and every other node type get no prompt model.
            return null;
        }

        protected override DataAdapterResources GetAdapterResourcesCore()
        {
            return SapBwResources.Instance;
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(SapBwAdapter.AdapterXmlLocalName);

            // Null settings are skipped, so an adapter read without a ConnectionSettings element
            // round-trips to the same XML.
            if (this.ConnectionSettings != null)
            {
                this.ConnectionSettings.WriteToXml(writer);
            }

            writer.WriteEndElement();
        }
    }
}
