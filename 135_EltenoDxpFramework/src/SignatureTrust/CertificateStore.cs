namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Where the root of a verified certificate was found.
	/// </summary>
	internal abstract class CertificateStore
	{
		/// <summary>
		/// The display name of the store.
		/// </summary>
		public abstract string GetName();

		/// <summary>
		/// The user certificate to look the signer up by on the server, or null when the store
		/// does not issue user certificates.
		/// </summary>
		public abstract UserCertificate? GetUserCertificate(byte[] rootCertificateBytes, byte[] certificateBytes);
	}
}
