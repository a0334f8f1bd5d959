namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the getDataBlock operation of the QueryManagerService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDataBlock", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
    internal partial class getDataBlock
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @jobId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @timeout;

        public getDataBlock()
        {
        }

        public getDataBlock(string @jobId, int @timeout)
        {
            this.@jobId = @jobId;
            this.@timeout = @timeout;
        }
    }
}
