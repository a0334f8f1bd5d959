/*
 * Registers the SBDF writer under its type identifier, with the "sbdf" extension and the
 * export-data license feature. Writers are built only through the service-provider overload of
 * Create. That overload passes the ExportRleSbdf flag from DataOptimizationSettings into the
 * writer, while CreateCore throws InvalidOperation.
 */
using System;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Export
{
	/// <summary>
	/// A factory for <see cref="SbdfDataWriter"/> objects.
	/// </summary>
	internal class SbdfDataWriterFactory : DataWriterFactory<SbdfDataWriter>
	{
		/// <summary>
		/// Creates a new instance of <see cref="SbdfDataWriterFactory"/>.
		/// </summary>
		public SbdfDataWriterFactory()
			: base(DataWriterTypeIdentifiers.SbdfDataWriter,  new SupportedFileExtension(Resources.FileTypeDescription_EltenoBinaryDataFormat, "sbdf"), 
			new ILicensedFeature[] {LicensedFeatures.ExportData})
		{
		}

		internal override DataWriter Create(IServiceProvider serviceProvider)
		{
			// DataOptimizationSettings is resolved from the provider on every call, so each writer
			// gets the flag value current at the moment it is created.
			return new SbdfDataWriter(serviceProvider.GetService<DataOptimizationSettings>().ExportRleSbdf);
		}

		internal override SbdfDataWriter CreateCore()
		{
			throw ExceptionHelper.InvalidOperation("CreateCore should not be called for SbdfDataWriterFactory");
		}
	}
}
