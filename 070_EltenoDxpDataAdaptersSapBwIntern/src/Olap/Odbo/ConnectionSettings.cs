/*
 * Holds the values shared by both connection kinds (language, SNC partner name, SNC library path
 * and authentication settings), each set once in the constructor. It declares the two builders
 * every subclass provides: the provider connection string and a short label for log messages.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo
{
    using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

    internal abstract class ConnectionSettings
    {
        protected ConnectionSettings(
            string language,
            string sncPartnerName,
            string sncLibPath,
            AuthenticationSettings authenticationSettings)
        {
            this.Language = language;
            this.SncPartnerName = sncPartnerName;
            this.SncLibPath = sncLibPath;
            this.UserAuthenticationSettings = authenticationSettings;
        }

        protected string Language { get; private set; }

        protected string SncPartnerName { get; private set; }

        protected string SncLibPath { get; private set; }
        
        protected AuthenticationSettings UserAuthenticationSettings { get; private set; }

        internal abstract string BuildConnectionString();

        internal abstract string BuildLogIdentification();
    }
}
