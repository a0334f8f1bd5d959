namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the setPreferenceObjects operation of the PreferenceService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setPreferenceObjectsResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", IsWrapped=true)]
    internal partial class setPreferenceObjectsResponse
    {

        public setPreferenceObjectsResponse()
        {
        }
    }
}
