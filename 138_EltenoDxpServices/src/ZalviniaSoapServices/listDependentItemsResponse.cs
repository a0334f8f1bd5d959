namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the listDependentItems operation of the LibraryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="listDependentItemsResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class listDependentItemsResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DependentItemsKeyValuePair[] @return;

        public listDependentItemsResponse()
        {
        }

        public listDependentItemsResponse(DependentItemsKeyValuePair[] @return)
        {
            this.@return = @return;
        }
    }
}
