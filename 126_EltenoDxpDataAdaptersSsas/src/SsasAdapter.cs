/*
 * Defines the data adapter for Analysis Services cubes, which holds its connection settings
 * unchanged once it is created, from code or from an XML element. Its overrides report connection
 * and display information, open SsasAdapterConnection instances, and test credentials by opening
 * and closing an ADOMD.NET connection. IsAvailable checks whether the ADOMD.NET client assembly
 * can be loaded. WriteToXmlCore writes the same Ssas element that the XML constructor reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using log4net;
using Microsoft.AnalysisServices.AdomdClient;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Ssas.Properties;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
    [ImmutableObject(true)]
    internal sealed class SsasAdapter : DataAdapter
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SsasAdapter));

        private const string AdapterXmlLocalName = "Ssas";

        protected override DataAdapterCapabilities CapabilitiesCore { get; } =
            new SsasCapabilities();

        public SsasAdapter(SsasConnectionSettings connectionSettings)
        {
            this.ConnectionSettings = connectionSettings;
        }

        /// <summary>
        /// Reads the ConnectionSettings child of the Ssas element; if that child is absent,
        /// ConnectionSettings stays null.
        /// </summary>
        internal SsasAdapter(XmlElement adapterElement)
        {
            var connectionSettingsElement = adapterElement.SelectRequiredElement(AdapterXmlLocalName).SelectSingleNode("ConnectionSettings") as XmlElement;
            this.ConnectionSettings = (connectionSettingsElement == null) ? null : new SsasConnectionSettings(connectionSettingsElement);
        }

        public SsasConnectionSettings ConnectionSettings { get; }

        /// <summary>
        /// Any exception raised while loading ADOMD.NET is logged at debug level and reported as
        /// false rather than thrown.
        /// </summary>
        internal static bool IsAvailable
        {
            get
            {
                try
                {
                    // The ADOMD.NET type is referenced only inside CheckDriverInstallation, so an
                    // assembly load failure surfaces when that method is called, inside this try
                    // block.
                    CheckDriverInstallation();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Debug("Error loading ADOMD.NET", e);
                    return false;
                }
            }
        }

        internal static string UnavailableMessage => Mdolap.Properties.Resources.FailedToLoadAdomdClient;

        protected override DataAdapterTypeIdentifier TypeIdentifierCore => SsasAdapterFactory.TypeIdSingleton;

        protected override DataSourceInfo ConnectionInfoCore => new DataSourceInfo(new Dictionary<string, string>()
        {
            ["Server"] = this.ConnectionSettings.ServerName,
            ["Database"] = this.ConnectionSettings.DatabaseName
        });

        /// <summary>
        /// Builds the labelled rows shown for this adapter, with the preferred language resolved
        /// from the locale identifier.
        /// </summary>
        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                var cs = this.ConnectionSettings;

                var items = new List<LocalizedKeyValuePair>
                {
                    new LocalizedKeyValuePair(Resources.Server, cs.ServerName),
                    new LocalizedKeyValuePair(Resources.AuthenticationMethod, cs.IntegratedSecurity ? Resources.WindowsAuthentication : Resources.UserNameAndPasswordAuthenticationMethod),
                    new LocalizedKeyValuePair(Resources.Database, cs.DatabaseName),
                    new LocalizedKeyValuePair(Resources.Cube, cs.CubeName),
                };

                string locale = null;
                if (cs.LocaleIdentifier != null)
                {
                    int lcid = cs.LocaleIdentifier.Value;
                    // Scans every culture for the first one with a matching LCID and uses its
                    // display name.
                    foreach (var culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
                    {
                        if (culture.LCID == lcid)
                        {
                            locale = culture.DisplayName;
                            break;
                        }
                    }
                    // An identifier with no matching culture, such as 99999, is shown as the plain
                    // number "99999".
                    if (string.IsNullOrWhiteSpace(locale))
                    {
                        locale = lcid.ToString(CultureInfo.InvariantCulture);
                    }
                }

                // With no locale identifier set, the text for the cube's default language is shown
                // instead.
                items.Add(new LocalizedKeyValuePair(Resources.PreferredLanguage, locale ?? Resources.DefaultLanguageInCube));
                return new AdapterDisplayInfo(items);
            }
        }

        protected override CubeViewHierarchyLoader CreateCubeHierarchyNodeLoaderCore()
        {
            return new SsasCubeViewHierarchyLoader();
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new SsasAdapterConnection(this, executionContext, credentials);
        }

        /// <summary>
        /// Credentials are valid if a connection opens; the connection is disposed at once, and
        /// null means success.
        /// </summary>
        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            try
            {
                using (var connection = new AdomdConnection(this.ConnectionSettings.BuildConnectionString(credentials)))
                {
                    connection.Open();
                }
                return null;
            }
            catch (AdomdException e)
            {
                return DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
            }
        }

        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
        {
            // With null credentials, BuildConnectionString produces the connection string used for
            // integrated security.
            return TestDatabaseCredentialsCore(null);
        }

        protected override DataAdapterResources GetAdapterResourcesCore()
        {
            return SsasResources.Instance;
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(AdapterXmlLocalName);
            // Null settings still produce an empty Ssas element, which the XML constructor reads
            // back as null settings.
            if (this.ConnectionSettings != null)
            {
                this.ConnectionSettings.WriteToXml(writer);
            }
            writer.WriteEndElement();
        }

        private static void CheckDriverInstallation()
        {
            var type = typeof(AdomdConnection);
            Logger.DebugFormat("The ADOMD.NET location is '{0}'", type.Assembly.Location);
        }
    }
}
