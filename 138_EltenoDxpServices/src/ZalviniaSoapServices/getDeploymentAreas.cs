namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the getDeploymentAreas operation of the ClientDeploymentService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDeploymentAreas", WrapperNamespace="http://elteno.tibco.com/ws/2009/05/deployment.xsd", IsWrapped=true)]
    internal partial class getDeploymentAreas
    {

        public getDeploymentAreas()
        {
        }
    }
}
