namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the getDeploymentAreas operation of the ClientDeploymentService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDeploymentAreasResponse", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal partial class getDeploymentAreasResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] @return;

        public getDeploymentAreasResponse()
        {
        }

        public getDeploymentAreasResponse(string[] @return)
        {
            this.@return = @return;
        }
    }
}
