/*
 * Hooks BigQuery into the add-in host by pairing two view models with Windows Forms dialogs and
 * registering the MruExternalBigQueryProjects preference type.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.BigQuery;

namespace Elteno.Dxp.Forms.Data.Adapters.BigQuery
{
	/// <summary>
	/// Add-in registering the extensions.
	/// </summary>
	internal class BigQueryAddIn : AddIn
	{
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			// The base add-in's registrations run first, and the calls below add to them.
			base.RegisterViews(registrar);
			// Each call maps a view model type to the Form-based dialog that displays it.
			registrar.Register(typeof(System.Windows.Forms.Form), typeof(BigQueryAdapterViewModel), typeof(BigQueryConnectionDialog));
			registrar.Register(typeof(System.Windows.Forms.Form), typeof(BigQueryCredentialsPromptModel), typeof(BigQueryCredentialsDialog));
		}

		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<MruExternalBigQueryProjects>();
		}
	}
}
