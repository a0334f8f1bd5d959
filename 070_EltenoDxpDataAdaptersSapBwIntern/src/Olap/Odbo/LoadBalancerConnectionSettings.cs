/*
 * Builds the MDrmSap.2 connection string and a log label for a load balanced connection, addressed
 * by message server host and group instead of a single server. Unlike the application server
 * variant, it quotes the credentials itself through QuoteValue and can add a system id.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo
{
    using System.Globalization;
    using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

    internal class LoadBalancerConnectionSettings : ConnectionSettings
    {
        internal LoadBalancerConnectionSettings(
            string hostAddress,
            string group,
            string messageServer,
            string client,
            string systemId,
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
            this.HostAddress = hostAddress;
            this.Group = group;
            this.MessageServer = messageServer;
            this.Client = client;
            this.SystemId = systemId;
        }

        public string HostAddress { get; private set; }

        public string Group { get; private set; }

        public string MessageServer { get; private set; }

        public string Client { get; private set; }

        public string SystemId { get; private set; }

        internal override string BuildConnectionString()
        {
            const int PromptValue = 4;

            // Integrated security drops the user name and password; otherwise both pass through
            // QuoteValue.
            string userAuthString = UserAuthenticationSettings.IntegratedSecurity
                ? @"Integrated Security=SSPI;"
                : string.Format(
                    CultureInfo.InvariantCulture,
                    @"User ID={0};Password={1};",
                    QuoteValue(UserAuthenticationSettings.UserId),
                    QuoteValue(UserAuthenticationSettings.Password));

            // Client, HostAddress and Group ({1}-{3}) are inserted as given. Language, system id
            // and SNC partner are each added only when not null or whitespace, and the SNC library
            // ({8}) goes first inside Extended Properties. For example, client "100", host "ms1",
            // group "GRP" and system id "BW1" give
            // "CONNECTION_TYPE=0;SFC_CLIENT=100;SFC_MSHOSTNAME=ms1;SFC_GROUP_SERVER=GRP;SFC_SYS_ID=BW1;".
            return string.Format(
                CultureInfo.InvariantCulture,
                @"Provider=MDrmSap.2;{0}Persist Security Info=True;Impersonation Level=Anonymous;Mode=Read;Protection Level=None;Extended Properties=""{8}CONNECTION_TYPE=0;SFC_CLIENT={1};SFC_MSHOSTNAME={2};SFC_GROUP_SERVER={3};{4}{5}{6}"";Prompt={7};",
                userAuthString,
                this.Client,
                this.HostAddress,
                this.Group,
                string.IsNullOrWhiteSpace(this.Language) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_LANGUAGE={0};", this.Language),
                string.IsNullOrWhiteSpace(this.SystemId) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_SYS_ID={0};", this.SystemId),
                string.IsNullOrWhiteSpace(this.SncPartnerName) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_SNCPARTNERNAME={0};", this.SncPartnerName),
                PromptValue,
                string.IsNullOrWhiteSpace(this.SncLibPath) ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"SFC_SNCLIB={0};", this.SncLibPath));
        }

        /// <summary>
        /// A null or empty value is returned unchanged, and so is a value with no ';', single quote
        /// or double quote and no surrounding whitespace. Any other value is wrapped in double
        /// quotes with inner double quotes doubled: a;b becomes "a;b", and ab"c becomes "ab""c".
        /// </summary>
        private static string QuoteValue(string value)
        {
            if (string.IsNullOrEmpty(value)
                || (value.IndexOfAny(new[] { ';', '\'', '"' }) < 0 && value.Trim() == value))
            {
                return value;
            }

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        internal override string BuildLogIdentification()
        {
            string authString = UserAuthenticationSettings.IntegratedSecurity
                ? @"SSO" + (string.IsNullOrWhiteSpace(this.SncLibPath) ? string.Empty : @" SFC_SNCLIB=" + this.SncLibPath)
                : @"user/password";
            // The label omits credentials. For example: load balanced ms1[GRP] with SSO.
            return string.Format(
                CultureInfo.InvariantCulture,
                "load balanced {0}[{1}] with {2}",
                this.HostAddress,
                this.Group,
                authString);
        }
    }
}
