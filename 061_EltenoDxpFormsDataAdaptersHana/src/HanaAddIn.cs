/*
 * Add-in that connects the HANA adapter to the UI. When a HanaAdapterViewModel is shown as a form,
 * HanaConnectionDialog is used, and MruHana is registered as a preference type.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Hana;

namespace Elteno.Dxp.Forms.Data.Adapters.Hana
{
	internal class HanaAddIn : AddIn
	{
		protected override void RegisterViews(AddIn.ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);
			// This configures the UI to use Forms.Data.Adapters.Hana.HanaConnectionDialog when showing a Data.Adapters.Hana.HanaAdapterViewModel
			registrar.Register(typeof(System.Windows.Forms.Form), typeof(HanaAdapterViewModel), typeof(HanaConnectionDialog));
		}

		protected override void RegisterPreferences(AddIn.PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<MruHana>();
		}
	}
}
