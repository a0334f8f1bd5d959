namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the listDataSourceElements operation of the ElementManagerService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="listDataSourceElements", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
    internal partial class listDataSourceElements
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DataSourceElementPath @path;

        public listDataSourceElements()
        {
        }

        public listDataSourceElements(DataSourceElementPath @path)
        {
            this.@path = @path;
        }
    }
}
