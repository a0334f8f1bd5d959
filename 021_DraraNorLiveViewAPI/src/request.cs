using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using DraraNor.LiveView.API;

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
[XmlRootAttribute(Namespace="", IsNullable=false)]
public class request {
    
    private object itemField;
    
    private ItemChoiceType itemElementNameField;
    
    [XmlElementAttribute("cancel-query", typeof(requestCancelquery))]
    [XmlElementAttribute("check-permissions", typeof(requestCheckpermissions))]
    [XmlElementAttribute("close-publisher", typeof(requestClosepublisher))]
    [XmlElementAttribute("connect", typeof(requestConnect))]
    [XmlElementAttribute("delete-alert-rule", typeof(requestDeletealertrule))]
    [XmlElementAttribute("delete-workspace", typeof(requestDeleteworkspace))]
    [XmlElementAttribute("describe-query", typeof(requestDescribequery))]
    [XmlElementAttribute("describe-tables", typeof(requestDescribetables))]
    [XmlElementAttribute("disconnect", typeof(emptytype))]
    [XmlElementAttribute("exec-query", typeof(requestExecquery))]
    [XmlElementAttribute("fetch-publisher-status", typeof(requestFetchpublisherstatus))]
    [XmlElementAttribute("fetch-query-results", typeof(requestFetchqueryresults))]
    [XmlElementAttribute("get-alert-rule", typeof(requestGetalertrule))]
    [XmlElementAttribute("get-setable-known-alert-groups", typeof(emptytype))]
    [XmlElementAttribute("get-version", typeof(emptytype))]
    [XmlElementAttribute("get-workspace", typeof(requestGetworkspace))]
    [XmlElementAttribute("heartbeat", typeof(emptytype))]
    [XmlElementAttribute("register-publisher", typeof(requestRegisterpublisher))]
    [XmlElementAttribute("set-alert-rule", typeof(requestSetalertrule))]
    [XmlElementAttribute("set-server-state", typeof(requestSetserverstate))]
    [XmlElementAttribute("set-workspace", typeof(requestSetworkspace))]
    [XmlElementAttribute("validate-alert-rule", typeof(requestValidatealertrule))]
    [XmlChoiceIdentifierAttribute("ItemElementName")]
    public object Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public ItemChoiceType ItemElementName {
        get {
            return this.itemElementNameField;
        }
        set {
            this.itemElementNameField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestCheckpermissions {
    
    private requestCheckpermissionsPermission[] permissionField;
    
    [XmlElementAttribute("permission")]
    public requestCheckpermissionsPermission[] permission {
        get {
            return this.permissionField;
        }
        set {
            this.permissionField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestCheckpermissionsPermission {
    
    private string typeField;
    
    private string actionField;
    
    private string instanceField;
    
    [XmlAttributeAttribute()]
    public string type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string action {
        get {
            return this.actionField;
        }
        set {
            this.actionField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string instance {
        get {
            return this.instanceField;
        }
        set {
            this.instanceField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestConnect {
    
    private int timeoutmillisField;
    
    private clienttype clienttypeField;
    
    private string clientinfoField;

    public requestConnect() {
        this.timeoutmillisField = 0;
        this.clienttypeField = clienttype.polling;
    }
    
    [XmlAttributeAttribute("timeout-millis")]
    [DefaultValueAttribute(0)]
    public int timeoutmillis {
        get {
            return this.timeoutmillisField;
        }
        set {
            this.timeoutmillisField = value;
        }
    }
    
    [XmlAttributeAttribute("client-type")]
    [DefaultValueAttribute(clienttype.polling)]
    public clienttype clienttype {
        get {
            return this.clienttypeField;
        }
        set {
            this.clienttypeField = value;
        }
    }
    
    [XmlAttributeAttribute("client-info")]
    public string clientinfo {
        get {
            return this.clientinfoField;
        }
        set {
            this.clientinfoField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestDeletealertrule {
    
    private long idField;
    
    private bool idFieldSpecified;
    
    private string guidField;
    
    [XmlAttributeAttribute()]
    public long id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool idSpecified {
        get {
            return this.idFieldSpecified;
        }
        set {
            this.idFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string guid {
        get {
            return this.guidField;
        }
        set {
            this.guidField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestDeleteworkspace {
    
    private long idField;
    
    private bool idFieldSpecified;
    
    private string guidField;
    
    [XmlAttributeAttribute()]
    public long id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool idSpecified {
        get {
            return this.idFieldSpecified;
        }
        set {
            this.idFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string guid {
        get {
            return this.guidField;
        }
        set {
            this.guidField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestDescribequery {
    
    private bool includeinternalfieldsField;
    
    private string tablenameField;
    
    private string valueField;

    public requestDescribequery() {
        this.includeinternalfieldsField = false;
    }
    
    [XmlAttributeAttribute("include-internal-fields")]
    [DefaultValueAttribute(false)]
    public bool includeinternalfields {
        get {
            return this.includeinternalfieldsField;
        }
        set {
            this.includeinternalfieldsField = value;
        }
    }
    
    [XmlAttributeAttribute("table-name")]
    public string tablename {
        get {
            return this.tablenameField;
        }
        set {
            this.tablenameField = value;
        }
    }
    
    [XmlTextAttribute()]
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestExecquery {
    
    private short qidField;
    
    private bool qidFieldSpecified;
    
    private bool snapshotonlyField;
    
    private bool includeinternalfieldsField;
    
    private querytype querytypeField;
    
    private string tablenameField;
    
    private string channelidField;
    
    private string additionalpredicateField;
    
    private string valueField;
    
    public requestExecquery() {
        this.snapshotonlyField = true;
        this.includeinternalfieldsField = false;
        this.querytypeField = querytype.SNAPSHOT;
        this.channelidField = "_default-channel";
    }
    
    [XmlAttributeAttribute()]
    public short qid {
        get {
            return this.qidField;
        }
        set {
            this.qidField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool qidSpecified {
        get {
            return this.qidFieldSpecified;
        }
        set {
            this.qidFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute("snapshot-only")]
    [DefaultValueAttribute(true)]
    public bool snapshotonly {
        get {
            return this.snapshotonlyField;
        }
        set {
            this.snapshotonlyField = value;
        }
    }
    
    [XmlAttributeAttribute("include-internal-fields")]
    [DefaultValueAttribute(false)]
    public bool includeinternalfields {
        get {
            return this.includeinternalfieldsField;
        }
        set {
            this.includeinternalfieldsField = value;
        }
    }
    
    [XmlAttributeAttribute("query-type")]
    [DefaultValueAttribute(querytype.SNAPSHOT)]
    public querytype querytype {
        get {
            return this.querytypeField;
        }
        set {
            this.querytypeField = value;
        }
    }
    
    [XmlAttributeAttribute("table-name")]
    public string tablename {
        get {
            return this.tablenameField;
        }
        set {
            this.tablenameField = value;
        }
    }
    
    [XmlAttributeAttribute("channel-id")]
    [DefaultValueAttribute("_default-channel")]
    public string channelid {
        get {
            return this.channelidField;
        }
        set {
            this.channelidField = value;
        }
    }
    
    [XmlAttributeAttribute("additional-predicate")]
    public string additionalpredicate {
        get {
            return this.additionalpredicateField;
        }
        set {
            this.additionalpredicateField = value;
        }
    }
    
    [XmlTextAttribute()]
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestFetchqueryresults {
    
    private requestFetchqueryresultsQuery[] queryField;
    
    private int maxeventsField;
    
    private int maxwaitmillisField;
    
    public requestFetchqueryresults() {
        this.maxeventsField = 100;
        this.maxwaitmillisField = 1000;
    }
    
    [XmlElementAttribute("query")]
    public requestFetchqueryresultsQuery[] query {
        get {
            return this.queryField;
        }
        set {
            this.queryField = value;
        }
    }
    
    [XmlAttributeAttribute("max-events")]
    [DefaultValueAttribute(100)]
    public int maxevents {
        get {
            return this.maxeventsField;
        }
        set {
            this.maxeventsField = value;
        }
    }
    
    [XmlAttributeAttribute("max-wait-millis")]
    [DefaultValueAttribute(1000)]
    public int maxwaitmillis {
        get {
            return this.maxwaitmillisField;
        }
        set {
            this.maxwaitmillisField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestGetalertrule {
    
    private string userField;
    
    private long idField;
    
    private bool idFieldSpecified;
    
    private string guidField;
    
    [XmlAttributeAttribute()]
    public string user {
        get {
            return this.userField;
        }
        set {
            this.userField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public long id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool idSpecified {
        get {
            return this.idFieldSpecified;
        }
        set {
            this.idFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string guid {
        get {
            return this.guidField;
        }
        set {
            this.guidField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestGetworkspace {
    
    private string userField;
    
    private long idField;
    
    private bool idFieldSpecified;
    
    private string guidField;
    
    [XmlAttributeAttribute()]
    public string user {
        get {
            return this.userField;
        }
        set {
            this.userField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public long id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool idSpecified {
        get {
            return this.idFieldSpecified;
        }
        set {
            this.idFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string guid {
        get {
            return this.guidField;
        }
        set {
            this.guidField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestRegisterpublisher {
    
    private publisher publisherField;
    
    private long callBackMillisField;
    
    private bool callBackMillisFieldSpecified;
    
    private bool onlyChangesField;
    
    private bool onlyChangesFieldSpecified;
    
    private string channelidField;

    public requestRegisterpublisher() {
        this.channelidField = "_default-channel";
    }
    
    public publisher publisher {
        get {
            return this.publisherField;
        }
        set {
            this.publisherField = value;
        }
    }
    
    public long callBackMillis {
        get {
            return this.callBackMillisField;
        }
        set {
            this.callBackMillisField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool callBackMillisSpecified {
        get {
            return this.callBackMillisFieldSpecified;
        }
        set {
            this.callBackMillisFieldSpecified = value;
        }
    }
    
    public bool onlyChanges {
        get {
            return this.onlyChangesField;
        }
        set {
            this.onlyChangesField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool onlyChangesSpecified {
        get {
            return this.onlyChangesFieldSpecified;
        }
        set {
            this.onlyChangesFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute("channel-id")]
    [DefaultValueAttribute("_default-channel")]
    public string channelid {
        get {
            return this.channelidField;
        }
        set {
            this.channelidField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class requestSetalertrule {
    
    private alertrule alertruleField;
    
    [XmlElementAttribute("alert-rule")]
    public alertrule alertrule {
        get {
            return this.alertruleField;
        }
        set {
            this.alertruleField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
[XmlRootAttribute("alert-rule", Namespace="", IsNullable=false)]
public class alertrule {
    
    private string statusmessageField;
    
    private query alertqueryconfigField;
    
    private alerttype typeField;
    
    private string cronstringField;
    
    private string descriptionField;
    
    private string messagetemplateField;
    
    private versiontype versionField;
    
    private alertruleAction[] actionsField;
    
    private string nameField;
    
    private int severityField;
    
    private bool severityFieldSpecified;
    
    private int quiescenceField;
    
    private bool quiescenceFieldSpecified;
    
    private bool enabledField;
    
    private string ownerField;
    
    private System.DateTime createdField;
    
    private bool createdFieldSpecified;
    
    private System.DateTime lastupdatedField;
    
    private bool lastupdatedFieldSpecified;
    
    private string guidField;
    
    private statustype statusField;
    
    private int persistedversionField;
    
    private bool persistedversionFieldSpecified;
    
    private string alertgroupField;
    
    public alertrule() {
        this.typeField = alerttype.queryalert;
        this.enabledField = true;
        this.statusField = statustype.valid;
    }
    
    [XmlElementAttribute("status-message")]
    public string statusmessage {
        get {
            return this.statusmessageField;
        }
        set {
            this.statusmessageField = value;
        }
    }
    
    [XmlElementAttribute("alert-query-config")]
    public query alertqueryconfig {
        get {
            return this.alertqueryconfigField;
        }
        set {
            this.alertqueryconfigField = value;
        }
    }
    
    [DefaultValueAttribute(alerttype.queryalert)]
    public alerttype type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
    
    [XmlElementAttribute("cron-string")]
    public string cronstring {
        get {
            return this.cronstringField;
        }
        set {
            this.cronstringField = value;
        }
    }
    
    public string description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
    
    [XmlElementAttribute("message-template")]
    public string messagetemplate {
        get {
            return this.messagetemplateField;
        }
        set {
            this.messagetemplateField = value;
        }
    }
    
    public versiontype version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
    
    [XmlArrayItemAttribute("action", IsNullable=false)]
    public alertruleAction[] actions {
        get {
            return this.actionsField;
        }
        set {
            this.actionsField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public int severity {
        get {
            return this.severityField;
        }
        set {
            this.severityField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool severitySpecified {
        get {
            return this.severityFieldSpecified;
        }
        set {
            this.severityFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public int quiescence {
        get {
            return this.quiescenceField;
        }
        set {
            this.quiescenceField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool quiescenceSpecified {
        get {
            return this.quiescenceFieldSpecified;
        }
        set {
            this.quiescenceFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute()]
    [DefaultValueAttribute(true)]
    public bool enabled {
        get {
            return this.enabledField;
        }
        set {
            this.enabledField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string owner {
        get {
            return this.ownerField;
        }
        set {
            this.ownerField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public System.DateTime created {
        get {
            return this.createdField;
        }
        set {
            this.createdField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool createdSpecified {
        get {
            return this.createdFieldSpecified;
        }
        set {
            this.createdFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute("last-updated")]
    public System.DateTime lastupdated {
        get {
            return this.lastupdatedField;
        }
        set {
            this.lastupdatedField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool lastupdatedSpecified {
        get {
            return this.lastupdatedFieldSpecified;
        }
        set {
            this.lastupdatedFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string guid {
        get {
            return this.guidField;
        }
        set {
            this.guidField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    [DefaultValueAttribute(statustype.valid)]
    public statustype status {
        get {
            return this.statusField;
        }
        set {
            this.statusField = value;
        }
    }
    
    [XmlAttributeAttribute("persisted-version")]
    public int persistedversion {
        get {
            return this.persistedversionField;
        }
        set {
            this.persistedversionField = value;
        }
    }
    
    [XmlIgnoreAttribute()]
    public bool persistedversionSpecified {
        get {
            return this.persistedversionFieldSpecified;
        }
        set {
            this.persistedversionFieldSpecified = value;
        }
    }
    
    [XmlAttributeAttribute("alert-group")]
    public string alertgroup {
        get {
            return this.alertgroupField;
        }
        set {
            this.alertgroupField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class alertruleAction {
    
    private string descriptionField;
    
    private object itemField;
    
    private bool enabledField;
    
    public alertruleAction() {
        this.enabledField = true;
    }
    
    public string description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
    
    [XmlElementAttribute("delete-alert", typeof(alertruleActionDeletealert))]
    [XmlElementAttribute("exec-java", typeof(alertruleActionExecjava))]
    [XmlElementAttribute("exec-os-command", typeof(alertruleActionExecoscommand))]
    [XmlElementAttribute("invoke-HTTP", typeof(alertruleActionInvokeHTTP))]
    [XmlElementAttribute("lv-publish-alert", typeof(alertruleActionLvpublishalert))]
    [XmlElementAttribute("publish-alert", typeof(alertruleActionPublishalert))]
    [XmlElementAttribute("send-email", typeof(alertruleActionSendemail))]
    [XmlElementAttribute("send-tuple", typeof(alertruleActionSendtuple))]
    public object Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    [DefaultValueAttribute(true)]
    public bool enabled {
        get {
            return this.enabledField;
        }
        set {
            this.enabledField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class alertruleActionDeletealert {
    
    private string tableField;
    
    private string deletepredicateField;
    
    private string additionalpredicateField;
    
    public string table {
        get {
            return this.tableField;
        }
        set {
            this.tableField = value;
        }
    }
    
    [XmlElementAttribute("delete-predicate")]
    public string deletepredicate {
        get {
            return this.deletepredicateField;
        }
        set {
            this.deletepredicateField = value;
        }
    }
    
    [XmlElementAttribute("additional-predicate")]
    public string additionalpredicate {
        get {
            return this.additionalpredicateField;
        }
        set {
            this.additionalpredicateField = value;
        }
    }
}

[GeneratedCode("xsd", "0.0.0.0")]
[Serializable()]
[DebuggerStepThrough()]
[DesignerCategoryAttribute("code")]
[XmlTypeAttribute(AnonymousType=true)]
public class alertruleActionExecjava {
    
    private alertruleActionExecjavaParameter[] parametersField;
    
    private string classField;
    
    [XmlArrayItemAttribute("parameter", IsNullable=false)]
    public alertruleActionExecjavaParameter[] parameters {
        get {
            return this.parametersField;
        }
        set {
            this.parametersField = value;
        }
    }
    
    [XmlAttributeAttribute()]
    public string @class {
        get {
            return this.classField;
        }
        set {
            this.classField = value;
        }
    }
}
