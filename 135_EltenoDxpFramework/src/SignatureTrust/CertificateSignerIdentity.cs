/*
 * Identifies a signer by its certificate text alone. It serialises to a JSON bundle with a flag
 * that marks it as a certificate identity, sends visitors down the certificate branch, and
 * compares equal only to another instance with exactly the same text.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// A signer known only by its certificate, kept as base64 DER text.
	/// </summary>
	internal sealed class CertificateSignerIdentity : SignerIdentity
	{
		private readonly string encodedCertificate;

		public CertificateSignerIdentity(string base64EncodedCertificate)
		{
			this.encodedCertificate = base64EncodedCertificate;
		}

		public string EncodedCertificate => this.encodedCertificate;

		internal override bool IsCertificateIdentity => true;

		public override JsonBundle ToBundle()
		{
			return new JsonBundle()
			{
				[nameof(IsCertificateIdentity)] = true,
				[nameof(EncodedCertificate)] = this.encodedCertificate
			};
		}

		public override void Visit(Action<UserSignerIdentity> userIdentityAction, Action<CertificateSignerIdentity> certificateIdentityAction)
		{
			certificateIdentityAction(this);
		}

		public override bool Equals(object obj)
		{
			var other = obj as CertificateSignerIdentity;
			// Ordinal comparison of the text: the same certificate written with different base64
			// text, such as other line breaks, counts as a different signer.
			return other != null && this.encodedCertificate.EqualsOrdinal(other.encodedCertificate);
		}

		public override int GetHashCode()
		{
			// Uses the same ordinal text as Equals, so equal identities hash alike.
			return this.encodedCertificate.GetHashCodeOrdinal();
		}
	}
}
