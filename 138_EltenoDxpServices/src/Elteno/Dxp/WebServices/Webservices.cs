using Elteno.Dxp.Internal;
#pragma warning disable 1591

namespace Elteno.Dxp.WebServices {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://analytics.example/ws/2008/10/userdir.xsd")]
	[EditorBrowsable(EditorBrowsableState.Never) ]
	[EltenoInternal]
    public partial class SearchResult {
        private string idField;
        private int sizeField;

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string id {
            get {
                return idField;
            }
            set {
                idField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int size {
            get {
                return sizeField;
            }
            set {
                sizeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://analytics.example/ws/2008/10/userdir.xsd")]
	[EditorBrowsable(EditorBrowsableState.Never) ]
	[EltenoInternal]
    public partial class GroupHierarchy {
        private GroupPrincipal groupField;
        private GroupHierarchy[] membersField;

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal group {
            get {
                return groupField;
            }
            set {
                groupField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("member", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        public GroupHierarchy[] members {
            get {
                return membersField;
            }
            set {
                membersField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://analytics.example/ws/2008/12/library.xsd")]
	[EditorBrowsable(EditorBrowsableState.Never) ]
	[EltenoInternal]
    public partial class LibraryItem {
        private string idField;
        private string titleField;
        private string descriptionField;
        private ItemType typeField;
        private string formatVersionField;
        private string parentIdField;
        private UserPrincipal createdByField;
        private UserPrincipal modifiedByField;
        private System.DateTime createdField;
        private bool createdFieldSpecified;
        private System.DateTime modifiedField;
        private bool modifiedFieldSpecified;
        private System.DateTime accessedField;
        private bool accessedFieldSpecified;
        private long sizeField;
        private string pathField;
        private bool hiddenField;
        private PropertyKeyValuePair[] propertiesField;
        private RequiredItem[] dependenciesField;
        private Permission[] permissionsField;
        private string contentField;
        private Fields[] fieldsSetField;

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string id {
            get {
                return idField;
            }
            set {
                idField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string title {
            get {
                return titleField;
            }
            set {
                titleField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string description {
            get {
                return descriptionField;
            }
            set {
                descriptionField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ItemType type {
            get {
                return typeField;
            }
            set {
                typeField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string formatVersion {
            get {
                return formatVersionField;
            }
            set {
                formatVersionField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string parentId {
            get {
                return parentIdField;
            }
            set {
                parentIdField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserPrincipal createdBy {
            get {
                return createdByField;
            }
            set {
                createdByField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserPrincipal modifiedBy {
            get {
                return modifiedByField;
            }
            set {
                modifiedByField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime created {
            get {
                return createdField;
            }
            set {
                createdField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool createdSpecified {
            get {
                return createdFieldSpecified;
            }
            set {
                createdFieldSpecified = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime modified {
            get {
                return modifiedField;
            }
            set {
                modifiedField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifiedSpecified {
            get {
                return modifiedFieldSpecified;
            }
            set {
                modifiedFieldSpecified = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public System.DateTime accessed {
            get {
                return accessedField;
            }
            set {
                accessedField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool accessedSpecified {
            get {
                return accessedFieldSpecified;
            }
            set {
                accessedFieldSpecified = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long size {
            get {
                return sizeField;
            }
            set {
                sizeField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string path {
            get {
                return pathField;
            }
            set {
                pathField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool hidden {
            get {
                return hiddenField;
            }
            set {
                hiddenField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute("properties", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PropertyKeyValuePair[] properties {
            get {
                return propertiesField;
            }
            set {
                propertiesField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute("dependencies", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RequiredItem[] dependencies {
            get {
                return dependenciesField;
            }
            set {
                dependenciesField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute("permissions", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Permission[] permissions {
            get {
                return permissionsField;
            }
            set {
                permissionsField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string content {
            get {
                return contentField;
            }
            set {
                contentField = value;
            }
        }

		[EditorBrowsable(EditorBrowsableState.Never) ]
        [System.Xml.Serialization.XmlElementAttribute("fieldsSet", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Fields[] fieldsSet {
            get {
                return fieldsSetField;
            }
            set {
                fieldsSetField = value;
            }
        }
    }
}
