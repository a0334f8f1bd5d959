namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the importItem operation of the LibraryImportExportService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="importItemResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class importItemResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;

        public importItemResponse()
        {
        }

        public importItemResponse(string @return)
        {
            this.@return = @return;
        }
    }
}
