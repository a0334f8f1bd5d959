namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the isUserModificationSupported operation of the UserDirectoryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="isUserModificationSupportedResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", IsWrapped=true)]
    internal partial class isUserModificationSupportedResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool @return;

        public isUserModificationSupportedResponse()
        {
        }

        public isUserModificationSupportedResponse(bool @return)
        {
            this.@return = @return;
        }
    }
}
