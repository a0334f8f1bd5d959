/*
 * Carries the outcome of one signature check: a verified signature, an error, or neither, which
 * means the mod is unsigned.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Framework.ModTrust
{
    internal sealed class ModsTrustSignatureVerificationResult
    {
        private readonly ModsTrustVerifiedSignature verifiedSignature;
        private readonly ModsTrustSignatureVerificationError error;

        public ModsTrustSignatureVerificationResult(ModsTrustVerifiedSignature verifiedSignature, ModsTrustSignatureVerificationError error)
        {
            this.verifiedSignature = verifiedSignature;
            this.error = error;
        }

        public ModsTrustVerifiedSignature VerifiedSignature
        {
            get { return verifiedSignature; }
        }

        public ModsTrustSignatureVerificationError Error
        {
            get { return error; }
        }

        /// <summary>
        /// A verified signature wins even if an error is also set. With neither present, the status
        /// is Unsigned.
        /// </summary>
        public SignatureStatus SignatureStatus
        {
            get
            {
                if (VerifiedSignature != null)
                    return SignatureStatus.Signed;
                else if (Error != null)
                    return SignatureStatus.Invalid;

                return SignatureStatus.Unsigned;
            }
        }

        /// <summary>
        /// Agrees with SignatureStatus: true exactly when the status is Unsigned.
        /// </summary>
        public bool IsUnsigned
        {
            get { return VerifiedSignature == null && Error == null; }
        }

        internal static ModsTrustSignatureVerificationResult CreateError(string errorMessage, X509Certificate2 errorCertificate, DateTime signingTime, ModsTrustSignatureVerificationError.Severity severity)
        {
            return new ModsTrustSignatureVerificationResult(null, new ModsTrustSignatureVerificationError(errorMessage, errorCertificate, signingTime, severity));
        }

        /// <summary>
        /// The result with neither part set is how an unsigned mod is represented.
        /// </summary>
        public static ModsTrustSignatureVerificationResult CreateUnsigned()
        {
            return new ModsTrustSignatureVerificationResult(null, null);
        }

        public static ModsTrustSignatureVerificationResult CreateError(string error, ModsTrustSignatureVerificationError.Severity severity)
        {
            return new ModsTrustSignatureVerificationResult(null, new ModsTrustSignatureVerificationError(error, severity));
        }
    }
}
