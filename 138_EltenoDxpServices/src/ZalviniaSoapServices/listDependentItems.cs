namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the listDependentItems operation of the LibraryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="listDependentItems", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal partial class listDependentItems
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("items", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] @items;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("types", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ItemType[] @types;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("fields", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] @fields;

        public listDependentItems()
        {
        }

        public listDependentItems(string[] @items, ItemType[] @types, Fields[] @fields)
        {
            this.@items = @items;
            this.@types = @types;
            this.@fields = @fields;
        }
    }
}
