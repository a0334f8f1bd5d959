
/*
 * A certificate store whose name comes from a resource string and that never resolves a user
 * certificate: GetUserCertificate always returns null.
 */
namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class WindowsCertificateStore : CertificateStore
	{
		public override string GetName()
		{
			return Framework.Properties.Resources.SignatureTrust_WindowsCertificateStore;
		}

		public override UserCertificate GetUserCertificate(byte[] rootCertificateBytes, byte[] certificateBytes)
		{
			return null;
		}
	}
}
