namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>An item of the server's library (analysis, folder, data source, ...) with the fields the request asked for.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    public partial class LibraryItem
    {
        private string idField;

        private string titleField;

        private string descriptionField;

        private ItemType typeField;

        private string formatVersionField;

        private string parentIdField;

        private UserPrincipal createdByField;

        private UserPrincipal modifiedByField;

        private System.DateTime createdField;

        private System.DateTime modifiedField;

        private System.DateTime accessedField;

        private long sizeField;

        private string pathField;

        private bool hiddenField;

        private string folderTypeField;

        private bool isFavoriteField;

        private bool isFavoriteSpecifiedField;

        private long favoriteCountField;

        private bool favoriteCountSpecifiedField;

        private PropertyKeyValuePair[] propertiesField;

        private RequiredItem[] dependenciesField;

        private Permission[] permissionsField;

        private Fields[] fieldsSetField;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                this.titleField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public ItemType type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        public string formatVersion
        {
            get
            {
                return this.formatVersionField;
            }
            set
            {
                this.formatVersionField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public string parentId
        {
            get
            {
                return this.parentIdField;
            }
            set
            {
                this.parentIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public UserPrincipal createdBy
        {
            get
            {
                return this.createdByField;
            }
            set
            {
                this.createdByField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        public UserPrincipal modifiedBy
        {
            get
            {
                return this.modifiedByField;
            }
            set
            {
                this.modifiedByField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=8)]
        public System.DateTime created
        {
            get
            {
                return this.createdField;
            }
            set
            {
                this.createdField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=9)]
        public System.DateTime modified
        {
            get
            {
                return this.modifiedField;
            }
            set
            {
                this.modifiedField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=10)]
        public System.DateTime accessed
        {
            get
            {
                return this.accessedField;
            }
            set
            {
                this.accessedField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=11)]
        public long size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=12)]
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

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=13)]
        public bool hidden
        {
            get
            {
                return this.hiddenField;
            }
            set
            {
                this.hiddenField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=14)]
        public string folderType
        {
            get
            {
                return this.folderTypeField;
            }
            set
            {
                this.folderTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=15)]
        public bool isFavorite
        {
            get
            {
                return this.isFavoriteField;
            }
            set
            {
                this.isFavoriteField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool isFavoriteSpecified
        {
            get
            {
                return this.isFavoriteSpecifiedField;
            }
            set
            {
                this.isFavoriteSpecifiedField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=17)]
        public long favoriteCount
        {
            get
            {
                return this.favoriteCountField;
            }
            set
            {
                this.favoriteCountField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool favoriteCountSpecified
        {
            get
            {
                return this.favoriteCountSpecifiedField;
            }
            set
            {
                this.favoriteCountSpecifiedField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("properties", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=19)]
        public PropertyKeyValuePair[] properties
        {
            get
            {
                return this.propertiesField;
            }
            set
            {
                this.propertiesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("dependencies", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=20)]
        public RequiredItem[] dependencies
        {
            get
            {
                return this.dependenciesField;
            }
            set
            {
                this.dependenciesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("permissions", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=21)]
        public Permission[] permissions
        {
            get
            {
                return this.permissionsField;
            }
            set
            {
                this.permissionsField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("fieldsSet", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=22)]
        public Fields[] fieldsSet
        {
            get
            {
                return this.fieldsSetField;
            }
            set
            {
                this.fieldsSetField = value;
            }
        }
    }
}
