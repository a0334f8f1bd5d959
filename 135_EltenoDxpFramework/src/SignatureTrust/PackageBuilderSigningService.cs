/*
 * Signs an ASiC manifest with a given X.509 certificate and produces a detached CMS signature. The
 * signed attributes get a timestamp and the certificate bytes added. The encoded signature is
 * returned together with the manifest, because a detached signature does not contain the content
 * it signs.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// A signing service that signs package manifests with a supplied certificate.
    /// </summary>
    internal sealed class PackageBuilderSigningService : SigningService
    {
        public static PackageBuilderSigningService Create(X509Certificate2 cert)
        {
            return new PackageBuilderSigningService(cert);
        }

        public override ITrustSignature? CreateSignature(AsicManifest manifest)
        {
            // With no certificate, this returns no signature, just as NullSigningService does.
            if (cert == null)
            {
                return null;
            }

            byte[] manifestBytes = manifest.Bytes;
            CmsSigner signer = new CmsSigner(this.cert);
            // Only the signing certificate is embedded, not its chain, so a verifier must already
            // hold the intermediate and root certificates.
            signer.IncludeOption = X509IncludeOption.EndCertOnly;
            CryptographicAttributeObjectCollection attributes = signer.SignedAttributes;

            // Both helpers add to the SignedAttributes collection of this signer, so the additions
            // are covered by the signature.
            SystemSecurityHelper.AddTimeStampAttribute(attributes);
            SystemSecurityHelper.AddCertAttribute(attributes, cert.RawData);

            // This OID is the PKCS #7 "data" content type, meaning the manifest bytes are signed
            // as raw data.
            ContentInfo contentInfo = new ContentInfo(new Oid("1.2.840.113549.1.7.1"), manifestBytes);
            // Detached mode keeps the manifest bytes out of the encoded signature, which is why
            // the manifest is passed to SignatureBytesTrustSignature alongside it.
            SignedCms signedCms = new SignedCms(SubjectIdentifierType.Unknown, contentInfo, /*detached*/ true);

            signedCms.ComputeSignature(signer);
            byte[] packageSignatureBytes = signedCms.Encode();

            return new SignatureBytesTrustSignature(packageSignatureBytes, manifest);
        }

        PackageBuilderSigningService(X509Certificate2 cert)
        {
            this.cert = cert;
        }

        readonly X509Certificate2 cert;
    }
}
