namespace Elteno.Dxp.Data.Adapters.Ssas
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml;

    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.Mdolap;
    using Elteno.Dxp.Data.Adapters.Ssas.Properties;
    using Elteno.Dxp.Xml;

    /// <summary>
    /// Connection settings for the SSAS data source.
    /// </summary>
    [ImmutableObject(true)]
    internal class SsasConnectionSettings : AdomdOdboConnectionSettings
    {
        /// <summary>
        /// Name of the attribute storing <see cref="IntegratedSecurity"/> setting.
        /// </summary>
        protected const string IntegratedSecurityAttributeName = "IntegratedSecurity";
        
        /// <summary>
        /// Name of the attribute storing <see cref="LocaleIdentifier"/>.
        /// </summary>
        private const string LocaleIdentifierAttributeName = "Lcid";

        /// <summary>
        /// Name of the attribute storing <see cref="CommandTimeout"/>.
        /// </summary>
        private const string CommandTimeoutAttribueName = "CommandTimeout";

        /// <summary>
        /// Name of the attribute storing <see cref="MdxAllowSetsInWhere"/>.
        /// </summary>
        private const string MdxAllowSetsInWhereAttribueName = "MdxAllowSetsInWhere";

        /// <summary>
        /// Initializes a new instance of the <see cref="SsasConnectionSettings"/> class.
        /// </summary>
        /// <param name="serverName">The server name.</param>
        /// <param name="integratedSecurity">If true, integrated security should be used.</param>
        /// <param name="databaseName">The database name.</param>
        /// <param name="cubeName">The cube name.</param>
        /// <param name="localeIdentifier">The locale identifier.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        /// <param name="mdxAllowSetsInWhere">if set to <c>true</c> [MDX allow sets in where].</param>
        public SsasConnectionSettings(string serverName, bool integratedSecurity, string databaseName, string cubeName, int? localeIdentifier, int? commandTimeout, bool mdxAllowSetsInWhere)
            : base(serverName, databaseName, cubeName)
        {
            this.IntegratedSecurity = integratedSecurity;
            this.LocaleIdentifier = localeIdentifier;
            this.CommandTimeout = commandTimeout;
            this.MdxAllowSetsInWhere = mdxAllowSetsInWhere;
        }

        /// <summary>
        /// Initializes a new empty instance of the <see cref="SsasConnectionSettings"/> class.
        /// </summary>
        public SsasConnectionSettings() : this(null, true, null, null, null, null, Settings.Default.AllowMultipleSlicerMembers)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SsasConnectionSettings"/> class from an XmlElement.
        /// </summary>
        /// <param name="connectionSettingsElement">Element with a settings-attributes.</param>
        public SsasConnectionSettings(XmlElement connectionSettingsElement) : base(connectionSettingsElement)
        {
            // A missing IntegratedSecurity attribute reads as true, matching the parameterless
            // constructor's default.
            this.IntegratedSecurity = connectionSettingsElement.ReadAttribute(IntegratedSecurityAttributeName, true);
            // Lcid is optional; it is read as text so that an absent or non-numeric value leaves
            // LocaleIdentifier null instead of throwing.
            string localeIdentifier = connectionSettingsElement.ReadAttribute(LocaleIdentifierAttributeName, string.Empty);
            int lcid;
            if (!string.IsNullOrWhiteSpace(localeIdentifier) && int.TryParse(localeIdentifier, out lcid))
            {
                this.LocaleIdentifier = lcid;
            }

            // CommandTimeout follows the same rule as Lcid: blank or unparsable text leaves the
            // property null, so no timeout is ever written back for it.
            string commandTimeout = connectionSettingsElement.ReadAttribute(CommandTimeoutAttribueName, string.Empty);
            int cmdTimeout;
            if (!string.IsNullOrWhiteSpace(commandTimeout) && int.TryParse(commandTimeout, out cmdTimeout))
            {
                this.CommandTimeout = cmdTimeout;
            }

            // When the attribute is absent this defaults to true, whereas the parameterless
            // constructor takes Settings.Default.AllowMultipleSlicerMembers, so the two defaults
            // can differ.
            this.MdxAllowSetsInWhere = connectionSettingsElement.ReadAttribute(MdxAllowSetsInWhereAttribueName, true);
        }

        /// <summary>
        /// Gets a value indicating whether Elteno should use integrated security when connecting to data source.
        /// </summary>
        public bool IntegratedSecurity
        {
            get;
        }

        /// <summary>
        /// Gets the locale identifier.
        /// </summary>
        /// <value>The locale identifier.</value>
        public int? LocaleIdentifier
        {
            get;
        }

        /// <summary>
        /// Gets the command timeout.
        /// </summary>
        /// <value>The command timeout.</value>
        public int? CommandTimeout
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether to allow column hierarchies in the WHERE clause.
        /// </summary>
        public bool MdxAllowSetsInWhere
        {
            get;
        }

        /// <summary>
        /// Writes the connection settings to an <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">The XmlWriter to write to.</param>
        public override void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("ConnectionSettings");
            // The version written here is fixed at 1.1 whatever the input element carried, so
            // reading and then writing settings upgrades the version.
            writer.WriteAttributeString("Version", "1.1");
            writer.WriteAttributeString("ServerName", this.ServerName);
            writer.WriteAttributeString(IntegratedSecurityAttributeName, XmlConvert.ToString(this.IntegratedSecurity));
            writer.WriteAttributeString("DatabaseName", this.DatabaseName);
            writer.WriteAttributeString("CubeName", this.CubeName);
            // Optional values are written only when set, which keeps the XML round trip symmetric
            // with the reader that turns absence into null.
            if (this.LocaleIdentifier.HasValue)
            {
                // The invariant culture keeps the number parseable by int.TryParse on reading
                // whatever the current locale is, so for example 1033 is never written with a
                // group separator.
                writer.WriteAttributeString(LocaleIdentifierAttributeName, this.LocaleIdentifier.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (this.CommandTimeout.HasValue)
            {
                writer.WriteAttributeString(CommandTimeoutAttribueName, this.CommandTimeout.Value.ToString(CultureInfo.InvariantCulture));
            }
            writer.WriteAttributeString(MdxAllowSetsInWhereAttribueName, XmlConvert.ToString(this.MdxAllowSetsInWhere));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds the connection string.
        /// </summary>
        /// <param name="credentials">The credentials that should be used in the connection string.</param>
        /// <returns>
        /// The connection string with the parameters defined by these settings.
        /// </returns>
        /// <exception cref="DataAdapterMethodException">Credentials are passed-in while the server name is not a URI.</exception>
        public override string BuildConnectionString(AdapterCredentialsValue credentials)
        {
            Uri uriResult;
            // Explicit credentials are only accepted when ServerName parses as an absolute URI,
            // such as an HTTP endpoint. A plain server name combined with credentials is rejected
            // before any string is built.
            if (!Uri.TryCreate(this.ServerName, UriKind.Absolute, out uriResult) && (object)credentials != null)
            {
                // OLE DB Provider do not support this combination.
                throw new DataAdapterMethodException(
                    DataAdapterMethodError.CreateKnownRuntimeError(Resources.HttpOnlyCredentialsErrorMessage));
            }

            // The user name and password are quoted when needed, so a value containing a semicolon
            // stays a single value in the connection string.
            var credentialsString = ((object)credentials == null) ? string.Empty : string.Format(CultureInfo.InvariantCulture, "User ID={0};Password={1};", QuoteConnectionStringValue(credentials.Username), QuoteConnectionStringValue(credentials.Password));

            // Each optional part ends with its own semicolon, so empty parts collapse cleanly. For
            // example, server S and database D with no credentials or locale give
            // "Provider=MSOLAP;DbpropMsmdFlattened2=true;Data Source=S;Initial Catalog=D;".
            return string.Format(CultureInfo.InvariantCulture, "Provider=MSOLAP;DbpropMsmdFlattened2=true;Data Source={0};{1}{2}{3}", this.ServerName, string.IsNullOrWhiteSpace(this.DatabaseName) ? string.Empty : string.Format(CultureInfo.InvariantCulture, "Initial Catalog={0};", this.DatabaseName), credentialsString, this.LocaleIdentifier != null ? string.Format(CultureInfo.InvariantCulture, "LocaleIdentifier={0};", this.LocaleIdentifier.Value) : string.Empty);
        }

        /// <summary>
        /// Encloses a connection string value in double quotes when it contains characters that
        /// would otherwise end or alter the value.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        /// <returns>The value, quoted when needed.</returns>
        private static string QuoteConnectionStringValue(string value)
        {
            if (string.IsNullOrEmpty(value) || (value.IndexOfAny(new[] { ';', '\'', '"' }) < 0 && value.Trim() == value))
            {
                return value;
            }

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
