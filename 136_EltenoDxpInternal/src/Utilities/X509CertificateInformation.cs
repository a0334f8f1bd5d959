using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Describes certificates and certificate chains in one line for the logs.
	/// </summary>
	internal static class X509CertificateInformation
	{
		/// <summary>
		/// Describes a certificate: names, issuer, serial number, validity and thumbprint.
		/// </summary>
		/// <param name="certificate">The certificate, or null.</param>
		/// <returns>The description, or "NULL" for no certificate.</returns>
		internal static string GetCertificateDebugInformation(this X509Certificate certificate)
		{
			if (certificate == null)
			{
				return "NULL";
			}

			var builder = new StringBuilder();
			if (certificate is X509Certificate2 cert2)
			{
				builder.Append("Friendly Name: ").Append(cert2.FriendlyName);
				builder.Append(", Name: ").Append(cert2.GetNameInfo(X509NameType.SimpleName, false));
				builder.Append(", SubjectName: ").Append(cert2.SubjectName.Name);
				builder.Append(", Issuer: ").Append(cert2.IssuerName.Name);
				builder.Append(", SerialNumber: ").Append(cert2.SerialNumber);
				builder.Append(", Has private key: ").Append(cert2.HasPrivateKey);
				builder.Append(", NotAfter: ").Append(cert2.NotAfter);
				builder.Append(", NotBefore: ").Append(cert2.NotBefore);
				builder.Append(", Thumbprint: ").Append(cert2.Thumbprint);
				builder.Append(", Version: ").Append(cert2.Version);
				builder.Append(", Signature algorithm: ").Append(cert2.SignatureAlgorithm.FriendlyName);
			}
			else
			{
				builder.Append("Name: ").Append(certificate.Subject);
				builder.Append(", Issuer: ").Append(certificate.Issuer);
				builder.Append(", Serial Number: ").Append(certificate.GetSerialNumberString());
				builder.Append(", Expiration: ").Append(certificate.GetExpirationDateString());
			}

			return builder.ToString();
		}

		/// <summary>
		/// Describes each element of a certificate chain with its status.
		/// </summary>
		/// <param name="chain">The chain, or null.</param>
		/// <returns>The description, or "NULL" for no chain.</returns>
		internal static string GetCertificateChainInformation(X509Chain chain)
		{
			if (chain == null)
			{
				return "NULL";
			}

			var builder = new StringBuilder();
			int index = 0;
			foreach (X509ChainElement element in chain.ChainElements)
			{
				builder.Append(" [").Append(index++).Append("] ").Append(GetCertificateDebugInformation(element.Certificate));
				foreach (X509ChainStatus status in element.ChainElementStatus)
				{
					builder.Append(", Status: ").Append(status.Status).Append(" (").Append(status.StatusInformation?.Trim()).Append(')');
				}
			}

			return builder.ToString();
		}
	}
}
