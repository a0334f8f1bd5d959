/*
 * Registers the tab-separated "txt" export, which uses the parameterless SpreadsheetDataWriter and
 * so its defaults: a tab between columns, UTF-16 via Encoding.Unicode, and CRLF before each row.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
	[DoNotUseOutsideAssembly]
	internal class SpreadsheetDataWriterFactory : DataWriterFactory<SpreadsheetDataWriter>
	{
		public SpreadsheetDataWriterFactory()
			: base(DataWriterTypeIdentifiers.SpreadsheetDataWriter, new SupportedFileExtension(Resources.FileTypeDescription_TextFileTabSeparated, "txt") ,
			new[] { LicensedFeatures.ExportData} )
		{}

		internal override SpreadsheetDataWriter CreateCore()
		{
			return new SpreadsheetDataWriter();
		}
	}
}
