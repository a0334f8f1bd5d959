/*
 * Collects SAP BW connection fields as mutable properties and turns them into a SapBwAdapter, or
 * fills them back in from an existing adapter. One of the two Configure methods picks the
 * connection type and sets that type's fields; BuildTypedCore then switches on ConnectionType to
 * create either application server or load balancer settings. LoadCore works the other way,
 * copying the shared settings first and then the fields of whichever concrete settings class the
 * adapter holds. Fields that belong to the other connection type are never cleared, so they keep
 * earlier values but are ignored when building.
 */
using System;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal class SapBwAdapterBuilder : DataAdapterBuilder<SapBwAdapter>
    {
        /// <summary>
        /// Selects which branch of BuildTypedCore runs, and therefore which of the server-specific
        /// properties below are read.
        /// </summary>
        public SapBwConnectionType ConnectionType { get; private set; }

        public string ServerName { get; private set; }

        public string HostAddress { get; private set; }

        public string Group { get; private set; }

        public string CatalogName { get; private set; }

        public string CubeName { get; private set; }

        public string Client { get; private set; }

        public string SystemNumber { get; private set; }

        public string SystemId { get; private set; }

        public string SncPartnerName { get; private set; }

        public string Language { get; private set; }

        public bool IntegratedSecurity { get; private set; }

        public string CubeDisplayName { get; private set; }

        /// <summary>
        /// Sets up an application server connection; HostAddress, Group and SystemId are left
        /// untouched and are not used by the build.
        /// </summary>
        public void Configure(string serverName,
                              string client,
                              string systemNumber,
                              string sncPartnerName,
                              string language,
                              bool integratedSecurity,
                              string catalogName,
                              string cubeName,
                              string cubeDisplayName,
                              int operationTimeout)
        {
            this.ConnectionType = SapBwConnectionType.ApplicationServer;
            this.ServerName = serverName;
            this.CatalogName = catalogName;
            this.CubeName = cubeName;
            this.Client = client;
            this.SystemNumber = systemNumber;
            this.SncPartnerName = sncPartnerName;
            this.Language = language;
            this.IntegratedSecurity = integratedSecurity;
            this.CubeDisplayName = cubeDisplayName;
            this.OperationTimeout = operationTimeout;
        }

        /// <summary>
        /// Sets up a group server connection, which is built as load balancer settings; ServerName
        /// and SystemNumber are left untouched and are not used by the build.
        /// </summary>
        public void ConfigureGroupServer(string hostAddress,
                                         string group,
                                         string client,
                                         string systemId,
                                         string sncPartnerName,
                                         string language,
                                         bool integratedSecurity,
                                         string catalogName,
                                         string cubeName,
                                         string cubeDisplayName,
                                         int operationTimeout)
        {
            this.ConnectionType = SapBwConnectionType.GroupServer;
            this.HostAddress = hostAddress;
            this.Group = group;
            this.Client = client;
            this.SystemId = systemId;
            this.Language = language;
            this.IntegratedSecurity = integratedSecurity;
            this.SncPartnerName = sncPartnerName;
            this.CatalogName = catalogName;
            this.CubeName = cubeName;
            this.CubeDisplayName = cubeDisplayName;
            this.OperationTimeout = operationTimeout;
        }

        protected override SapBwAdapter BuildTypedCore()
        {
            SapBwConnectionSettings connectionSettings;

            // Any value other than the two handled connection types throws
            // InvalidOperationException naming that value.
            switch (this.ConnectionType)
            {
                case SapBwConnectionType.ApplicationServer:
                {
                    // This constructor takes SncPartnerName before Language, while the load
                    // balancer constructor below takes Language and IntegratedSecurity first, so
                    // arguments must follow each constructor's own order.
                    connectionSettings = new SapBwApplicationServerConnectionSettings(this.ServerName,
                                                                                       this.Client,
                                                                                       this.SystemNumber,
                                                                                       this.SncPartnerName,
                                                                                       this.Language,
                                                                                       this.IntegratedSecurity,
                                                                                       this.CatalogName,
                                                                                       this.CubeName,
                                                                                       this.CubeDisplayName,
                                                                                       null,
                                                                                       this.OperationTimeout);
                    break;
                }
                case SapBwConnectionType.GroupServer:
                {
                    // Group server configuration maps to load balancer settings, built from
                    // HostAddress, Group and SystemId in place of a server name and system number.
                    connectionSettings = new SapBwLoadBalancerConnectionSettings(this.HostAddress,
                                                                                  this.Group,
                                                                                  this.Client,
                                                                                  this.SystemId,
                                                                                  this.Language,
                                                                                  this.IntegratedSecurity,
                                                                                  this.SncPartnerName,
                                                                                  this.CatalogName,
                                                                                  this.CubeName,
                                                                                  this.CubeDisplayName,
                                                                                  null,
                                                                                  this.OperationTimeout);
                    break;
                }
                default:
                    throw new InvalidOperationException("Illegal connection type: " + this.ConnectionType);
            }

            // A new settings object is created on each build, so later changes to the builder do
            // not affect adapters already built.
            return new SapBwAdapter(connectionSettings);
        }

        protected override void LoadCore(SapBwAdapter adapter)
        {
            // Requires the adapter to carry connection settings; a null ConnectionSettings throws
            // NullReferenceException on the next line.
            SapBwConnectionSettings connectionSettings = adapter.ConnectionSettings;

            this.ConnectionType = connectionSettings.ConnectionType;
            this.CubeName = connectionSettings.CubeName;
            // The settings expose the catalog as DatabaseName.
            this.CatalogName = connectionSettings.DatabaseName;
            this.CubeDisplayName = connectionSettings.CubeDisplayName;
            this.Language = connectionSettings.Language;
            this.IntegratedSecurity = connectionSettings.IntegratedSecurity;
            this.SncPartnerName = connectionSettings.SncPartnerName;
            this.OperationTimeout = connectionSettings.OperationTimeout;

            // Application server settings are checked first and return early, so the load balancer
            // fields below are set only for the other settings class; ConnectionType is copied
            // from the settings rather than inferred from which cast succeeds.
            var applicationServerConnectionSettings = connectionSettings as SapBwApplicationServerConnectionSettings;
            if (applicationServerConnectionSettings != null)
            {
                // ServerAddress goes back into ServerName, the property that Configure fills.
                this.ServerName = applicationServerConnectionSettings.ServerAddress;
                this.Client = applicationServerConnectionSettings.Client;
                this.SystemNumber = applicationServerConnectionSettings.SystemNumber;
                return;
            }

            var loadBalancerConnectionSettings = connectionSettings as SapBwLoadBalancerConnectionSettings;
            // Settings of any other class throw NotSupportedException, after the shared fields
            // above have already been overwritten.
            if (loadBalancerConnectionSettings == null)
            {
                throw new NotSupportedException("Unrecognized connection settings");
            }

            this.HostAddress = loadBalancerConnectionSettings.HostAddress;
            this.Group = loadBalancerConnectionSettings.Group;
            this.Client = loadBalancerConnectionSettings.Client;
            this.SystemId = loadBalancerConnectionSettings.SystemId;
        }

        /// <summary>
        /// Starts at -1 until Configure, ConfigureGroupServer or LoadCore sets it, and is passed
        /// unchanged as the last settings constructor argument.
        /// </summary>
        public int OperationTimeout { get; private set; } = -1;
    }
}
