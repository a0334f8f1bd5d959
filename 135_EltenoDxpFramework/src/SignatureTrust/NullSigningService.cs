using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// A signing service that never creates a signature.
    /// </summary>
    internal sealed class NullSigningService : SigningService
    {
        public override ITrustSignature? CreateSignature(AsicManifest manifest)
        {
            return null;
        }
    }
}
