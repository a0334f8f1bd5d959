using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal static class ModsTrustSystemSecurityHelper
	{
		/// <summary>
		/// Adds a SigningCertificate to the signed attributes of a SignedMessage, using the SigningCertificateV2 - attribute (RFC 5035 - Update to RFC 2634).
		/// </summary>
		public static void AddCertAttribute(CryptographicAttributeObjectCollection signedAttributes, byte[] certificateBytes)
		{
			Oid attributeOid = new Oid("1.2.840.113549.1.9.16.2.47");
			byte[] attributeRawData = ModsTrustBouncyCastleHelper.CreateEssCertIDv2AttributeRawData(certificateBytes);
			Pkcs9AttributeObject attribute = new Pkcs9AttributeObject(attributeOid,attributeRawData);

			signedAttributes.Add(attribute);
		}
		
		public static void AddTimeStampAttribute(CryptographicAttributeObjectCollection signedAttributes)
		{
			// Local time is accepted here because Pkcs9SigningTime stores it as UTC. The verifier
			// requires this attribute.
			var signingTime = new Pkcs9SigningTime(DateTime.Now);
			signedAttributes.Add(signingTime);
		}
	}
}
