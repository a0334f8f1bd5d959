namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// Components implementing this type provide signature verification 
	/// for signed mod files.
	/// </summary>
	internal interface IModsTrustSignatureVerifier
	{
		/// <summary>
		/// Verifies that the passed <paramref name="signatureBytes"/> is a valid signature over the passed
		/// <paramref name="signedBytes"/>, together with its signing certificate.
		/// </summary>
		/// <param name="signatureBytes">The signature.</param>
		/// <param name="signedBytes">The signed content.</param>
		ModsTrustCachedSignatureVerificationResult VerifySignatureAndCertificate( byte[] signatureBytes, byte[] signedBytes );
	}
}
