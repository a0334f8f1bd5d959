using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.MySql
{
	/// <summary>
	/// Defines the AddIn for the MySQL extension.
	/// </summary>
	/// <remarks>
	/// <para>This class implements the <see cref="AddIn"/> class defined in the
	/// Elteno.Dxp.Application.Extension assembly.  There are many useful
	/// methods and properties on this class, especially the various Register methods
	/// in the base class.  The services that are added to this class, these services
	/// are then registered in the service registry.
	/// </para>
	/// </remarks>
	class MySqlAddIn : AddIn
	{
		/// <summary>
        /// Registers data database adapters.
		/// </summary>
		/// <param name="registrar">
		/// An object, that can register data database adapters, factories, licenses and
        /// any functions related to data data adapters.
		/// </param>
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			// The base implementation runs first so any adapters registered by the host are kept
			// alongside this one.
			base.RegisterDataAdapters(registrar);
			// Registering the factory together with the MySqlConnector licensed function makes the
			// adapter usable only by users whose license grants that feature, so the two must stay
			// paired here.
			registrar.Register(new MySqlAdapterFactory(), MySqlLicensedFunction.Functions.MySqlConnector);
		}

		/// <summary>
		/// Registers custom preferences.
		/// </summary>
		/// <param name="registrar">A registrar that can register custom preferences.</param>
		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			// MySqlPreferences becomes known to the host only through this registration.
			registrar.Register<MySqlPreferences>();
		}
	}

}
