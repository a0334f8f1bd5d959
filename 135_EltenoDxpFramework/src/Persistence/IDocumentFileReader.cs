/*
 * Reader for one document type: it rates and opens file handles, lists extensions, and reports
 * licensing and web client availability.
 */
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
	interface IDocumentFileReader
	{
		IDocumentFile Open(IFileHandle fileHandle);

		int GetFileFormatMatch(IFileHandle fileHandle);

		SupportedFileExtension[] SupportedFileExtensions();

		DocumentTypes DocumentType { get; }

		bool IsLicensed(LicenseManager licenseManager);
		
		
		bool IsAvailableInWebClient();
	}
}
