/*
 * Registers a comma-separated "csv" export, gated by the export-data license feature, that builds
 * SpreadsheetDataWriter with a comma between columns and the writer's default Encoding.Unicode.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Export
{
	internal class SpreadsheetCsvDataWriterFactory : DataWriterFactory<SpreadsheetDataWriter>
	{
		public SpreadsheetCsvDataWriterFactory()
			:base(DataWriterTypeIdentifiers.SpreadsheetDataCsvWriter, new SupportedFileExtension(Resources.FileTypeDescription_CsvFile, "csv"),
				  new[] { LicensedFeatures.ExportData})
		{}

		internal override SpreadsheetDataWriter CreateCore()
		{
			return new SpreadsheetDataWriter(',');
		}
	}
}
