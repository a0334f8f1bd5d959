namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Combines a <see cref="SignerIdentity"/> together with a <see cref="SignerDisplayInfo"/>.
	/// </summary>
	internal class SignerInfo
	{
		private readonly SignerIdentity signerIdentity;
		private readonly SignerDisplayInfo displayInfo;

		public SignerInfo(SignerIdentity signerIdentity, SignerDisplayInfo displayInfo)
		{
			this.signerIdentity = signerIdentity;
			this.displayInfo = displayInfo;
		}

		public SignerIdentity SignerIdentity => this.signerIdentity;

		public SignerDisplayInfo DisplayInfo => this.displayInfo;
	}
}
