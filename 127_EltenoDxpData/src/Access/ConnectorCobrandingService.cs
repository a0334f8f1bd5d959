/*
 * Passes OAuth response page requests through to the cobranding service given to Init, which has
 * to be called before GetOAuthAuthenticationResponsePage.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class ConnectorCobrandingService : IConnectorCobrandingService
    {
        private CobrandingService cobrandingService;

        public void Init(CobrandingService cobrandingService)
        {
            this.cobrandingService = cobrandingService;
        }

        public string GetOAuthAuthenticationResponsePage(bool hasError)
        {
            return cobrandingService.GetOAuthResponsePage(hasError);
        }
    }
}
