namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The WCF client of the LoginService: each operation as a method taking and returning its parts.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal partial class LoginServiceClient : System.ServiceModel.ClientBase<LoginService>, LoginService
    {
        public LoginServiceClient()
        {
        }

        public LoginServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        void LoginService.logout() {
            base.Channel.logout();
        }


        public void logout() {
            ((LoginService)(this)).logout();
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task LoginService.logoutAsync() {
            return base.Channel.logoutAsync();
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loginResponse LoginService.login(LoginRequest request) {
            return base.Channel.login(request);
        }


        public string login() {
            LoginRequest inValue = new LoginRequest();
            loginResponse retVal = ((LoginService)(this)).login(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loginResponse> LoginService.loginAsync(LoginRequest request) {
            return base.Channel.loginAsync(request);
        }
    }
}
