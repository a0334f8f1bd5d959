namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A group of the server's user directory.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd")]
    public partial class GroupPrincipal : EltenoPrincipal
    {
        private bool immutableField;

        private bool immutableSpecifiedField;

        private bool fixedField;

        /// <summary>Whether the principal is built in on the server and cannot be removed.</summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public bool @fixed
        {
            get
            {
                return this.fixedField;
            }
            set
            {
                this.fixedField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public bool immutable
        {
            get
            {
                return this.immutableField;
            }
            set
            {
                this.immutableField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool immutableSpecified
        {
            get
            {
                return this.immutableSpecifiedField;
            }
            set
            {
                this.immutableSpecifiedField = value;
            }
        }
    }
}
