using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.PostgreSql.Properties;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
	/// <summary>
	/// Hosts PostgreSQL data adapter extension.
	/// </summary>
	internal class PostgreSqlAdapterAddIn : AddIn
	{
		/// <summary>
		/// Register the PostgreSQL data adapters for this add-in.
		/// </summary>
		/// <param name="registrar">The data adapters registrar.</param>
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			base.RegisterDataAdapters(registrar);
			// The factory is registered only together with the PostgreSqlConnector licensed
			// function, so the adapter stays gated behind that feature; registering it without the
			// array would drop the license check.
			registrar.Register(new PostgreSqlAdapterFactory(), new LicensedFunction[]
			{
				PostgreSqlLicensedFunction.Functions.PostgreSqlConnector
			});
		}

		/// <summary>
		/// Register the preferences for this add-in.
		/// </summary>
		/// <param name="registrar">The preferences registrar.</param>
		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			// Registers the connector's preference type so the host can expose
			// PostgreSqlPreferences for this add-in.
			registrar.Register<PostgreSqlPreferences>();
		}
	}
}
