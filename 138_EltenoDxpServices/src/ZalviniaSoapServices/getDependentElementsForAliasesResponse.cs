namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the getDependentElementsForAliases operation of the ElementManagerService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDependentElementsForAliasesResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
    internal partial class getDependentElementsForAliasesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public TableAliasDependencies[] @return;

        public getDependentElementsForAliasesResponse()
        {
        }

        public getDependentElementsForAliasesResponse(TableAliasDependencies[] @return)
        {
            this.@return = @return;
        }
    }
}
