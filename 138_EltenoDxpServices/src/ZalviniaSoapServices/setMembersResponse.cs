namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the setMembers operation of the UserDirectoryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setMembersResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", IsWrapped=true)]
    internal partial class setMembersResponse
    {

        public setMembersResponse()
        {
        }
    }
}
