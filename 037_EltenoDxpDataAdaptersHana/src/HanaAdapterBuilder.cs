/*
 * A mutable builder that holds each adapter setting as a property. LoadCore copies the settings
 * out of an existing adapter, and BuildTypedCore passes them to the public HanaAdapter
 * constructor. Unless set, the authentication mode is user name and password and the data type is
 * relational.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Buf fix that cant be handled by deleting the member any more.")]
    internal sealed class HanaAdapterBuilder : DataAdapterBuilder<HanaAdapter>
    {
        public string DataSource { get; set; }

        public bool IsIncludeSystem { get; set; }

        public bool UseDisplayName { get; set; }

        public bool IsEncrypted { get; set; }

        public string LanguageCode { get; set; }

        public int? ConnectionTimeout { get; set; }

        public int? CommandTimeout { get; set; }

        public IDictionary<string, string> AdditionalConnectionProperties { get; set; }
        public bool AllowBimcPropertiesUsage { get; set; }

        public HanaAuthenticationType AuthenticationMode { get; set; } =
            HanaAuthenticationType.UserNamePasswordAuthentication;

        public HanaTypeOfConnectionData TypeOfConnectionData { get; set; } =
            HanaTypeOfConnectionData.RelationalData;

        /// <summary>
        /// Arguments follow the constructor's parameter order; the three adjacent bools would still
        /// compile if swapped, but the settings would be mixed up.
        /// </summary>
        protected override HanaAdapter BuildTypedCore()
        {
            return new HanaAdapter(
                DataSource, AuthenticationMode, TypeOfConnectionData, IsEncrypted, UseDisplayName, LanguageCode, IsIncludeSystem, ConnectionTimeout, CommandTimeout, AdditionalConnectionProperties, AllowBimcPropertiesUsage);
        }

        protected override void LoadCore(HanaAdapter adapter)
        {
            DataSource = adapter.ConnectionSettings.DataSource;
            IsEncrypted = adapter.ConnectionSettings.IsEncrypted;
            AuthenticationMode = adapter.ConnectionSettings.AuthenticationMode;
            UseDisplayName = adapter.ConnectionSettings.UseDisplayName;
            LanguageCode = adapter.ConnectionSettings.LanguageCode;
            ConnectionTimeout = adapter.ConnectionSettings.ConnectionTimeout;
            CommandTimeout = adapter.ConnectionSettings.CommandTimeout;

            // The ODBC-only values are copied only for ODBC settings; otherwise those properties
            // keep whatever they held before.
            var odbcConnection = adapter.ConnectionSettings as HanaOdbcConnectionSettings;
            if (odbcConnection != null)
            {
                IsIncludeSystem = odbcConnection.IsIncludeSystem;
                TypeOfConnectionData = odbcConnection.TypeOfConnectionData;
                AdditionalConnectionProperties = odbcConnection.AdditionalConnectionProperties;
                AllowBimcPropertiesUsage = odbcConnection.AllowBimcPropertiesUsage;
            }
        }
    }
}
