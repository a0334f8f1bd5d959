/*
 * Pairs a signer with its cached verified signature; certificate properties read through to the
 * cached certificate, and ToBundle exports the details as JSON.
 */
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.ModTrust
{
    class ModsTrustVerifiedSignature
    {
        readonly ModsTrustSignerInfo signerInfo;
        readonly ModsTrustCachedVerifiedSignature cachedVerifiedSignature;

        public ModsTrustVerifiedSignature(
            ModsTrustSignerInfo signerInfo,
            ModsTrustCachedVerifiedSignature cachedVerifiedSignature)
        {
            this.signerInfo = signerInfo;
            this.cachedVerifiedSignature = cachedVerifiedSignature;
        }

        public ModsTrustCachedVerifiedCertificate VerifiedCertificate
        {
            get { return cachedVerifiedSignature.CachedVerifiedCertificate; }
        }

        public ModsTrustSignerInfo SignerInfo
        {
            get { return signerInfo; }
        }

        public ModsTrustSignerIdentity Identity
        {
            get { return signerInfo.SignerIdentity; }
        }

        public byte[] CertificateBytes
        {
            get { return VerifiedCertificate.CertificateBytes; }
        }

        public string Subject
        {
            get { return VerifiedCertificate.Subject; }
        }

        public JsonBundle ToBundle()
        {
            string verifiedFrom = VerifiedCertificate.RootCertificateStore.GetName();
            string certificateIssuer = VerifiedCertificate.Issuer;
            // The certificate subject is what the bundle reports as SignedBy.
            string dateSigned = VerifiedCertificate.Subject;
            var signingTime = cachedVerifiedSignature.SigningTime;

            // DateSigned is the short date and short time in the current culture, joined by a
            // space. VerifiedFrom is the root store's name.
            return new JsonBundle()
                .Add("SignedBy", dateSigned)
                .Add("DateSigned", signingTime.ToShortDateString() + " " + signingTime.ToShortTimeString())
                .Add("VerifiedFrom", verifiedFrom)
                .Add("CertificateIssuer", certificateIssuer);
        }
    }
}
