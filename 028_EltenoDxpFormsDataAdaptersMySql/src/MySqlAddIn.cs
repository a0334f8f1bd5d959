/*
 * Adds the MySQL connection dialog and its recent-server preference to the add-in host when the
 * host asks for views and preferences.
 */
using System.Windows.Forms;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.MySql;

namespace Elteno.Dxp.Forms.Data.Adapters.MySql
{
    /// <summary>
    /// Registers the views and preferences of the add-in.
	/// </summary>
	class MySqlAddIn : AddIn
    {
		protected override void RegisterViews(AddIn.ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			// Binds MySqlAdapterViewModel to MySqlConnectionDialog as its Form view, after the
			// base registrations run.
			registrar.Register(typeof(Form), typeof(MySqlAdapterViewModel), typeof(MySqlConnectionDialog));
		}

		protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			// Registers MruMySqls as a preference alongside those from the base class.
			registrar.Register<MruMySqls>();
		}
	}
}
