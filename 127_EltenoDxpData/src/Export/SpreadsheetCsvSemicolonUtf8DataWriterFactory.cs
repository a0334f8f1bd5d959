/*
 * Registers the UTF-8 variant of the semicolon-separated "csv" export, under its own identifier
 * and description and gated by the export-data license feature. SpreadsheetDataWriter receives
 * Encoding.UTF8 and ';' instead of its UTF-16 default.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
	[DoNotUseOutsideAssembly]
	internal class SpreadsheetCsvSemicolonUtf8DataWriterFactory : DataWriterFactory<SpreadsheetDataWriter>
	{
		public SpreadsheetCsvSemicolonUtf8DataWriterFactory()
			: base(DataWriterTypeIdentifiers.SpreadsheetDataSemicolonUtf8Writer, new SupportedFileExtension(Resources.FileTypeDescription_CsvSemicolonFileUtf8, "csv"), new ILicensedFeature[] { LicensedFeatures.ExportData })
		{}

		internal override SpreadsheetDataWriter CreateCore()
		{
			return new SpreadsheetDataWriter(System.Text.Encoding.UTF8,';');
		}
	}
}
