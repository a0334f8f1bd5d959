/*
 * Holds the fixed options for a database connection: data source, authentication mode, encryption,
 * display-name use, language code and two optional timeouts. Each subclass turns these options,
 * together with supplied credentials and client information, into a connection string through
 * BuildConnectionString.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Hana {
    internal abstract class HanaConnectionSettings {

        internal abstract string BuildConnectionString(AdapterCredentialsValue credentials,
            IClientInformationService productInformation);

        /// <summary>
        /// Chains to the full constructor with a blank data source and language code,
        /// user-name/password authentication, encryption and display names off, and both timeouts
        /// null.
        /// </summary>
        protected HanaConnectionSettings()
            : this(
                string.Empty, HanaAuthenticationType.UserNamePasswordAuthentication, false, false,
                string.Empty, null, null) {
        }

        protected HanaConnectionSettings(string dataSource, HanaAuthenticationType authenticationMode,
            bool encryptedConnection, bool useDisplayName, string languageCode, int? connectionTimeout,
            int? commandTimeout) {
            DataSource = dataSource;
            AuthenticationMode = authenticationMode;
            IsEncrypted = encryptedConnection;
            UseDisplayName = useDisplayName;
            LanguageCode = languageCode;
            ConnectionTimeout = connectionTimeout;
            CommandTimeout = commandTimeout;

        }

        internal string DataSource { get; }

        internal bool IsEncrypted { get; }

        internal bool UseDisplayName { get; }

        internal string LanguageCode { get; }

        internal int? ConnectionTimeout { get; }

        internal int? CommandTimeout { get; }

        internal HanaAuthenticationType AuthenticationMode { get; }
    }
}
