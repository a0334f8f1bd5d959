namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="update", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class update {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string analysisId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("newItems", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem[] newItems;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("updatedItems", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LibraryItem[] updatedItems;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute("removedItems", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] removedItems;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string attachmentId;
        
        public update() {
        }
        
        public update(string analysisId, LibraryItem[] newItems, LibraryItem[] updatedItems, string[] removedItems, string attachmentId) {
            this.analysisId = analysisId;
            this.newItems = newItems;
            this.updatedItems = updatedItems;
            this.removedItems = removedItems;
            this.attachmentId = attachmentId;
        }
    }
}
