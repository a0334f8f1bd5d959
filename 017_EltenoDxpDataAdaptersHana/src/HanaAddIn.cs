namespace Elteno.Dxp.Data.Adapters.Hana
{
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Hana.Properties;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Framework.Licenses;

	/// <summary>
	/// Represents the <see cref="Elteno.Dxp.Application.Extension.AddIn"/> for the HANA client db connector.
	/// </summary>
	internal class HanaAddIn : AddIn
	{
		/// <inheritdoc/>
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			base.RegisterDataAdapters(registrar);
			// The factory is registered together with the licensed function, so the connector only
			// works where that license feature is granted.
			registrar.Register(new HanaAdapterFactory(), HanaLicensedFunction.Functions.HanaConnector);
		}

		/// <inheritdoc/>
		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			// Registers the connector's preferences by type.
			registrar.Register<HanaPreferences>();
		}

	}

	internal sealed class HanaLicensedFunction : Connectors
	{
		/// <summary>
		/// Nested inside the Connectors-derived class so the connector's licensed function is
		/// declared alongside the inherited Connectors.Functions.
		/// </summary>
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Licensed function for the HANA client db connector.
			/// </summary>
			public static readonly LicensedFunction HanaConnector = CreateLicensedFunction(
				"hanaClientConnector",
				AddInResources.LicenseFeatureNameHanaClientConnector);
		}
	}
}
