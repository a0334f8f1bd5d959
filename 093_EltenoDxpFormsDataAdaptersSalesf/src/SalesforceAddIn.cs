/*
 * Plugs the Salesforce adapter into the host application through three registration hooks, each
 * calling its base first. It maps the adapter view model and the credentials prompt model to their
 * Windows Forms dialogs, registers the SalesforceMru preference, and publishes a
 * PublicClientSettingsService as the global ClientSettingsService.
 */
using System.Windows.Forms;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2;
using Elteno.Dxp.Forms.Data.Adapters.Salesforce.Salesforce2;

namespace Elteno.Dxp.Forms.Data.Adapters.Salesforce
{
	internal class SalesforceAddIn : AddIn
	{
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			registrar.Register(typeof(Form), typeof(SalesforceAdapterViewModel), typeof(Salesforce2.SalesforceConnectionDialog));
			registrar.Register(typeof(Form), typeof(SalesforceCredentialsPromptModel), typeof(Salesforce2.SalesforceCredentialsDialog));
		}

		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<SalesforceMru>();
		}

		protected override void RegisterGlobalServices(ServiceRegistrar registrar)
		{
			base.RegisterGlobalServices(registrar);
			registrar.Register<ClientSettingsService>(new PublicClientSettingsService());
		}
	}

}
