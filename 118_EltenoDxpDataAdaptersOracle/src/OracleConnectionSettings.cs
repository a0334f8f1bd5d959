/*
 * Holds the Oracle connection options that every settings variant shares, and moves them to and
 * from XML. Create reads a ConnectionSettings element and uses its ConcreteType attribute to
 * choose which concrete subclass to build. WriteToXml writes that attribute, lets the subclass
 * write its own children through the abstract WriteXml, and then appends the shared children, so
 * the element it writes can be passed back to Create. The shared values are set only in
 * constructors and exposed through get-only properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
    [ImmutableObject(true)]
    internal abstract class OracleConnectionSettings : IXmlSerializableObject
    {
        internal const string ConnectionSettingsXmlLocalName = "ConnectionSettings";
        /// <summary>
        /// Only the connect-descriptor variant writes this attribute; the default variant is
        /// recognised by its absence.
        /// </summary>
        private const string ConcreteTypeXmlAttributeName = "ConcreteType";
        private const string ConnectDescriptorTypeXmlAttributeValue = "ConnectDescriptor";

        private const string UseDatabaseXmlLocalName = "UseDatabase";
        private const string ConnectionLifetimeXmlLocalName = "ConnectionLifetime";

        private const string HAEventsXmlLocalName = "HAEvents";
        private const string LoadBalancingXmlLocalName = "LoadBalancing";
        private const string StatementCachePurgeXmlLocalName = "StatementCachePurge";
        private const string StatementCacheSizeXmlLocalName = "StatementCacheSize";
        private const string ProxyUserIdXmlLocalName = "ProxyUserId";
        private const string ProxyPasswordXmlLocalName = "ProxyPassword";
        private const string ConnectionTimeoutXmlLocalName = "ConnectionTimeout";
        private const string CommandTimeoutXmlLocalName = "CommandTimeout";
        private const string FetchSizeXmlLocalName = "FetchSize";

        public abstract string DataSource { get; }

        public abstract string DataSourceInfoServerValue { get; }

        public abstract IEnumerable<LocalizedKeyValuePair> AdapterDisplayInfoEntries { get; }

        protected abstract void WriteXml(XmlWriter writer);

        /// <summary>
        /// These are the defaults when nothing else is given. The XmlElement constructor passes the
        /// same literals (for example ConnectionTimeout 15, CommandTimeout 120, FetchSize 131072)
        /// as the second argument of each read, so changing a default means editing both places.
        /// </summary>
        protected OracleConnectionSettings()
        {
            UseDatabase = false;
            ConnectionLifetime = 0;
            HAEvents = false;
            LoadBalancing = false;
            StatementCachePurge = false;
            StatementCacheSize = 0;
            ProxyUserId = "";
            ProxyPassword = "";
            ConnectionTimeout = 15;
            CommandTimeout = 120;
            FetchSize = 131072;
        }

        /// <summary>
        /// Each argument is stored exactly as given, with no range or null checks, so a negative
        /// timeout or a null proxy string is kept unchanged.
        /// </summary>
        protected OracleConnectionSettings(
            bool useDatabase,
            int connectionLifetime,
            bool haEvents,
            bool loadBalancing,
            bool statementCachePurge,
            int statementCacheSize,
            string proxyUserId,
            string proxyPassword,
            int connectionTimeout,
            int commandTimeout,
            long fetchSize
            )
        {
            UseDatabase = useDatabase;
            ConnectionLifetime = connectionLifetime;
            HAEvents = haEvents;
            LoadBalancing = loadBalancing;
            StatementCachePurge = statementCachePurge;
            StatementCacheSize = statementCacheSize;
            ProxyUserId = proxyUserId;
            ProxyPassword = proxyPassword;
            ConnectionTimeout = connectionTimeout;
            CommandTimeout = commandTimeout;
            FetchSize = fetchSize;
        }

        /// <summary>
        /// Each shared value comes from the child element of the same name, with the parameterless
        /// constructor's default as the second argument. It is then parsed with the invariant
        /// culture, which matches the text WriteBaseDataAsXml writes. Text that does not parse
        /// makes bool.Parse, int.Parse or long.Parse throw, so construction fails instead of
        /// keeping a default. bool.Parse accepts True or False in any letter case, which covers
        /// what bool.ToString produces.
        /// </summary>
        protected OracleConnectionSettings(XmlElement settingsElement)
        {
            UseDatabase = bool.Parse(settingsElement.ReadElementString(UseDatabaseXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            ConnectionLifetime = int.Parse(settingsElement.ReadElementString(ConnectionLifetimeXmlLocalName, 0.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

            HAEvents = bool.Parse((settingsElement.ReadElementString(HAEventsXmlLocalName, false.ToString(CultureInfo.InvariantCulture))));
            LoadBalancing = bool.Parse(settingsElement.ReadElementString(LoadBalancingXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            StatementCachePurge = bool.Parse(settingsElement.ReadElementString(StatementCachePurgeXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            StatementCacheSize = int.Parse(settingsElement.ReadElementString(StatementCacheSizeXmlLocalName, 0.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            ProxyUserId = settingsElement.ReadElementString(ProxyUserIdXmlLocalName, "");
            ProxyPassword = settingsElement.ReadElementString(ProxyPasswordXmlLocalName, "");
            ConnectionTimeout = int.Parse(settingsElement.ReadElementString(ConnectionTimeoutXmlLocalName, 15.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            CommandTimeout = int.Parse(settingsElement.ReadElementString(CommandTimeoutXmlLocalName, 120.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            // FetchSize is parsed as a long, so a value above int.MaxValue survives a write and
            // read round trip.
            FetchSize = long.Parse(settingsElement.ReadElementString(FetchSizeXmlLocalName, 131072.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        public bool UseDatabase { get; }

        public int ConnectionLifetime { get; }

        public bool HAEvents { get; }

        public bool LoadBalancing { get; }

        public bool StatementCachePurge { get; }

        public int StatementCacheSize { get; }

        public string ProxyUserId { get; }

        public string ProxyPassword { get; }

        public int ConnectionTimeout { get; }

        public int CommandTimeout { get; }

        public long FetchSize { get; }

        public static OracleConnectionSettings Create(XmlElement connectionSettingsElement)
        {
            // Only an exact, case-sensitive match selects the connect-descriptor variant. Anything
            // else builds DefaultConnectionSettings, including a missing attribute (which
            // GetAttribute returns as an empty string), a value in different case, or an unknown
            // tag.
            if (connectionSettingsElement.GetAttribute(ConcreteTypeXmlAttributeName) == ConnectDescriptorTypeXmlAttributeValue)
            {
                return new ConnectDescriptorConnectionSettings(connectionSettingsElement);
            }
            else
            {
                return new DefaultConnectionSettings(connectionSettingsElement); // Failsafe for an unknown type
            }
        }

        #region IXmlSerializableObject Members

        public void WriteToXml(XmlWriter writer)
        {
            // The ConcreteType attribute has to come straight after WriteStartElement, because
            // XmlWriter throws if an attribute is written after child content has started. A
            // subclass that is neither of the two known types throws NotImplementedException, so a
            // new variant needs a branch both here and in Create.
            writer.WriteStartElement(ConnectionSettingsXmlLocalName);

            if (this is DefaultConnectionSettings)
            {
                // Default when no identifier is set
            }
            else if (this is ConnectDescriptorConnectionSettings)
            {
                writer.WriteAttributeString(ConcreteTypeXmlAttributeName, ConnectDescriptorTypeXmlAttributeValue);
            }
            else
            {
                throw new NotImplementedException("Provide the ConcreteTypeXmlAttributeName XML attribute for class " + GetType().Name);
            }

            // The subclass children are written before the shared ones; both end up inside the
            // same ConnectionSettings element, which is closed only after both calls.
            WriteXml(writer);
            WriteBaseDataAsXml(writer);

            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// This method mirrors the XmlElement constructor: it writes every shared value with the
        /// invariant culture under the names that constructor reads. Element names and formats must
        /// stay in step between the two.
        /// </summary>
        private void WriteBaseDataAsXml(XmlWriter writer)
        {
            writer.WriteElementString(UseDatabaseXmlLocalName, UseDatabase.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(ConnectionLifetimeXmlLocalName, ConnectionLifetime.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(HAEventsXmlLocalName, HAEvents.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(LoadBalancingXmlLocalName, LoadBalancing.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(StatementCachePurgeXmlLocalName, StatementCachePurge.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(StatementCacheSizeXmlLocalName, StatementCacheSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(ProxyUserIdXmlLocalName, ProxyUserId);
            writer.WriteElementString(ProxyPasswordXmlLocalName, ProxyPassword);
            writer.WriteElementString(ConnectionTimeoutXmlLocalName, ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(CommandTimeoutXmlLocalName, CommandTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(FetchSizeXmlLocalName, FetchSize.ToString(CultureInfo.InvariantCulture));

        }

    }
}
