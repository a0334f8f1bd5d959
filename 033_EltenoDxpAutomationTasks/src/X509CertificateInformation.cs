using System.Security.Cryptography.X509Certificates;

namespace Elteno.Dxp.Automation.Tasks
{
	/// <summary>
	/// Names a certificate by its store and serial number, as the SMTP settings configure it, and
	/// finds it in that store.
	/// </summary>
	internal sealed class X509CertificateInformation
	{
		private readonly StoreName storeName;
		private readonly StoreLocation storeLocation;
		private readonly string serialNumber;

		/// <summary>
		/// Creates the information for the certificate with the given serial number in the given store.
		/// </summary>
		public X509CertificateInformation(StoreName storeName, StoreLocation storeLocation, string serialNumber)
		{
			this.storeName = storeName;
			this.storeLocation = storeLocation;
			this.serialNumber = serialNumber;
		}

		/// <summary>
		/// Returns the first certificate in the store with the serial number, or null when the
		/// store holds none.
		/// </summary>
		public X509Certificate2 GetCertificate()
		{
			using (var store = new X509Store(storeName, storeLocation))
			{
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);
				return found.Count > 0 ? found[0] : null;
			}
		}
	}
}
