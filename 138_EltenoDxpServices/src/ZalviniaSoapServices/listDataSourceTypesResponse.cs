namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the listDataSourceTypes operation of the ElementManagerService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="listDataSourceTypesResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
    internal partial class listDataSourceTypesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DataSourceType[] @return;

        public listDataSourceTypesResponse()
        {
        }

        public listDataSourceTypesResponse(DataSourceType[] @return)
        {
            this.@return = @return;
        }
    }
}
