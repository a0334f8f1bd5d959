namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the removeTableAliases operation of the ElementManagerService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="removeTableAliases", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
    internal partial class removeTableAliases
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("pathList", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DataSourceElementPath[] @pathList;

        public removeTableAliases()
        {
        }

        public removeTableAliases(DataSourceElementPath[] @pathList)
        {
            this.@pathList = @pathList;
        }
    }
}
