/*
 * Hooks the Teradata adapter into the Windows Forms host: after the base registrations, it
 * registers the connection dialog as the view for the adapter's view model and registers the
 * recent-server preference.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.Teradata {
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data.Adapters.Teradata;


	internal class FormsAddIn : AddIn {

		protected override void RegisterViews(AddIn.ViewRegistrar registrar) {
			base.RegisterViews(registrar);
			registrar.Register(typeof(Form), typeof(TeradataAdapterViewModel), typeof(TeradataConnectionDialog));
		}
		
		protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar) {
			base.RegisterPreferences(registrar);
			registrar.Register<MostRecentTeradataServer>();
		}
	}
}
