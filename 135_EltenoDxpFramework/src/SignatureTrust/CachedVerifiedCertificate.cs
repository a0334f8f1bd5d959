using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// A certificate that has been verified up to a root in <see cref="Store"/>. Equal when the
	/// certificate and root bytes are equal.
	/// </summary>
	internal sealed class CachedVerifiedCertificate
	{
		private readonly byte[] rootCertificateBytes;
		private readonly byte[] certificateBytes;
		private readonly CertificateStore store;
		private readonly string subject;

		public CachedVerifiedCertificate(byte[] rootCertificateBytes, byte[] certificateBytes, CertificateStore store, DateTime? revocationDate = null, bool isPinned = false)
		{
			this.rootCertificateBytes = rootCertificateBytes;
			this.certificateBytes = certificateBytes;
			this.store = store;
			RevocationDate = revocationDate;
			IsPinned = isPinned;
			using (var certificate = new X509Certificate2(certificateBytes))
			{
				this.subject = certificate.Subject;
			}
		}

		public byte[] CertificateBytes => this.certificateBytes;

		public byte[] RootCertificateBytes => this.rootCertificateBytes;

		public CertificateStore Store => this.store;

		/// <summary>
		/// The subject distinguished name of the certificate.
		/// </summary>
		public string Subject => this.subject;

		/// <summary>
		/// The time the certificate was revoked, in UTC, or null if it is not revoked.
		/// </summary>
		public DateTime? RevocationDate { get; }

		/// <summary>
		/// True for a certificate pinned in the application.
		/// </summary>
		public bool IsPinned { get; }

		public UserCertificate? GetUserCertificate()
		{
			return this.store.GetUserCertificate(this.rootCertificateBytes, this.certificateBytes);
		}

		/// <summary>
		/// The signer info of a signer known only by this certificate.
		/// </summary>
		public SignerInfo CreateCertificateSignerIdentityInfo()
		{
			var identity = new CertificateSignerIdentity(Convert.ToBase64String(this.certificateBytes));
			return new SignerInfo(identity, SignerDisplayInfo.CreateForCertificateIdentity(this.certificateBytes));
		}

		public override bool Equals(object obj)
		{
			var other = obj as CachedVerifiedCertificate;
			return other != null
				&& this.certificateBytes.SequenceEqual(other.certificateBytes)
				&& this.rootCertificateBytes.SequenceEqual(other.rootCertificateBytes);
		}

		public override int GetHashCode()
		{
			return this.certificateBytes.Aggregate(17, (hash, b) => hash * 31 + b);
		}
	}
}
