/*
 * Pairs a user's signer identity with its display info for the offline cache. CreateSignerInfo
 * builds a new ModsTrustSignerInfo from the two on each call.
 */
namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class ModsTrustOfflineCacheUserInfo
	{
		private readonly ModsTrustUserSignerIdentity signerIdentity;
		private readonly ModsTrustSignerDisplayInfo displayInfo;

		public ModsTrustOfflineCacheUserInfo(ModsTrustUserSignerIdentity signerIdentity, ModsTrustSignerDisplayInfo displayInfo)
		{
			this.signerIdentity = signerIdentity;
			this.displayInfo = displayInfo;
		}

		public ModsTrustUserSignerIdentity SignerIdentity { get { return signerIdentity; } }
		public ModsTrustSignerDisplayInfo DisplayInfo { get { return displayInfo; } }

		public ModsTrustSignerInfo CreateSignerInfo()
		{
			return new ModsTrustSignerInfo(signerIdentity, displayInfo);
		}
	}
}
