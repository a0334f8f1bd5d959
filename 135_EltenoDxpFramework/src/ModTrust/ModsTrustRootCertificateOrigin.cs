/*
 * Records where a root certificate entry came from. The server origin is null for certificates
 * fetched directly from the server, and holds the server recorded by the offline cache otherwise.
 * The flag is set by CreateDictionary for certificates listed among all trusted roots but not
 * among the certificate authority roots. GetName turns the origin into display text.
 */
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustRootCertificateOrigin
    {
        private readonly ModsTrustServerOrigin serverOrigin;

        private readonly bool isAdditionalRootCertificate;

        public ModsTrustRootCertificateOrigin(ModsTrustServerOrigin serverOrigin, bool isAdditionalRootCertificate)
        {
            this.serverOrigin = serverOrigin;
            this.isAdditionalRootCertificate = isAdditionalRootCertificate;
        }

        public ModsTrustServerOrigin ServerOrigin
        {
            get { return serverOrigin; }
        }

        public bool IsAdditionalRootCertificate
        {
            get { return isAdditionalRootCertificate; }
        }

        /// <summary>
        /// Gets a presentable name for the source of the certificate, which can be shown to
        /// end-users or in log files.
        /// </summary>
        public string GetName()
        {
            // A null origin selects the plain store name; otherwise the origin's server host is
            // formatted into the other resource string.
            if (serverOrigin == null)
            {
                return Resources.ModsTrustServerCertificateStore;
            }
            else
            {
                return string.Format(Resources.ModsTrustServerCertificateStoreOffline, serverOrigin.ServerHost);
            }
        }
    }
}
