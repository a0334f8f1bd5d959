namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the log operation of the LoggerService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="logResponse", WrapperNamespace="http://elteno.tibco.com/ws/2013/13/actionlog.xsd", IsWrapped=true)]
    internal partial class logResponse
    {

        public logResponse()
        {
        }
    }
}
