/*
 * Registers a semicolon-separated export that shares the "csv" extension with the comma variant,
 * so only its identifier and description tell them apart. The writer puts ';' between columns and
 * keeps the default Encoding.Unicode.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
	[DoNotUseOutsideAssembly]
	internal class SpreadsheetCsvSemicolonDataWriterFactory : DataWriterFactory<SpreadsheetDataWriter>
	{
		public SpreadsheetCsvSemicolonDataWriterFactory()
			: base( DataWriterTypeIdentifiers.SpreadsheetDataSemicolonWriter, new SupportedFileExtension(Resources.FileTypeDescription_CsvSemicolonFile, "csv"), new ILicensedFeature[] { LicensedFeatures.ExportData})
		{}

		internal override SpreadsheetDataWriter CreateCore()
		{
			return new SpreadsheetDataWriter(';');
		}
	}
}
