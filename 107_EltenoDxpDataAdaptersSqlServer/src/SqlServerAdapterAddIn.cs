/*
 * Registers SQL Server support with the host add-in: a data adapter factory tied to a licensed
 * function, and a preferences type.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.SqlServer 
{ 
	internal class SqlServerAdapterAddIn : AddIn
	{
		protected override void RegisterDataAdapters(AddIn.DataAdapterRegistrar registrar)
		{
			base.RegisterDataAdapters(registrar);
			// The factory is paired with the SQL Server connector licensed function that
			// SqlServerLicensedFunction defines.
			registrar.Register((DataAdapterFactory)new SqlServerAdapterFactory(), new LicensedFunction[] { SqlServerLicensedFunction.Functions.SqlServerConnector });
		}

		protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<SqlServerPreferences>();
		}
	}
}
