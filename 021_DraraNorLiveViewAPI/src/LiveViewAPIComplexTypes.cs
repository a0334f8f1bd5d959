using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class alertruleActionInvokeHTTP
    {
        
        private string methodField;
        
        private string uRLField;
        
        private headerkeyvaluetypeHeader[] headersField;
        
        private queryparameterkeyvaluetypeQueryparameter[] queryparametersField;
        
        private string bodyField;
        
        public string method
        {
            get
            {
                return this.methodField;
            }
            set
            {
                this.methodField = value;
            }
        }
        
        public string URL
        {
            get
            {
                return this.uRLField;
            }
            set
            {
                this.uRLField = value;
            }
        }
        
        [XmlArrayItemAttribute("header", IsNullable=false)]
        public headerkeyvaluetypeHeader[] headers
        {
            get
            {
                return this.headersField;
            }
            set
            {
                this.headersField = value;
            }
        }
        
        [XmlArrayAttribute("query-parameters")]
        [XmlArrayItemAttribute("query-parameter", IsNullable=false)]
        public queryparameterkeyvaluetypeQueryparameter[] queryparameters
        {
            get
            {
                return this.queryparametersField;
            }
            set
            {
                this.queryparametersField = value;
            }
        }
        
        public string body
        {
            get
            {
                return this.bodyField;
            }
            set
            {
                this.bodyField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class alertruleActionLvpublishalert
    {
        
        private fieldsubstitutionstypeField[] fieldsubstitutionsField;
        
        private string lvuriField;
        
        private string tablenameField;
        
        [XmlArrayAttribute("field-substitutions")]
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public fieldsubstitutionstypeField[] fieldsubstitutions
        {
            get
            {
                return this.fieldsubstitutionsField;
            }
            set
            {
                this.fieldsubstitutionsField = value;
            }
        }
        
        [XmlAttributeAttribute("lv-uri")]
        public string lvuri
        {
            get
            {
                return this.lvuriField;
            }
            set
            {
                this.lvuriField = value;
            }
        }
        
        [XmlAttributeAttribute("table-name")]
        public string tablename
        {
            get
            {
                return this.tablenameField;
            }
            set
            {
                this.tablenameField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class alertruleActionPublishalert
    {
        
        private string messagetemplateField;
        
        private fieldsubstitutionstypeField[] fieldsubstitutionsField;
        
        private string alertkeyField;
        
        private string alertrecipientField;
        
        public alertruleActionPublishalert()
        {
            this.alertrecipientField = "*";
        }
        
        [XmlElementAttribute("message-template")]
        public string messagetemplate
        {
            get
            {
                return this.messagetemplateField;
            }
            set
            {
                this.messagetemplateField = value;
            }
        }
        
        [XmlArrayAttribute("field-substitutions")]
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public fieldsubstitutionstypeField[] fieldsubstitutions
        {
            get
            {
                return this.fieldsubstitutionsField;
            }
            set
            {
                this.fieldsubstitutionsField = value;
            }
        }
        
        [XmlAttributeAttribute("alert-key")]
        public string alertkey
        {
            get
            {
                return this.alertkeyField;
            }
            set
            {
                this.alertkeyField = value;
            }
        }
        
        [XmlAttributeAttribute("alert-recipient")]
        [DefaultValueAttribute("*")]
        public string alertrecipient
        {
            get
            {
                return this.alertrecipientField;
            }
            set
            {
                this.alertrecipientField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class alertruleActionSendemail
    {
        
        private string subjectField;
        
        private string bodyField;
        
        private string[] toField;
        
        private string[] ccField;
        
        private string[] bccField;
        
        public string subject
        {
            get
            {
                return this.subjectField;
            }
            set
            {
                this.subjectField = value;
            }
        }
        
        public string body
        {
            get
            {
                return this.bodyField;
            }
            set
            {
                this.bodyField = value;
            }
        }
        
        [XmlElementAttribute("to")]
        public string[] to
        {
            get
            {
                return this.toField;
            }
            set
            {
                this.toField = value;
            }
        }
        
        [XmlElementAttribute("cc")]
        public string[] cc
        {
            get
            {
                return this.ccField;
            }
            set
            {
                this.ccField = value;
            }
        }
        
        [XmlElementAttribute("bcc")]
        public string[] bcc
        {
            get
            {
                return this.bccField;
            }
            set
            {
                this.bccField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class alertruleActionSendtuple
    {
        
        private fieldsubstitutionstypeField[] fieldsubstitutionsField;
        
        private string sburiField;
        
        private string inputstreamField;
        
        [XmlArrayAttribute("field-substitutions")]
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public fieldsubstitutionstypeField[] fieldsubstitutions
        {
            get
            {
                return this.fieldsubstitutionsField;
            }
            set
            {
                this.fieldsubstitutionsField = value;
            }
        }
        
        [XmlAttributeAttribute("sb-uri")]
        public string sburi
        {
            get
            {
                return this.sburiField;
            }
            set
            {
                this.sburiField = value;
            }
        }
        
        [XmlAttributeAttribute("input-stream")]
        public string inputstream
        {
            get
            {
                return this.inputstreamField;
            }
            set
            {
                this.inputstreamField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class requestSetworkspace
    {
        
        private workspaceJAXBObject workspaceJAXBObjectField;
        
        [XmlElementAttribute("workspace-JAXB-Object")]
        public workspaceJAXBObject workspaceJAXBObject
        {
            get
            {
                return this.workspaceJAXBObjectField;
            }
            set
            {
                this.workspaceJAXBObjectField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("workspace-JAXB-Object", Namespace="", IsNullable=false)]
    public class workspaceJAXBObject
    {
        
        private string descriptionField;
        
        private int persistedversionField;
        
        private bool persistedversionFieldSpecified;
        
        private long idField;
        
        private bool idFieldSpecified;
        
        private string guidField;
        
        private string nameField;
        
        private string versionField;
        
        private string creatorField;
        
        private System.DateTime lastupdatedField;
        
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
        
        [XmlAttributeAttribute("persisted-version")]
        public int persistedversion
        {
            get
            {
                return this.persistedversionField;
            }
            set
            {
                this.persistedversionField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool persistedversionSpecified
        {
            get
            {
                return this.persistedversionFieldSpecified;
            }
            set
            {
                this.persistedversionFieldSpecified = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public long id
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
        
        [XmlIgnoreAttribute()]
        public bool idSpecified
        {
            get
            {
                return this.idFieldSpecified;
            }
            set
            {
                this.idFieldSpecified = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string guid
        {
            get
            {
                return this.guidField;
            }
            set
            {
                this.guidField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public string creator
        {
            get
            {
                return this.creatorField;
            }
            set
            {
                this.creatorField = value;
            }
        }
        
        [XmlAttributeAttribute("last-updated")]
        public System.DateTime lastupdated
        {
            get
            {
                return this.lastupdatedField;
            }
            set
            {
                this.lastupdatedField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class requestValidatealertrule
    {
        
        private alertrule alertruleField;
        
        [XmlElementAttribute("alert-rule")]
        public alertrule alertrule
        {
            get
            {
                return this.alertruleField;
            }
            set
            {
                this.alertruleField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute(Namespace="", IsNullable=false)]
    public class response
    {
        
        private object itemField;
        
        private ItemChoiceType2 itemElementNameField;
        
        private request requestField;
        
        private responsestatustype statusField;
        
        [XmlElementAttribute("cancel-query", typeof(responseCancelquery))]
        [XmlElementAttribute("check-permissions", typeof(responseCheckpermissions))]
        [XmlElementAttribute("close-publisher", typeof(emptytype))]
        [XmlElementAttribute("clustermanage-response", typeof(string))]
        [XmlElementAttribute("connect", typeof(responseConnect))]
        [XmlElementAttribute("delete-alert-rule", typeof(emptytype))]
        [XmlElementAttribute("delete-workspace", typeof(emptytype))]
        [XmlElementAttribute("describe-query", typeof(responseDescribequery))]
        [XmlElementAttribute("describe-tables", typeof(responseDescribetables))]
        [XmlElementAttribute("disconnect", typeof(emptytype))]
        [XmlElementAttribute("error", typeof(errortype))]
        [XmlElementAttribute("exec-query", typeof(responseExecquery))]
        [XmlElementAttribute("fetch-publisher-status", typeof(responseFetchpublisherstatus))]
        [XmlElementAttribute("fetch-query-results", typeof(responseFetchqueryresults))]
        [XmlElementAttribute("get-alert-rule", typeof(responseGetalertrule))]
        [XmlElementAttribute("get-version", typeof(responseGetversion))]
        [XmlElementAttribute("get-workspace", typeof(responseGetworkspace))]
        [XmlElementAttribute("heartbeat", typeof(emptytype))]
        [XmlElementAttribute("register-publisher", typeof(emptytype))]
        [XmlElementAttribute("sb-streams", typeof(responseSbstreams))]
        [XmlElementAttribute("set-alert-rule", typeof(responseSetalertrule))]
        [XmlElementAttribute("set-server-state", typeof(emptytype))]
        [XmlElementAttribute("set-workspace", typeof(responseSetworkspace))]
        [XmlElementAttribute("setable-alert-groups", typeof(responseSetablealertgroups))]
        [XmlElementAttribute("validate-alert-rule", typeof(emptytype))]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public ItemChoiceType2 ItemElementName
        {
            get
            {
                return this.itemElementNameField;
            }
            set
            {
                this.itemElementNameField = value;
            }
        }
        
        public request request
        {
            get
            {
                return this.requestField;
            }
            set
            {
                this.requestField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public responsestatustype status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <summary>
        /// The response as the server's XML, for messages about responses that were not expected.
        /// </summary>
        public string FormatResponse()
        {
            try
            {
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    new XmlSerializer(typeof(response)).Serialize(sw, this);
                    return sw.ToString();
                }
            }
            catch (InvalidOperationException e)
            {
                return "<response status=\"" + this.status + "\" item=\"" + this.ItemElementName + "\"> (" + e.Message + ")";
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseCheckpermissions
    {
        
        private responseCheckpermissionsPermission[] permissionField;
        
        [XmlElementAttribute("permission")]
        public responseCheckpermissionsPermission[] permission
        {
            get
            {
                return this.permissionField;
            }
            set
            {
                this.permissionField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseCheckpermissionsPermission
    {
        
        private bool isPermittedField;
        
        private bool isPermittedFieldSpecified;
        
        [XmlAttributeAttribute()]
        public bool isPermitted
        {
            get
            {
                return this.isPermittedField;
            }
            set
            {
                this.isPermittedField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool isPermittedSpecified
        {
            get
            {
                return this.isPermittedFieldSpecified;
            }
            set
            {
                this.isPermittedFieldSpecified = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseConnect
    {
        
        private string uniqueidField;
        
        private string usernameField;
        
        [XmlElementAttribute("unique-id")]
        public string uniqueid
        {
            get
            {
                return this.uniqueidField;
            }
            set
            {
                this.uniqueidField = value;
            }
        }
        
        public string username
        {
            get
            {
                return this.usernameField;
            }
            set
            {
                this.usernameField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseDescribequery
    {
        
        private schematypeField[] schemaField;
        
        private schemaxmltype schemaxmlField;
        
        private query alertqueryconfigField;
        
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public schematypeField[] schema
        {
            get
            {
                return this.schemaField;
            }
            set
            {
                this.schemaField = value;
            }
        }
        
        [XmlElementAttribute("schema-xml")]
        public schemaxmltype schemaxml
        {
            get
            {
                return this.schemaxmlField;
            }
            set
            {
                this.schemaxmlField = value;
            }
        }
        
        [XmlElementAttribute("alert-query-config")]
        public query alertqueryconfig
        {
            get
            {
                return this.alertqueryconfigField;
            }
            set
            {
                this.alertqueryconfigField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseDescribetables
    {
        
        private responseDescribetablesTable[] tableField;
        
        [XmlElementAttribute("table")]
        public responseDescribetablesTable[] table
        {
            get
            {
                return this.tableField;
            }
            set
            {
                this.tableField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseDescribetablesTable
    {
        
        private schematypeField[] schemaField;
        
        private schemaxmltype schemaxmlField;
        
        private string querylanguagesField;
        
        private string capabilitiesField;
        
        private bool enabledField;
        
        private string requiredclientcapabilitiesField;
        
        private string indicesField;
        
        private string createtimeField;
        
        private string tablespacerefField;
        
        private string keyfieldscsvField;
        
        private string tablestatusmessageField;
        
        private bool issystemtableField;
        
        private bool issystemtableFieldSpecified;
        
        private string filterField;

        private fieldinterpretationtype[] tablesemanticinterpretationField;
        
        private string idField;
        
        private string groupField;
        
        private string shortdescriptionField;
        
        private string descriptionField;
        
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public schematypeField[] schema
        {
            get
            {
                return this.schemaField;
            }
            set
            {
                this.schemaField = value;
            }
        }
        
        [XmlElementAttribute("schema-xml")]
        public schemaxmltype schemaxml
        {
            get
            {
                return this.schemaxmlField;
            }
            set
            {
                this.schemaxmlField = value;
            }
        }
        
        [XmlElementAttribute("query-languages")]
        public string querylanguages
        {
            get
            {
                return this.querylanguagesField;
            }
            set
            {
                this.querylanguagesField = value;
            }
        }
        
        public string capabilities
        {
            get
            {
                return this.capabilitiesField;
            }
            set
            {
                this.capabilitiesField = value;
            }
        }
        
        public bool enabled
        {
            get
            {
                return this.enabledField;
            }
            set
            {
                this.enabledField = value;
            }
        }
        
        [XmlElementAttribute("required-client-capabilities")]
        public string requiredclientcapabilities
        {
            get
            {
                return this.requiredclientcapabilitiesField;
            }
            set
            {
                this.requiredclientcapabilitiesField = value;
            }
        }
        
        public string indices
        {
            get
            {
                return this.indicesField;
            }
            set
            {
                this.indicesField = value;
            }
        }
        
        [XmlElementAttribute("create-time")]
        public string createtime
        {
            get
            {
                return this.createtimeField;
            }
            set
            {
                this.createtimeField = value;
            }
        }
        
        [XmlElementAttribute("table-space-ref")]
        public string tablespaceref
        {
            get
            {
                return this.tablespacerefField;
            }
            set
            {
                this.tablespacerefField = value;
            }
        }
        
        [XmlElementAttribute("key-fields-csv")]
        public string keyfieldscsv
        {
            get
            {
                return this.keyfieldscsvField;
            }
            set
            {
                this.keyfieldscsvField = value;
            }
        }
        
        [XmlElementAttribute("table-status-message")]
        public string tablestatusmessage
        {
            get
            {
                return this.tablestatusmessageField;
            }
            set
            {
                this.tablestatusmessageField = value;
            }
        }
        
        [XmlElementAttribute("is-system-table")]
        public bool issystemtable
        {
            get
            {
                return this.issystemtableField;
            }
            set
            {
                this.issystemtableField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool issystemtableSpecified
        {
            get
            {
                return this.issystemtableFieldSpecified;
            }
            set
            {
                this.issystemtableFieldSpecified = value;
            }
        }
        
        public string filter
        {
            get
            {
                return this.filterField;
            }
            set
            {
                this.filterField = value;
            }
        }
        
        [XmlArrayAttribute("table-semantic-interpretation")]
        [XmlArrayItemAttribute("field-interpretation", IsNullable=false)]
        public fieldinterpretationtype[] tablesemanticinterpretation
        {
            get
            {
                return this.tablesemanticinterpretationField;
            }
            set
            {
                this.tablesemanticinterpretationField = value;
            }
        }
        
        [XmlAttributeAttribute()]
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
        
        [XmlAttributeAttribute()]
        public string group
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
        
        [XmlAttributeAttribute("short-description")]
        public string shortdescription
        {
            get
            {
                return this.shortdescriptionField;
            }
            set
            {
                this.shortdescriptionField = value;
            }
        }
        
        [XmlAttributeAttribute()]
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
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseExecquery
    {
        
        private schematypeField[] schemaField;
        
        private schemaxmltype schemaxmlField;
        
        private short qidField;
        
        private string channelidField;
        
        public responseExecquery()
        {
            this.channelidField = "_default-channel";
        }
        
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public schematypeField[] schema
        {
            get
            {
                return this.schemaField;
            }
            set
            {
                this.schemaField = value;
            }
        }
        
        [XmlElementAttribute("schema-xml")]
        public schemaxmltype schemaxml
        {
            get
            {
                return this.schemaxmlField;
            }
            set
            {
                this.schemaxmlField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public short qid
        {
            get
            {
                return this.qidField;
            }
            set
            {
                this.qidField = value;
            }
        }
        
        [XmlAttributeAttribute("channel-id")]
        [DefaultValueAttribute("_default-channel")]
        public string channelid
        {
            get
            {
                return this.channelidField;
            }
            set
            {
                this.channelidField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseFetchpublisherstatus
    {
        
        private long lastpublishedsnField;
        
        private bool lastpublishedsnFieldSpecified;
        
        private long lastpersistedsnField;
        
        private bool lastpersistedsnFieldSpecified;
        
        [XmlAttributeAttribute("last-published-sn")]
        public long lastpublishedsn
        {
            get
            {
                return this.lastpublishedsnField;
            }
            set
            {
                this.lastpublishedsnField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool lastpublishedsnSpecified
        {
            get
            {
                return this.lastpublishedsnFieldSpecified;
            }
            set
            {
                this.lastpublishedsnFieldSpecified = value;
            }
        }
        
        [XmlAttributeAttribute("last-persisted-sn")]
        public long lastpersistedsn
        {
            get
            {
                return this.lastpersistedsnField;
            }
            set
            {
                this.lastpersistedsnField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool lastpersistedsnSpecified
        {
            get
            {
                return this.lastpersistedsnFieldSpecified;
            }
            set
            {
                this.lastpersistedsnFieldSpecified = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseFetchqueryresults
    {
        
        private responseFetchqueryresultsEvent[] eventField;
        
        [XmlElementAttribute("event")]
        public responseFetchqueryresultsEvent[] @event
        {
            get
            {
                return this.eventField;
            }
            set
            {
                this.eventField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseFetchqueryresultsEvent
    {
        
        private object itemField;
        
        private ItemChoiceType1 itemElementNameField;
        
        private short qidField;
        
        [XmlElementAttribute("begin-delete", typeof(responseFetchqueryresultsEventBegindelete))]
        [XmlElementAttribute("begin-snapshot", typeof(responseFetchqueryresultsEventBeginsnapshot))]
        [XmlElementAttribute("end-agg-mark", typeof(responseFetchqueryresultsEventEndaggmark))]
        [XmlElementAttribute("end-delete", typeof(emptytype))]
        [XmlElementAttribute("end-snapshot", typeof(emptytype))]
        [XmlElementAttribute("query-exception", typeof(errortype))]
        [XmlElementAttribute("tuple-added", typeof(tupletype))]
        [XmlElementAttribute("tuple-removed", typeof(responseFetchqueryresultsEventTupleremoved))]
        [XmlElementAttribute("tuple-updated", typeof(tupletype))]
        [XmlChoiceIdentifierAttribute("ItemElementName")]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public ItemChoiceType1 ItemElementName
        {
            get
            {
                return this.itemElementNameField;
            }
            set
            {
                this.itemElementNameField = value;
            }
        }
        
        [XmlAttributeAttribute()]
        public short qid
        {
            get
            {
                return this.qidField;
            }
            set
            {
                this.qidField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseFetchqueryresultsEventBegindelete
    {
        
        private schematypeField[] schemaField;
        
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public schematypeField[] schema
        {
            get
            {
                return this.schemaField;
            }
            set
            {
                this.schemaField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    public class responseFetchqueryresultsEventBeginsnapshot
    {
        
        private schematypeField[] schemaField;
        
        private schemaxmltype schemaxmlField;
        
        [XmlArrayItemAttribute("field", IsNullable=false)]
        public schematypeField[] schema
        {
            get
            {
                return this.schemaField;
            }
            set
            {
                this.schemaField = value;
            }
        }
        
        [XmlElementAttribute("schema-xml")]
        public schemaxmltype schemaxml
        {
            get
            {
                return this.schemaxmlField;
            }
            set
            {
                this.schemaxmlField = value;
            }
        }
    }
}
