/*
 * Checks a signature and its certificate against the signed bytes.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal interface ISignatureVerifier
    {
	    CachedSignatureVerificationResult VerifySignatureAndCertificate(byte[] signatureBytes,
            byte[] signedBytes);
    }
}
