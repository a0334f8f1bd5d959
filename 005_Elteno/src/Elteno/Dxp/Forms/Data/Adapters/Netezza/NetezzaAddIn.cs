/*
 * Registers the Netezza connection dialog as the Form view for NetezzaAdapterViewModel. It also
 * registers the recent-servers preference, so the dialog can fetch it from the PreferenceManager.
 */
using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Netezza;

namespace Elteno.Dxp.Forms.Data.Adapters.Netezza
{
	/// <summary>
	/// This class contains Add-in registration code.
	/// </summary>
	internal class NetezzaAddIn : AddIn
	{
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			registrar.Register(typeof(Form), typeof(NetezzaAdapterViewModel), typeof(NetezzaConnectionDialog));
		}

		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<MruNetezzaServers>();
		}
	}
}
