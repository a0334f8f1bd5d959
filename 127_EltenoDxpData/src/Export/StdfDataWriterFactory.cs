/*
 * Registers two exports of the text data format, both gated by the export-data license feature and
 * both building StdfDataWriter. StdfDataWriterFactory offers the "stdf" extension and the writer's
 * default target version "2.0". StdfOneDataWriterFactory offers "txt" with version "1.0", and
 * IsUiVisible returns false for it.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
	[DoNotUseOutsideAssembly]
	internal class StdfDataWriterFactory : DataWriterFactory<StdfDataWriter>
	{
		public StdfDataWriterFactory()
			: base(DataWriterTypeIdentifiers.StdfDataWriter, new SupportedFileExtension(Resources.FileTypeDescription_EltenoTextDataFormat, "stdf"),
			 new ILicensedFeature[]{ LicensedFeatures.ExportData})
		{}

		internal override StdfDataWriter CreateCore()
		{
			return new StdfDataWriter();
		}
	}

	[DoNotUseOutsideAssembly]
	internal class StdfOneDataWriterFactory : DataWriterFactory<StdfDataWriter>
	{
		public StdfOneDataWriterFactory()
			: base(DataWriterTypeIdentifiers.StdfOneDataWriter, new SupportedFileExtension(Resources.FileTypeDescription_EltenoTextDataFormat, "txt"),
			new ILicensedFeature[]{LicensedFeatures.ExportData})
		{}

		internal override bool IsUiVisible()
		{
			return false;
		}

		internal override StdfDataWriter CreateCore()
		{
			return new StdfDataWriter("1.0");
		}
	}
}
