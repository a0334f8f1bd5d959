namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A group and the groups below it.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    public partial class GroupHierarchy
    {
        private GroupPrincipal groupField;

        private GroupHierarchy[] membersField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public GroupPrincipal group
        {
            get
            {
                return this.groupField;
            }
            set
            {
                this.groupField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("members", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public GroupHierarchy[] members
        {
            get
            {
                return this.membersField;
            }
            set
            {
                this.membersField = value;
            }
        }
    }
}
