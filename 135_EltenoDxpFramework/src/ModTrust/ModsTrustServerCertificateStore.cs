using System;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// A certificate store whose name and behaviour depend on the origin of its root certificate.
	/// </summary>
	internal sealed class ModsTrustServerCertificateStore : ModsTrustCertificateStore
	{
		private readonly ModsTrustRootCertificateOrigin rootCertificateOrigin;

		public ModsTrustServerCertificateStore(ModsTrustRootCertificateOrigin rootCertificateOrigin)
		{
			this.rootCertificateOrigin = rootCertificateOrigin;
		}

		public override string GetName()
		{
			return rootCertificateOrigin.GetName();
		}

		/// <param name="rootCertificateBytes">The DER-encoded root/CA certificate.</param>
		/// <param name="certificateBytes">The DER-encoded certificate.</param>
		public override ModsTrustUserCertificate GetUserCertificate(byte[] rootCertificateBytes, byte[] certificateBytes)
		{
			// Certificates chained to an additional root get no user certificate, so callers must
			// treat null as "no server owner lookup".
			if (rootCertificateOrigin.IsAdditionalRootCertificate)
			{
				return null;
			}
			// Both arrays are stored as base64; the signing certificate is the one looked up.
			return new ModsTrustUserCertificate(
				base64EncodedRootCertificate: Convert.ToBase64String(rootCertificateBytes),
				base64EncodedCertificate: Convert.ToBase64String(certificateBytes)
				);
		}
	}
}
