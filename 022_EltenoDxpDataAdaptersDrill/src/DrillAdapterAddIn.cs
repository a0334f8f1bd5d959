/*
 * Registers ODBC data adapters for two drivers after the base ODBC registration has run. Each
 * entry has its own display name, license id, type identifier and driver name. One builder object
 * is reused: all four properties are set, Build is called, then all four are reassigned before the
 * second Build. Each resulting metadata entry becomes a DrillAdapterFactory, registered together
 * with its licensed function.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Drill.Properties;
using Elteno.Dxp.Data.Adapters.Odbc;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Drill
{
	/// <summary>
	/// Represents the Apache Drill data adapter add-in.
	/// </summary>
	internal class DrillAdapterAddIn : OdbcAddIn
	{
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			base.RegisterDataAdapters(registrar);

			// 64-bit only, no 32-bit support.
			if (IntPtr.Size != 8)
			{
				// On a 32-bit process the base registrations remain, but neither adapter below is
				// registered.
				return;
			}

			List<AdapterMetadata> adapterMetadataCollection = new List<AdapterMetadata>();

			var adapterMetadataBuilder = new AdapterMetadata.Builder
			{
				AdapterName = Resources.AdapterName,
				LicenseId = "ApacheDrillConnector",
				DataAdapterTypeIdentifier = "Elteno.DrillAdapter",
				DriverName = "MapR Drill ODBC Driver"
			};
			adapterMetadataCollection.Add(adapterMetadataBuilder.Build());

			adapterMetadataBuilder.AdapterName = Resources.DremioAdapterName;
			adapterMetadataBuilder.LicenseId = "DremioConnector";
			adapterMetadataBuilder.DataAdapterTypeIdentifier = "Elteno.DremioAdapter";
			adapterMetadataBuilder.DriverName = "Dremio Connector";
			adapterMetadataCollection.Add(adapterMetadataBuilder.Build());

			foreach (var adapterMetadata in adapterMetadataCollection)
			{
				// The driver name given here is what the factory later matches exactly against
				// installed driver names.
				registrar.Register(new DrillAdapterFactory(adapterMetadata.Id, adapterMetadata.AdapterName, adapterMetadata.DriverName), adapterMetadata.LicensedFunction);
			}
		}
	}
}
