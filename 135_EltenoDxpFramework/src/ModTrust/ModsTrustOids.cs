/*
 * Dotted-decimal object identifiers from the PKCS, X.509 and PKIX standards, named for the content
 * type, signed attributes, certificate extensions and access methods used in signature and
 * certificate checking.
 */
namespace Elteno.Dxp.Framework.ModTrust
{
	internal static class ModsTrustOids
	{
		public const string PkcsObjectIdentifiersData = "1.2.840.113549.1.7.1";

		public const string EssSigningCertificateV2 = "1.2.840.113549.1.9.16.2.47";

		public const string Pkcs9SigningTime = "1.2.840.113549.1.9.5";

		public const string KeyUsageOid = "2.5.29.15";

		public const string EnhancedKeyUsageOid = "2.5.29.37";

		public const string CodeSigningOid = "1.3.6.1.5.5.7.3.3";

		public const string AuthorityInformationAccessOid = "1.3.6.1.5.5.7.1.1";

		public const string OnlineCertificateStatusProtocolOid = "1.3.6.1.5.5.7.48.1";

		public const string CrlDistributionPointsOid = "2.5.29.31";
	}
}
