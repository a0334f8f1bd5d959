/*
 * Registers a comma-separated "csv" export that writes Encoding.UTF8 instead of the writer's
 * default UTF-16. It differs from the plain comma variant only in identifier, description and
 * encoding.
 */
using System.Text;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
	[DoNotUseOutsideAssembly]
	internal class SpreadsheetCsvUtf8DataWriterFactory : DataWriterFactory<SpreadsheetDataWriter>
	{
		public SpreadsheetCsvUtf8DataWriterFactory()
			: base(DataWriterTypeIdentifiers.SpreadsheetDataCsvUtf8Writer, new SupportedFileExtension(Resources.FileTypeDescription_CsvFileUtf8, "csv"),
				  new[] { LicensedFeatures.ExportData })
		{}

		internal override SpreadsheetDataWriter CreateCore()
		{
			return new SpreadsheetDataWriter(Encoding.UTF8, ',');
		}
	}
}
