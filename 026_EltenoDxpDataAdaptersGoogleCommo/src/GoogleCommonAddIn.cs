/*
 * Registers GooglePreferences after the base add-in's own preference registration.
 */
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal class GoogleCommonAddIn : AddIn
	{
		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<GooglePreferences>();
		}
	}
}
