namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The folders and files of a directory on the server, for library import and export.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    public partial class ListDirectoryResponse
    {
        private string pathField;

        private string[] directoriesField;

        private string[] filesField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("directories", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string[] directories
        {
            get
            {
                return this.directoriesField;
            }
            set
            {
                this.directoriesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("files", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string[] files
        {
            get
            {
                return this.filesField;
            }
            set
            {
                this.filesField = value;
            }
        }
    }
}
