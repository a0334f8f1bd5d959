/*
 * Builds the MDrmSap.2 connection string and a log label for a connection to a single application
 * server, given by address, client and optional system number. The base class supplies the
 * language, SNC partner name, SNC library path and authentication settings, which fill the
 * optional parts.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo {
    using System.Data.Common;
    using System.Globalization;
    using System.Text;
    using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

    internal class ApplicationServerConnectionSettings : ConnectionSettings
    {
        internal ApplicationServerConnectionSettings(
            string serverAddress,
            string client,
            string systemNumber,
            string language,
            string sncPartnerName,
            string sncLibPath,
            AuthenticationSettings authenticationSettings)
            : base(
                language,
                sncPartnerName,
                sncLibPath,
                authenticationSettings)
        {
            this.ServerAddress = serverAddress;
            this.Client = client;
            this.SystemNumber = systemNumber;
        }

        private string ServerAddress { get; set; }

        private string Client { get; set; }

        private string SystemNumber { get; set; }

        internal override string BuildConnectionString()
        {
            const int PromptValue = 4;

            // With integrated security the user name and password are left out entirely; otherwise
            // they are inserted quoted where needed.
            string userAuthString = UserAuthenticationSettings.IntegratedSecurity
                ? @"Integrated Security=SSPI;"
                : BuildUserPasswordString(
                    UserAuthenticationSettings.UserId,
                    UserAuthenticationSettings.Password);

            // Client and ServerAddress are inserted as given. Each optional part becomes
            // "KEY=value;" or is left out when it is null or whitespace, and the SNC library ({7})
            // comes first inside the quoted Extended Properties. For example, client "100", server
            // "host1" and language "EN" give Extended
            // Properties="CONNECTION_TYPE=0;SFC_CLIENT=100;SFC_HOSTNAME=host1;SFC_LANGUAGE=EN;".
            return string.Format(
                CultureInfo.InvariantCulture,
                @"Provider=MDrmSap.2;{0}Persist Security Info=True;Impersonation Level=Anonymous;Mode=Read;Protection Level=None;Extended Properties=""{7}CONNECTION_TYPE=0;SFC_CLIENT={1};SFC_HOSTNAME={2};{3}{4}{5}"";Prompt={6};",
                userAuthString,
                this.Client,
                this.ServerAddress,
                string.IsNullOrWhiteSpace(this.Language) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_LANGUAGE={0};", this.Language),
                string.IsNullOrWhiteSpace(this.SystemNumber) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_SYS_NUMBER={0};", this.SystemNumber),
                string.IsNullOrWhiteSpace(this.SncPartnerName) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_SNCPARTNERNAME={0};", this.SncPartnerName),
                PromptValue,
                string.IsNullOrWhiteSpace(this.SncLibPath) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_SNCLIB={0};", this.SncLibPath));
        }

        /// <summary>
        /// DbConnectionStringBuilder.AppendKeyValuePair quotes a value that contains separators or
        /// quotes. Each pair ends with ';' so the result can sit directly before "Persist Security
        /// Info".
        /// </summary>
        private static string BuildUserPasswordString(string userId, string password)
        {
            var builder = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(builder, @"User ID", userId);
            builder.Append(';');
            DbConnectionStringBuilder.AppendKeyValuePair(builder, @"Password", password);
            builder.Append(';');
            return builder.ToString();
        }

        /// <summary>
        /// The label never contains the user name or password. For example, password login to
        /// "host1" gives: server "host1" with user/password.
        /// </summary>
        internal override string BuildLogIdentification()
        {
            string authString = UserAuthenticationSettings.IntegratedSecurity
                ? @"SSO" + (string.IsNullOrWhiteSpace(this.SncLibPath) ? string.Empty : @" SFC_SNCLIB=" + this.SncLibPath)
                : @"user/password";
            return string.Format(
                CultureInfo.InvariantCulture,
                "server \"{0}\" with {1}",
                this.ServerAddress,
                authString);
        }
    }
}
