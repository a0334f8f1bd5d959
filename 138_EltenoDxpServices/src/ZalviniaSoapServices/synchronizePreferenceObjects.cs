namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the synchronizePreferenceObjects operation of the PreferenceService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="synchronizePreferenceObjects", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", IsWrapped=true)]
    internal partial class synchronizePreferenceObjects
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PreferenceObjectDiff @request;

        public synchronizePreferenceObjects()
        {
        }

        public synchronizePreferenceObjects(PreferenceObjectDiff @request)
        {
            this.@request = @request;
        }
    }
}
