/*
 * Pairs a signer identity with its display info so callers can pass both together; both are stored
 * as given, and the class does no checks or lookups of its own.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// Combines a ModsTrustSignerIdentity together with ModsTrustSignerDisplayInfo.
	/// </summary>
	internal class ModsTrustSignerInfo
	{
		private readonly ModsTrustSignerIdentity signerIdentity;
		private readonly ModsTrustSignerDisplayInfo displayInfo;

		public ModsTrustSignerInfo(ModsTrustSignerIdentity signerIdentity, ModsTrustSignerDisplayInfo displayInfo)
		{
			this.signerIdentity = signerIdentity;
			this.displayInfo = displayInfo;
		}

		public ModsTrustSignerIdentity SignerIdentity
		{
			get { return this.signerIdentity; }
		}

		public ModsTrustSignerDisplayInfo DisplayInfo
		{
			get { return this.displayInfo; }
		}
	}
}
