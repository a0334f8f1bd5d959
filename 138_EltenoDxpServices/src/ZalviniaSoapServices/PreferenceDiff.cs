namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The preferences changed since a time, for the group and for the user.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/preferences.xsd")]
    public partial class PreferenceDiff
    {
        private Preference[] groupPreferencesField;

        private Preference[] userPreferencesField;

        private bool fullSynchronizationField;

        private long timestampField;

        [System.Xml.Serialization.XmlElementAttribute("groupPreferences", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public Preference[] groupPreferences
        {
            get
            {
                return this.groupPreferencesField;
            }
            set
            {
                this.groupPreferencesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("userPreferences", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public Preference[] userPreferences
        {
            get
            {
                return this.userPreferencesField;
            }
            set
            {
                this.userPreferencesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public bool fullSynchronization
        {
            get
            {
                return this.fullSynchronizationField;
            }
            set
            {
                this.fullSynchronizationField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public long timestamp
        {
            get
            {
                return this.timestampField;
            }
            set
            {
                this.timestampField = value;
            }
        }
    }
}
