namespace Elteno.Dxp.Forms.Data.Adapters.Teiid
{
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
	using Elteno.Dxp.Data.Adapters.Teiid;

	/// <summary>
	/// This class implements an add-in that provides the Teiid adapter user interface.
	/// </summary>
	internal class FormsAddIn : AddIn
	{
		/// <summary>
		/// Registers the views of this add-in.
		/// </summary>
		/// <param name="registrar">A ViewRegistrar that is used to register the views of this add-in.</param>
		protected override void RegisterViews(AddIn.ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);

			// The dialog is bound to the shared PostgreSQL-based view model closed over the Teiid
			// builder, so the Teiid source gets this dialog for that view model.
			registrar.Register(typeof(Form),
				typeof(PostgreSqlBaseAdapterViewModel<TeiidAdapterBuilder>),
				typeof(TeiidConnectionDialog));
		}

		/// <summary>
		/// Registers the preferences of this add-in.
		/// </summary>
		/// <param name="registrar">A PreferenceRegistrar that is used to register the preferences.</param>
		protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			// Registering the preference makes the recent-server list persist between sessions
			// under the Adapters category.
			registrar.Register<MruTeiid>();
		}
	}
}
