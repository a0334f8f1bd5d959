namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the saveItem operation of the LibraryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="saveItem", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class saveItem
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem @item;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @attachmentID;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("fields", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] @fields;

        public saveItem()
        {
        }

        public saveItem(LibraryItem @item, string @attachmentID, Fields[] @fields)
        {
            this.@item = @item;
            this.@attachmentID = @attachmentID;
            this.@fields = @fields;
        }
    }
}
