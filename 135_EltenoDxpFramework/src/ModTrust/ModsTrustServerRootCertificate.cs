/*
 * Wraps one base64-encoded root certificate string as an immutable value. Two instances are equal
 * only when their strings match exactly, and the hash comes from the same string, so duplicate
 * certificates collapse in sets and dictionary keys.
 */
namespace Elteno.Dxp.Framework.ModTrust
{
	/// <summary>
	/// Encapsulates one server certificate.
	/// </summary>
	internal sealed class ModsTrustServerRootCertificate
	{
		private readonly string base64encodedCertificate;

		public ModsTrustServerRootCertificate(string base64encodedCertificate)
		{
			this.base64encodedCertificate = base64encodedCertificate;
		}

		public string Base64EncodedCertificate
		{
			get => base64encodedCertificate;
		}

		public override bool Equals(object obj)
		{
			var otherCert = obj as ModsTrustServerRootCertificate;
			if (otherCert == null)
			{
				return false;
			}
			return this.base64encodedCertificate == otherCert.base64encodedCertificate;
		}

		public override int GetHashCode()
		{
			return base64encodedCertificate.GetHashCode();
		}
	}
}
