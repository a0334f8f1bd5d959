namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The preferences changed since a time, for the group and for the user.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd")]
    public partial class PreferenceDiff
    {
        [System.Xml.Serialization.XmlElementAttribute("groupPreferences", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public Preference[] groupPreferences { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("userPreferences", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public Preference[] userPreferences { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public bool fullSynchronization { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public string timestamp { get; set; }
    }
}
