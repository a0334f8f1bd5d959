using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// ASN.1 work on the ESS signing certificate V2 attribute (RFC 5035), through BouncyCastle.
	/// </summary>
	internal static class BouncyCastleHelper
	{
		/// <summary>
		/// Encodes a SigningCertificateV2 value holding the SHA-256 hash of the certificate.
		/// </summary>
		public static byte[] CreateEssCertIDv2AttributeRawData(byte[] certificateBytes)
		{
			var algorithm = new AlgorithmIdentifier(NistObjectIdentifiers.IdSha256);
			byte[] hash = DigestUtilities.CalculateDigest(NistObjectIdentifiers.IdSha256, certificateBytes);
			var signingCertificate = new SigningCertificateV2(new[] { new EssCertIDv2(algorithm, hash) });
			return signingCertificate.GetDerEncoded();
		}

		/// <summary>
		/// True when the first ESSCertIDv2 of the attribute value (the one that names the signer)
		/// holds the hash of <paramref name="certificateBytes"/>. A malformed value gives false.
		/// </summary>
		public static bool VerifyEssCertIDv2Attribute(byte[] certificateBytes, byte[] attributeRawData)
		{
			try
			{
				var signingCertificate = SigningCertificateV2.GetInstance(Asn1Object.FromByteArray(attributeRawData));
				EssCertIDv2[] certs = signingCertificate.GetCerts();
				if (certs == null || certs.Length == 0)
					return false;

				EssCertIDv2 signerCertId = certs[0];
				// The hash algorithm defaults to SHA-256 when it is absent.
				DerObjectIdentifier algorithm = signerCertId.HashAlgorithm?.Algorithm ?? NistObjectIdentifiers.IdSha256;
				byte[] expected = signerCertId.GetCertHash();
				byte[] actual = DigestUtilities.CalculateDigest(algorithm, certificateBytes);
				return expected != null && expected.SequenceEqual(actual);
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}
}
