using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Connection specification for a connection talking to a load-balanced SBW
    /// </summary>
    internal class SapBwLoadBalancerConnectionSettings : SapBwConnectionSettings
    {
        /// <summary>
        /// One hash instance is shared by all instances; ComputeHash on it is serialized by myLock
        /// in CreateConnectionIdCore.
        /// </summary>
        private static readonly SHA512CryptoServiceProvider Sha512Provider = new SHA512CryptoServiceProvider();
        private const string HostAddressAttributeName = "HostAddress";
        private const string GroupAttributeName = "Group";
        private const string ClientAttributeName = "Client";
        private const string SystemIdAttributeName = "SystemId";
        private static readonly object myLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SapBwLoadBalancerConnectionSettings"/> class.
        /// </summary>
        /// <remarks>Considered Pure</remarks>
        public SapBwLoadBalancerConnectionSettings(string hostAddress, string group, string client, string systemId, string language, bool integratedSecurity, string sncPartnerName, string catalogName, string cubeName, string cubeDisplayName, bool? rsrMdxFunctions, int operationTimeout)
            : base(SapBwConnectionType.GroupServer, language, integratedSecurity, sncPartnerName, catalogName, cubeName, cubeDisplayName, rsrMdxFunctions, operationTimeout)
        {
            // Null inputs become empty strings so serialization, display and connection ids never
            // see null for these fields.
            this.HostAddress = hostAddress ?? String.Empty;
            this.Group = group ?? String.Empty;
            this.Client = client ?? string.Empty;
            this.SystemId = systemId ?? string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SapBwLoadBalancerConnectionSettings"/> class from the
        /// <paramref name="element"/>.
        /// </summary>
        /// <param name="element">Containing the settings</param>
        /// <remarks>Considered Pure</remarks>
        public SapBwLoadBalancerConnectionSettings(System.Xml.XmlElement element)
            : base(SapBwConnectionType.GroupServer, element)
        {
            this.HostAddress = element.ReadAttribute(SapBwLoadBalancerConnectionSettings.HostAddressAttributeName, string.Empty);
            this.Group = element.ReadAttribute(SapBwLoadBalancerConnectionSettings.GroupAttributeName, string.Empty);
            this.Client = element.ReadAttribute(SapBwLoadBalancerConnectionSettings.ClientAttributeName, string.Empty);
            this.SystemId = element.ReadAttribute(SapBwLoadBalancerConnectionSettings.SystemIdAttributeName, string.Empty);
        }

        // Deserialize
        internal SapBwLoadBalancerConnectionSettings()
            : this(null, null, null, null, null, false, null, null, null, null, null, -1) { }
        
        /// <summary>
        /// The host name of the SAP BW server.
        /// </summary>
        /// <remarks>Considered Pure</remarks>
        public string HostAddress { get; }

        /// <summary>
        /// The group for the load balancer that will be used when executing queries.
        /// </summary>
        /// <remarks>Considered Pure</remarks>
        public string Group { get; }

        /// <summary>
        /// The client for the load balancer that will be used when executing queries.
        /// </summary>
        /// <remarks>Considered Pure</remarks>
        public string Client { get; }

        /// <summary>
        /// The system ID for the load balancer that will be used when executing queries.
        /// </summary>
        /// <remarks>Considered Pure</remarks>
        public string SystemId { get; }
        
        /// <summary>
        /// Sub class should overload this method to write the object to XML.
        /// </summary>
        /// <param name="writer">The XmlWriter to write to. Attribute is not written yet.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // The connection type is written first so a reader can tell group-server settings
            // apart before reading the rest.
            writer.WriteAttributeString(ConnectionTypeAttributeName, GroupServerConnectionType);
            writer.WriteAttributeString(HostAddressAttributeName, HostAddress);
            writer.WriteAttributeString(GroupAttributeName, Group);
            writer.WriteAttributeString(ClientAttributeName, Client);
            writer.WriteAttributeString(SystemIdAttributeName, SystemId);
            writer.WriteAttributeString(LanguageAttributeName, Language);
            writer.WriteAttributeString(IntegratedSecurityAttributeName, XmlConvert.ToString(IntegratedSecurity));
            writer.WriteAttributeString(SncPartnerNameAttributeName, SncPartnerName);
            writer.WriteAttributeString(CatalogNameAttributeName, DatabaseName);
            writer.WriteAttributeString(CubeNameAttributeName, CubeName);
            writer.WriteAttributeString(CubeDisplayNameAttributeName, CubeDisplayName);

            // Omitted when unset, so reading back yields null rather than false.
            if (RsrMdxFunctions.HasValue)
            {
                writer.WriteAttributeString(RsrMdxFunctionsAttributeName, RsrMdxFunctions.Value ? "true" : "false");
            }

            writer.WriteAttributeString(OperationTimeoutXmlAttrName, OperationTimeout.ToString(CultureInfo.InvariantCulture));
            // Records whether the timeout equals the client manager default, alongside the value
            // itself.
            writer.WriteAttributeString(OperationTimeoutDefaultXmlAttrName, OperationTimeout ==
                SapBwClientManager.DefaultOperationTimeout ? "true" : "false");
        }

        /// <summary>
        /// Sub class should overload this method to return the display name and routing key for the data source
        /// </summary>
        protected override AdapterDisplayInfo ToAdapterDisplayInfoCore()
        {
            string authenticationMethod = IntegratedSecurity ? Resources.WindowsAuthentication : Resources.SapBwAuthentication;

            return new AdapterDisplayInfo(new[]
            {
                new LocalizedKeyValuePair(Resources.HostAddress, HostAddress),
                new LocalizedKeyValuePair(Resources.Client, Client),
                new LocalizedKeyValuePair(Resources.GroupServer, Group),
                new LocalizedKeyValuePair(Resources.SystemId, SystemId),
                new LocalizedKeyValuePair(Resources.SncPartnerName, string.IsNullOrEmpty(SncPartnerName) ? Resources.NA : SncPartnerName),
                new LocalizedKeyValuePair(Resources.Language, Language),
                new LocalizedKeyValuePair(Resources.AuthenticationMethod, authenticationMethod),
                new LocalizedKeyValuePair(Resources.Catalog, DatabaseName),
                new LocalizedKeyValuePair(Resources.CubeOrQuery, String.IsNullOrEmpty(CubeDisplayName) ? CubeName : CubeDisplayName),
            });
        }

        /// <summary>
        /// The array gives the key order for display: Server, Client, SystemNumber, Database.
        /// </summary>
        protected override DataSourceInfo ToDataSourceInfoCore()
        {
            return new DataSourceInfo(
                new Dictionary<string, string>
                {
                    ["Server"] = HostAddress,
                    ["Database"] = DatabaseName,
                    ["SystemNumber"] = SystemId,
                    [ClientAttributeName] = Client
                },
                new[]
                {
                    "Server",
                    ClientAttributeName,
                    "SystemNumber",
                    "Database"
                });
        }

        /// <summary>
        /// Sub classes should override this method and create a string that will construct
        /// a dataproxy capable of handling these settings. The ConnectionId
        /// should uniquely identify the connection we wish to make.
        /// </summary>
        protected override string CreateConnectionIdCore(AdapterCredentialsValue authenticationSettings)
        {
            // The shared SHA512 instance is not used concurrently, so the whole id build runs
            // under one lock.
            lock (myLock)
            {
                StringBuilder connectionId = new StringBuilder(1024);
                // Fields are joined with the unit separator character so adjacent values cannot
                // run together, e.g. "a"+"bc" versus "ab"+"c".
                connectionId.Append(HostAddress).Append('\u001F')
                    .Append(Client).Append('\u001F')
                    .Append(SystemId).Append('\u001F')
                    .Append(Language);
                // With credentials, the id covers the username and a hash of the password;
                // without, the SNC partner and current Windows user, so different identities get
                // different ids.
                if (authenticationSettings != null)
                {
                    // The username follows Language with no separator between them.
                    connectionId.Append(authenticationSettings.Username);

                    byte[] passwordBytes = Array.Empty<byte>();
                    try
                    {
                        Encoding encoding = Encoding.Unicode;
                        // The password is encoded as UTF-16 before hashing; its byte copy is
                        // cleared in finally even if hashing throws.
                        passwordBytes = encoding.GetBytes(authenticationSettings.Password);
                        byte[] hash = Sha512Provider.ComputeHash(passwordBytes);
                        // The 64 hash bytes are turned into text through the UTF-16 decoder only
                        // to make them part of the id string.
                        connectionId.Append('\u001F')
                            .Append(encoding.GetString(hash));
                    }
                    finally
                    {
                        Array.Clear(passwordBytes, 0, passwordBytes.Length);
                    }
                }
                else
                {
                    connectionId.Append(SncPartnerName).Append('\u001F')
                        .Append(WindowsIdentity.GetCurrent().Name);
                }

                return connectionId.ToString();
            }
        }

        protected override MutableQueryExecutionInfo UpdateCore(MutableQueryExecutionInfo mutableQueryExecutionInfo)
        {
            // Copies the existing data source info and overrides the server, catalog and cube
            // keys; Database becomes the MDX-safe catalog and cube names joined by a dot.
            ReadOnlyAttributes dataSourceInfo = new ReadOnlyAttributes(
                new Dictionary<string, string>(mutableQueryExecutionInfo.DataSourceInfo)
                {
                    [HostAddressAttributeName] = HostAddress,
                    [CatalogNameAttributeName] = DatabaseName,
                    [CubeNameAttributeName] = this.CubeName,
                    ["Database"] = MdolapUtilityMethods.MakeMdxSafeName(DatabaseName) + "." + MdolapUtilityMethods.MakeMdxSafeName(this.CubeName)
                });

            // Maps the generic "Server" key to this class's HostAddress attribute.
            ReadOnlyAttributes knownKeyLookup = new ReadOnlyAttributes(new Dictionary<string, string>
            {
                ["Server"] = HostAddressAttributeName
            });
            mutableQueryExecutionInfo.DataSourceInfo = dataSourceInfo;
            mutableQueryExecutionInfo.KnownKeyLookup = knownKeyLookup;
            return mutableQueryExecutionInfo;
        }
    }
}
