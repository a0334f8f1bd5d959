namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Creates signatures over ASiC manifests.
	/// </summary>
	internal abstract class SigningService
	{
		/// <summary>
		/// Signs the manifest, or returns null when no signature can be made.
		/// </summary>
		public abstract ITrustSignature? CreateSignature(AsicManifest manifest);
	}
}
