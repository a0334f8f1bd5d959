/*
 * Registers ExcelDataWriter under the xls and xlsx type identifiers, and both factories require
 * the ExportData license. Each CreateCore call returns a new writer fixed to either the 97-2003 or
 * the 2007 workbook version. That version sets the writer's column and row caps.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
	[DoNotUseOutsideAssembly]
	internal class ExcelXlsDataWriterFactory : DataWriterFactory<ExcelDataWriter> {
		public ExcelXlsDataWriterFactory() : base(DataWriterTypeIdentifiers.ExcelXlsDataWriter
			, new SupportedFileExtension(Data.Properties.Resources.FileTypeDescription_Excel, "xls")
			, LicensedFeatures.ExportData) { }

		internal override ExcelDataWriter CreateCore() {
			// The version chosen here also sets the writer's MaxColumns and MaxRows.
			return new ExcelDataWriter(Syncfusion.XlsIO.ExcelVersion.Excel97to2003);
		}
	}

	[DoNotUseOutsideAssembly]
	internal class ExcelXlsxDataWriterFactory : DataWriterFactory<ExcelDataWriter> {
		public ExcelXlsxDataWriterFactory() : base(DataWriterTypeIdentifiers.ExcelXlsxDataWriter
			, new SupportedFileExtension(Data.Properties.Resources.FileTypeDescription_Excel, "xlsx")
			, LicensedFeatures.ExportData) { }

		internal override ExcelDataWriter CreateCore() {
			return new ExcelDataWriter(Syncfusion.XlsIO.ExcelVersion.Excel2007);
		}
	}
}
