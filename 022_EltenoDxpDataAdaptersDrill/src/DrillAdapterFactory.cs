/*
 * Factory for one adapter type, created once for each metadata entry with its type id, display
 * name and ODBC driver name. It supplies the icon and creates DrillAdapterBuilder instances bound
 * to its type id. It passes IsValidDriver to the view model, and it removes the LogLevel and
 * LogPath keys when connection strings are sanitized.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Drill
{
	internal class DrillAdapterFactory : OdbcAdapterFactory<DrillAdapterBuilder>
	{
		private readonly string _driverName;

		public DrillAdapterFactory(DataAdapterTypeIdentifier typeId, string displayName, string driverName) : base(typeId, displayName)
		{
			this._driverName = driverName;
		}

		protected override DataAdapterFactoryResources AdapterFactoryResourcesCore
		{
			get
			{
				// The icon is chosen by type identifier name: Elteno.DremioAdapter gets
				// dremio32x32.svg, and any other type gets drill32x32.svg.
				string resource = EmbeddedResourceReader.ReadResource(typeof(DrillAdapterFactory), TypeId.Name == "Elteno.DremioAdapter" ? "dremio32x32.svg" : "drill32x32.svg");
				return new DataAdapterFactoryResourcesBuilder()
					.SvgIcon32x32(resource)
					.Build();
			}
		}

		internal override bool IsValidDriver(DriverDetails driver)
		{
			// This is an exact, case-sensitive comparison with the driver name passed in at
			// registration.
			return driver.Name == _driverName;
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext,
			Access.Adapters.CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			return new DrillViewModel(executionContext, new ConnectionStringSanitizer(SanitizeConnectionString), credentialSettings, (DrillAdapterBuilder)builder, DisplayName, IsValidDriver);
		}

		protected override DrillAdapterBuilder CreateBuilderCore(DataAdapterAliasName aliasName)
		{
			return new DrillAdapterBuilder(TypeId);
		}

		protected override void SanitizeConnectionStringCore(System.Data.Odbc.OdbcConnectionStringBuilder connectionStringBuilder)
		{
			// Assigning null removes the key from the builder, so logging options do not remain in
			// the sanitized string.
			connectionStringBuilder["LogLevel"] = null;
			connectionStringBuilder["LogPath"] = null;
		}
	}
}
