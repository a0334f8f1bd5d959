namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the setPreferencesForPrincipal operation of the PreferenceService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setPreferencesForPrincipal", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", IsWrapped=true)]
    internal partial class setPreferencesForPrincipal
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public EltenoPrincipal @principal;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("preferences", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Preference[] @preferences;

        public setPreferencesForPrincipal()
        {
        }

        public setPreferencesForPrincipal(EltenoPrincipal @principal, Preference[] @preferences)
        {
            this.@principal = @principal;
            this.@preferences = @preferences;
        }
    }
}
