namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The preference objects changed since a time, for the user and for the group.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd")]
    public partial class PreferenceObjectDiff
    {
        [System.Xml.Serialization.XmlElementAttribute("userPreferenceObjects", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public PreferenceObjectEntry[] userPreferenceObjects { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("groupPreferenceObjects", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public PreferenceObjectEntry[] groupPreferenceObjects { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public bool fullSynchronization { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public string timestamp { get; set; }
    }
}
