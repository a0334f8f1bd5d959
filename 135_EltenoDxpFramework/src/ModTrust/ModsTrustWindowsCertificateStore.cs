/*
 * Certificate store reported under a localized Windows store name; for any pair of certificate
 * bytes it returns null instead of a user certificate.
 */
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.ModTrust
{
    sealed class ModsTrustWindowsCertificateStore : ModsTrustCertificateStore
    {
        public override string GetName()
        {
            return Resources.ModsTrustWindowsCertificateStore;
        }

        public override ModsTrustUserCertificate GetUserCertificate(
            byte[] rootCertificateBytes,
            byte[] certificateBytes)
        {
            return null;
        }
    }
}
