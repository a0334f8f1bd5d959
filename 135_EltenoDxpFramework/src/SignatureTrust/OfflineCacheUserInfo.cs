/*
 * Pairs a user's signer identity with its display info for the offline cache, and can turn the
 * pair into a SignerInfo.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Implements a representation of user info for mods trust offline cache.
    /// </summary>
    internal sealed class OfflineCacheUserInfo
    {
        public OfflineCacheUserInfo(UserSignerIdentity signerIdentity, SignerDisplayInfo displayInfo)
        {
            this.signerIdentity = signerIdentity;
            this.displayInfo = displayInfo;
        }

        public UserSignerIdentity SignerIdentity
        {
            get { return this.signerIdentity; }
        }

        public SignerDisplayInfo DisplayInfo
        {
            get { return this.displayInfo; }
        }

        /// <summary>
        /// Returns a new SignerInfo on each call, built from the two values stored at construction.
        /// </summary>
        public SignerInfo CreateSignerInfo()
        {
            return new SignerInfo(this.signerIdentity, this.displayInfo);
        }

        readonly UserSignerIdentity signerIdentity;
        readonly SignerDisplayInfo displayInfo;
    }
}
