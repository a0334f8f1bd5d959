using System;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Represents a <see cref="SignerInfo"/> that has had its CMS signature verified.
	/// </summary>
	/// <since>10.1</since>
	internal class VerifiedSignature
	{
		private readonly SignerInfo signerInfo;
		private readonly CachedVerifiedSignature cachedVerifiedSignature;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public VerifiedSignature(SignerInfo signerInfo, CachedVerifiedSignature cachedVerifiedSignature)
		{
			this.signerInfo = signerInfo;
			this.cachedVerifiedSignature = cachedVerifiedSignature;
		}

		/// <summary>
		/// The verified certificate.
		/// </summary>
		public CachedVerifiedCertificate VerifiedCertificate => this.cachedVerifiedSignature.CachedVerifiedCertificate;

		/// <summary>
		/// The underlying signer info.
		/// </summary>
		public SignerInfo SignerInfo => this.signerInfo;

		/// <summary>
		/// The identity of the signer.
		/// </summary>
		public SignerIdentity Identity => this.signerInfo.SignerIdentity;

		/// <summary>
		/// Gets the ASN.1 encoded byte representation of the certificate.
		/// </summary>
		public byte[] CertificateBytes => this.VerifiedCertificate.CertificateBytes;

		/// <summary>
		/// The subject distinguished name from the author certificate.
		/// </summary>
		public string Subject => this.VerifiedCertificate.Subject;

		/// <summary>
		/// The signing time of the author signature.
		/// </summary>
		public DateTime SigningTime => this.cachedVerifiedSignature.SigningTime;

		/// <summary>
		/// The signature as JSON for the trust views: the signer, the certificate subject and the
		/// signing time.
		/// </summary>
		public Elteno.Dxp.Json.JsonBundle ToBundle()
		{
			return new Elteno.Dxp.Json.JsonBundle()
				.Add("signer", this.Identity?.ToBundle())
				.Add("subject", this.Subject)
				.Add("signingTime", this.SigningTime);
		}
	}
}
