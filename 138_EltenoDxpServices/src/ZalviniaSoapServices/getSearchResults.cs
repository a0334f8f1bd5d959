namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the getSearchResults operation of the UserDirectoryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getSearchResults", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", IsWrapped=true)]
    internal partial class getSearchResults
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @searchId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @pageSize;

        public getSearchResults()
        {
        }

        public getSearchResults(string @searchId, int @pageNumber, int @pageSize)
        {
            this.@searchId = @searchId;
            this.@pageNumber = @pageNumber;
            this.@pageSize = @pageSize;
        }
    }
}
