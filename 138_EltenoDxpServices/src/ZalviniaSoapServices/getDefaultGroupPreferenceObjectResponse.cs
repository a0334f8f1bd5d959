namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the getDefaultGroupPreferenceObject operation of the PreferenceService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getDefaultGroupPreferenceObjectResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", IsWrapped=true)]
    internal partial class getDefaultGroupPreferenceObjectResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PreferenceObjectKey @return;

        public getDefaultGroupPreferenceObjectResponse()
        {
        }

        public getDefaultGroupPreferenceObjectResponse(PreferenceObjectKey @return)
        {
            this.@return = @return;
        }
    }
}
