using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Helpers for the signed attributes of CMS signatures and for distinguished names.
	/// </summary>
	internal static class SystemSecurityHelper
	{
		/// <summary>
		/// Adds the ESS signing certificate V2 attribute, which binds the signature to the signer
		/// certificate. The verifier requires this attribute.
		/// </summary>
		public static void AddCertAttribute(CryptographicAttributeObjectCollection signedAttributes, byte[] certificateBytes)
		{
			Oid attributeOid = new Oid("1.2.840.113549.1.9.16.2.47");
			byte[] attributeRawData = BouncyCastleHelper.CreateEssCertIDv2AttributeRawData(certificateBytes);
			signedAttributes.Add(new Pkcs9AttributeObject(attributeOid, attributeRawData));
		}

		/// <summary>
		/// Adds the signing time. Local time is accepted here because Pkcs9SigningTime stores it as
		/// UTC. The verifier requires this attribute.
		/// </summary>
		public static void AddTimeStampAttribute(CryptographicAttributeObjectCollection signedAttributes)
		{
			signedAttributes.Add(new Pkcs9SigningTime(DateTime.Now));
		}

		/// <summary>
		/// Finds the first relative distinguished name of the given type (matched by OID value or
		/// short name, e.g. "OU") in <paramref name="name"/>.
		/// </summary>
		public static bool TryGetRelativeDistinguishedName(X500DistinguishedName name, Oid oid, out string value)
		{
			string[] keys = { oid.Value, oid.FriendlyName, "OID." + oid.Value };
			foreach (string line in name.Decode(X500DistinguishedNameFlags.UseNewLines | X500DistinguishedNameFlags.DoNotUseQuotes)
				.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = line.IndexOf('=');
				if (index <= 0)
					continue;

				string key = line.Substring(0, index).Trim();
				foreach (string candidate in keys)
				{
					if (!string.IsNullOrEmpty(candidate) && string.Equals(key, candidate, StringComparison.OrdinalIgnoreCase))
					{
						value = line.Substring(index + 1).Trim();
						return true;
					}
				}
			}

			value = null;
			return false;
		}
	}
}
