/*
 * Value type for one root certificate held as base64 text. Equality uses the string == operator,
 * which is ordinal, and the hash uses the ordinal string hash. This lets it act as a dictionary
 * key, where the same text always means the same certificate.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.SignatureTrust
{

    internal sealed class ServerRootCertificate
    {
        private readonly string base64encodedCertificate;

        public ServerRootCertificate(string base64encodedCertificate)
        {
            this.base64encodedCertificate = base64encodedCertificate;
        }

        public string Base64EncodedCertificate => base64encodedCertificate;

        public override bool Equals(object obj)
        {
            if (!(obj is ServerRootCertificate otherRootCertificate))
            {
                return false;
            }

            return base64encodedCertificate == otherRootCertificate.base64encodedCertificate;
        }

        public override int GetHashCode()
        {
            return base64encodedCertificate.GetHashCodeOrdinal();
        }
    }
}
