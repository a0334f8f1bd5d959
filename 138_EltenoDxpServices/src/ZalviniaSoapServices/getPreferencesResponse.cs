namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the getPreferences operation of the PreferenceService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getPreferencesResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", IsWrapped=true)]
    internal partial class getPreferencesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Preference[] @return;

        public getPreferencesResponse()
        {
        }

        public getPreferencesResponse(Preference[] @return)
        {
            this.@return = @return;
        }
    }
}
