/*
 * Signs a mod package manifest with an X.509 certificate and returns the encoded CMS signature
 * paired with that manifest. Create wraps a certificate, and CreateSignature builds a detached
 * SignedCms over the manifest bytes, adding timestamp and certificate attributes to what gets
 * signed.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Framework.ApplicationModel;
using Oid = System.Security.Cryptography.Oid;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustPackageBuilderSigner : ModsTrustSigner
    {
        /// <summary>
        /// May be null; CreateSignature then returns null instead of signing.
        /// </summary>
        private readonly X509Certificate2 cert;

        private ModsTrustPackageBuilderSigner(X509Certificate2 cert)
        {
            this.cert = cert;
        }

        public static ModsTrustPackageBuilderSigner Create(X509Certificate2 cert)
        {
            return new ModsTrustPackageBuilderSigner(cert);
        }

        /// <summary>
        /// Creates a signature using a given certificate that is bound to that certificate.
        /// </summary>
        public override ITrustSignature CreateSignature(AsicManifest manifest)
        {
            if (cert == null)
            {
                return null;
            }

            byte[] manifestBytes = manifest.Bytes;

            var cmsSigner = new CmsSigner(cert);
            // Only the signer's own certificate is embedded in the signature; intermediate and
            // root certificates are left out.
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;

            CryptographicAttributeObjectCollection signedAttributes = cmsSigner.SignedAttributes;
            // Attributes added to this collection are signed along with the content, so the
            // timestamp and certificate attributes are covered by the signature.
            ModsTrustSystemSecurityHelper.AddTimeStampAttribute(signedAttributes);
            ModsTrustSystemSecurityHelper.AddCertAttribute(signedAttributes, cert.RawData);

            var subjectType = SubjectIdentifierType.Unknown;
            var contentInfo = new ContentInfo(new Oid("1.2.840.113549.1.7.1"), manifestBytes);
            // The last argument makes the signature detached: Encode leaves the manifest bytes
            // out, so checking the signature needs the same manifest, which is why it travels with
            // the bytes below.
            var signedCms = new SignedCms(subjectType, contentInfo, true);
            signedCms.ComputeSignature(cmsSigner);

            byte[] signature = signedCms.Encode();
            return new SignatureBytesTrustSignature(signature, manifest);
        }
    }
}
