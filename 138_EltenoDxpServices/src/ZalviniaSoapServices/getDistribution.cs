namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the getDistribution operation of the ClientDeploymentService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDistribution", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal partial class getDistribution
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @area;

        public getDistribution()
        {
        }

        public getDistribution(string @area)
        {
            this.@area = @area;
        }
    }
}
