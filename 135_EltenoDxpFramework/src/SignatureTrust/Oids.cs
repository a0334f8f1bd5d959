/*
 * Holds dotted object identifier strings as compile-time constants, for use when reading or
 * checking signed data and X.509 certificates.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal static class Oids
    {
        /// <summary>
        /// These three cover the signed-data content type and two signed attributes: the signing
        /// certificate reference and the signing time.
        /// </summary>
        public const string PkcsObjectIdentifiersData = "1.2.840.113549.1.7.1";
        public const string EssSigningCertificateV2 = "1.2.840.113549.1.9.16.2.47";
        public const string Pkcs9SigningTime = "1.2.840.113549.1.9.5";

        // From Microsoft/dotnet framework corefx System/Security/OidLookup.Oids.cs
        public const string KeyUsageOid = "2.5.29.15";
        /// <summary>
        /// The constants below identify certificate extensions and usages: key usage, enhanced key
        /// usage, code signing, authority information access, the online status protocol and
        /// revocation list distribution points.
        /// </summary>
        public const string EnhancedKeyUsageOid = "2.5.29.37";
        public const string CodeSigningOid = "1.3.6.1.5.5.7.3.3";
        public const string AuthorityInformationAccessOid = "1.3.6.1.5.5.7.1.1";
        public const string OnlineCertificateStatusProtocolOid = "1.3.6.1.5.5.7.48.1";
        public const string CrlDistributionPointsOid = "2.5.29.31";
    }
}
