using System;
using Elteno.Dxp.Data.Adapters.Drill.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Connectors = Elteno.Dxp.Framework.Licenses.Connectors;

namespace Elteno.Dxp.Data.Adapters.Drill
{
	/// <summary>
	/// Denotes license data for this application.
	/// </summary>
	[Obsolete("Use generic license factory in AdapterMetadata" +
				"instead")]
	internal sealed class DrillLicensedFunction : Connectors
	{
		/// <summary>
		/// Licensed functions for both connectors; their license ids are the same ones used in
		/// AdapterMetadata.
		/// </summary>
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Represents the license data for the Drill Connector
			/// </summary>
			public static readonly LicensedFunction DrillConnector =
				CreateLicensedFunction("ApacheDrillConnector", Resources.AdapterName);

			/// <summary>
			/// Represents the license data for the Dremio Connector
			/// </summary>
			public static readonly LicensedFunction DremioConnector =
				CreateLicensedFunction("DremioConnector", Resources.DremioAdapterName);
		}
	}
}
