using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.ModTrust
{
  /// <summary>
  /// Pinned certificates are matched by serial number, not by thumbprint.
  /// </summary>
  interface IPinnedCertificateCollection
  {
    /// <summary>
    /// If there is a pinned certifcate matching the certificate, that pinned certificate is returned if the certificate can be considered trusted (if it has not been revoked, the
    /// certificate state matches the required state). True is returned if a matching certificate existed, false if not.
    /// <para />
    /// The certificate is matched using the serial number.
    /// </summary>
    bool TryGetPinnedVerificationResult(X509Certificate2 certificate, out SignatureTrust.CachedCertificateVerificationResult result);
  }
}
