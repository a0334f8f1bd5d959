using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Repeated calls return the same path; the file is created on first use only.
	/// </summary>
	[DataAccessApi]
	public interface ICertificateFileManager {

		/// <summary>
		/// Checks if the embeddedCertificateFile exists. If it doesn't, it creates it.
		/// Returns the absolute path to it.
		/// </summary>
		string GetOrCreateCertificateFile(EmbeddedCertificateFile embeddedCertificateFile);
	}
}
