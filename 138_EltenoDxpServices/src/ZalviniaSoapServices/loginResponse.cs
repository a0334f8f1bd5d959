namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the login operation of the LoginService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="loginResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/09/login.xsd", IsWrapped=true)]
    internal partial class loginResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/09/login.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;

        public loginResponse()
        {
        }

        public loginResponse(string @return)
        {
            this.@return = @return;
        }
    }
}
