namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the getPreferences operation of the PreferenceService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getPreferences", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", IsWrapped=true)]
    internal partial class getPreferences
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EltenoPrincipal @principal;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("preferenceKeys", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PreferenceKey[] @preferenceKeys;

        public getPreferences()
        {
        }

        public getPreferences(EltenoPrincipal @principal, PreferenceKey[] @preferenceKeys)
        {
            this.@principal = @principal;
            this.@preferenceKeys = @preferenceKeys;
        }
    }
}
