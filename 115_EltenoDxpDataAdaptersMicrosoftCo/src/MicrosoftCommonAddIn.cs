/*
 * Add-in that registers the Azure AD preference set with the host's preference registrar.
 */
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Data.Adapters.MicrosoftCommon
{
    internal class MicrosoftCommonAddIn : AddIn
    {
        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<AzureActiveDirectoryPreferences>();
        }
    }
}
