namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A licence name with the groups that it was given to.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/licenses.xsd")]
    public partial class LicenseNameGroupIDs
    {
        private string licenseNameField;

        private string[] groupIDsField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string licenseName
        {
            get
            {
                return this.licenseNameField;
            }
            set
            {
                this.licenseNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("groupIDs", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string[] groupIDs
        {
            get
            {
                return this.groupIDsField;
            }
            set
            {
                this.groupIDsField = value;
            }
        }
    }
}
