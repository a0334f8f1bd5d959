/*
 * Client for the remote login service: Login returns the string that the service's login call
 * yields, and Logout calls its logout operation, both through the base class's InvokeService.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.WCF;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.Login
{
	/// <summary>
	/// Implementation of the service.
	/// </summary>
	internal class LoginService : EltenoWcfClient<LoginServiceClient, ZalviniaSoapServices.LoginService>, ILoginService
    {
        [DoNotUseOutsideAssembly]
        internal LoginService(EltenoPrincipal principal) : base(principal, "LoginService", (binding, address) => new LoginServiceClient(binding, address), -1, false)
        {
        }

        /// <summary>
        /// Logs out the client from Elteno.Dxp.
        /// </summary>
        public void Logout()
        {
            InvokeService(() => Service.logout());
        }

        public string Login() => InvokeService(() => Service.login());
    }
}
