/*
 * Add-in that connects this assembly's Windows Forms dialogs to the application. It maps three
 * view model types to the dialog forms that display them, and registers one preference type that
 * holds recently used servers.
 */
using System.Windows.Forms;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Forms.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	[Elteno.Dxp.Internal.JetBrainsAnnotations.UsedImplicitly]
	internal sealed class DataAccessFormsAddIn : AddIn
	{
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			// Each registration pairs the view kind (Form) with a view model type and the dialog
			// type shown for it.
			registrar.Register(
				typeof(Form),
				typeof(DraraNorLdmAdapterViewModel),
				typeof(DraraNorLdmConnectionDialog));

			registrar.Register(
				typeof(Form),
				typeof(TibcoCloudTokenCredentialsPromptModel),
				typeof(TibcoCloudTokenCredentialsDialog));

			registrar.Register(
				typeof (Form),
				typeof (TibcoCloudSignInPromptModel),
				typeof (TibcoCloudSignInDialog));
		}

		/// <summary>
		/// This registers the stored list of recent DraraNor LDM servers as a preference.
		/// </summary>
		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			registrar.Register<MostRecentDraraNorLdmServers>();
		}
	}
}
