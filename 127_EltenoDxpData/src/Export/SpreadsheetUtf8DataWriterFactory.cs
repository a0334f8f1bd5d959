/*
 * Registers the UTF-8 tab-separated "txt" export. The writer keeps the default tab separator and
 * CRLF rows but encodes with Encoding.UTF8 instead of the default Encoding.Unicode.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Text;

namespace Elteno.Dxp.Data.Export
{
    [DoNotUseOutsideAssembly]
	internal class SpreadsheetUtf8DataWriterFactory : DataWriterFactory<SpreadsheetDataWriter>
	{
		public SpreadsheetUtf8DataWriterFactory()
			: base(DataWriterTypeIdentifiers.SpreadsheetUtf8DataWriter, new SupportedFileExtension(Resources.FileTypeDescription_TextFileUtf8TabSeparated, "txt"),
			new[] { LicensedFeatures.ExportData })
		{}

		internal override SpreadsheetDataWriter CreateCore()
		{
			return new SpreadsheetDataWriter(Encoding.UTF8);
		}
	}
}
