namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Provides access to signature trust preference values. Intended to avoid direct preference dependency.
    /// Ideally, this should be merged with the <see cref="ModsTrustService"/> 
    /// </summary>
    internal interface IModsTrustPreferences
    {
        /// <summary>
        /// Display name of the acceptable required certificates.
        /// </summary>
        string[] SignerDisplayNameTemplates { get; }

        /// <summary>
        /// If true, a cryptographically valid, in-band signature is required to allow trust
        /// regardless of certificate status. If false, attempting to establish trust with
        /// a cryptographically invalid signature will succeed if the certificate is known
        /// and trusted otherwise, but result in false if no certificate is available to
        /// encapsulate an invalid signature.
        /// </summary>
        bool RequireValidSignatureToAllowTrust { get; }
    }
}
