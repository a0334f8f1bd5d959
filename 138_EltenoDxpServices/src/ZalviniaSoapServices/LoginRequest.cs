namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the login operation of the LoginService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="login", WrapperNamespace="http://elteno.tibco.com/ws/2008/09/login.xsd", IsWrapped=true)]
    internal partial class LoginRequest
    {

        public LoginRequest()
        {
        }
    }
}
