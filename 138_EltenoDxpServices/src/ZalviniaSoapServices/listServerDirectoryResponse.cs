namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the listServerDirectory operation of the LibraryImportExportService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="listServerDirectoryResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class listServerDirectoryResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ListDirectoryResponse @return;

        public listServerDirectoryResponse()
        {
        }

        public listServerDirectoryResponse(ListDirectoryResponse @return)
        {
            this.@return = @return;
        }
    }
}
