namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    using System;

    using System.CodeDom.Compiler;

    using System.Diagnostics;

    using System.ComponentModel;

    using System.Xml.Serialization;

    using System.ServiceModel;

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThrough]
    [XmlType(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [Elteno.Dxp.Internal.EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FaultInfo {
        
        private string errorCodeField;
        
        private string messageField;
        
        private string stackTraceField;
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=2)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string stackTrace {
            get {
                return this.stackTraceField;
            }
            set {
                this.stackTraceField = value;
            }
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThrough]
    [XmlType(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    [Elteno.Dxp.Internal.EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class IMFaultInfo : FaultInfo {
        
        private string[] dataSourcesField;
        
        private ValidationResult[] validationResultsField;
        
        private DataSourceStatus[] dataSourceStatusField;
        
        [XmlElement("dataSources", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=0)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string[] dataSources {
            get {
                return this.dataSourcesField;
            }
            set {
                this.dataSourcesField = value;
            }
        }
        
        [XmlElement("validationResults", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=1)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ValidationResult[] validationResults {
            get {
                return this.validationResultsField;
            }
            set {
                this.validationResultsField = value;
            }
        }
        
        [XmlArray(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=2)]
        [XmlArrayItem("dataSourceStatus", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DataSourceStatus[] dataSourceStatuses {
            get {
                return this.dataSourceStatusField;
            }
            set {
                this.dataSourceStatusField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="clearAllPermissions", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class clearAllPermissions {
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        public string item;
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=1)]
        public bool recursive;
        
        public clearAllPermissions() {
        }
        
        public clearAllPermissions(string item, bool recursive) {
            this.item = item;
            this.recursive = recursive;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="clearAllPermissionsResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class clearAllPermissionsResponse {
        
        public clearAllPermissionsResponse() {
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [DebuggerStepThrough]
    [XmlType(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    [Elteno.Dxp.Internal.EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class AccessControlEntry {
        
        private EltenoPrincipal principalField;
        
        private string itemField;

        private string inheritedFromField;
        
        private Permission[] permissionsField;
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public EltenoPrincipal principal {
            get {
                return this.principalField;
            }
            set {
                this.principalField = value;
            }
        }
        
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, Order = 2)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string inheritedFrom {
            get {
                return this.inheritedFromField;
            }
            set {
                this.inheritedFromField = value;
            }
        }

        [XmlElement("permissions", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Permission[] permissions {
            get {
                return this.permissionsField;
            }
            set {
                this.permissionsField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="getEffectivePermissions", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class getEffectivePermissions {
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        public string item;
        
        public getEffectivePermissions() {
        }
        
        public getEffectivePermissions(string item) {
            this.item = item;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="getEffectivePermissionsResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class getEffectivePermissionsResponse {
        
        [XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        public AccessControlEntry[] @return;
        
        public getEffectivePermissionsResponse() {
        }
        
        public getEffectivePermissionsResponse(AccessControlEntry[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="setPermissions", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class setPermissions {
        
        [XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=0)]
        public string item;
        
        [XmlElementAttribute("aces", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd", Order=1)]
        public AccessControlEntry[] aces;
        
        public setPermissions() {
        }
        
        public setPermissions(string item, AccessControlEntry[] aces) {
            this.item = item;
            this.aces = aces;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="setPermissionsResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/12/library.xsd", IsWrapped=true)]
    internal class setPermissionsResponse {
        
        public setPermissionsResponse() {
        }
    }

    #region Client
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    internal class ElementManagerServiceClient : System.ServiceModel.ClientBase<ElementManagerService>, ElementManagerService {
        
        public ElementManagerServiceClient() : 
                base(ElementManagerServiceClient.GetDefaultBinding(), ElementManagerServiceClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.ElementManagerServicePort.ToString();
        }
        
        public ElementManagerServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(ElementManagerServiceClient.GetBindingForEndpoint(endpointConfiguration), ElementManagerServiceClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ElementManagerServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(ElementManagerServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ElementManagerServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(ElementManagerServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ElementManagerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        updateElementResponse ElementManagerService.updateElement(updateElement request) {
            return base.Channel.updateElement(request);
        }
        
        public IMElement updateElement(IMElement element, bool ignoreWarnings) {
            updateElement inValue = new updateElement();
            inValue.element = element;
            inValue.ignoreWarnings = ignoreWarnings;
            updateElementResponse retVal = ((ElementManagerService)(this)).updateElement(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updateElementResponse> ElementManagerService.updateElementAsync(updateElement request) {
            return base.Channel.updateElementAsync(request);
        }
        
        public System.Threading.Tasks.Task<updateElementResponse> updateElementAsync(IMElement element, bool ignoreWarnings) {
            updateElement inValue = new updateElement();
            inValue.element = element;
            inValue.ignoreWarnings = ignoreWarnings;
            return ((ElementManagerService)(this)).updateElementAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        findJoinsResponse ElementManagerService.findJoins(findJoins request) {
            return base.Channel.findJoins(request);
        }
        
        public Join[] findJoins(InformationLink informationLink) {
            findJoins inValue = new findJoins();
            inValue.informationLink = informationLink;
            findJoinsResponse retVal = ((ElementManagerService)(this)).findJoins(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<findJoinsResponse> ElementManagerService.findJoinsAsync(findJoins request) {
            return base.Channel.findJoinsAsync(request);
        }
        
        public System.Threading.Tasks.Task<findJoinsResponse> findJoinsAsync(InformationLink informationLink) {
            findJoins inValue = new findJoins();
            inValue.informationLink = informationLink;
            return ((ElementManagerService)(this)).findJoinsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getDependentElementsForAliasesResponse ElementManagerService.getDependentElementsForAliases(getDependentElementsForAliases request) {
            return base.Channel.getDependentElementsForAliases(request);
        }
        
        public TableAliasDependencies[] getDependentElementsForAliases(DataSourceElementPath[] pathList) {
            getDependentElementsForAliases inValue = new getDependentElementsForAliases();
            inValue.pathList = pathList;
            getDependentElementsForAliasesResponse retVal = ((ElementManagerService)(this)).getDependentElementsForAliases(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getDependentElementsForAliasesResponse> ElementManagerService.getDependentElementsForAliasesAsync(getDependentElementsForAliases request) {
            return base.Channel.getDependentElementsForAliasesAsync(request);
        }
        
        public System.Threading.Tasks.Task<getDependentElementsForAliasesResponse> getDependentElementsForAliasesAsync(DataSourceElementPath[] pathList) {
            getDependentElementsForAliases inValue = new getDependentElementsForAliases();
            inValue.pathList = pathList;
            return ((ElementManagerService)(this)).getDependentElementsForAliasesAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadDataSourceElementResponse ElementManagerService.loadDataSourceElement(loadDataSourceElement request) {
            return base.Channel.loadDataSourceElement(request);
        }
        
        public DataSourceElement loadDataSourceElement(DataSourceElementPath path) {
            loadDataSourceElement inValue = new loadDataSourceElement();
            inValue.path = path;
            loadDataSourceElementResponse retVal = ((ElementManagerService)(this)).loadDataSourceElement(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadDataSourceElementResponse> ElementManagerService.loadDataSourceElementAsync(loadDataSourceElement request) {
            return base.Channel.loadDataSourceElementAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadDataSourceElementResponse> loadDataSourceElementAsync(DataSourceElementPath path) {
            loadDataSourceElement inValue = new loadDataSourceElement();
            inValue.path = path;
            return ((ElementManagerService)(this)).loadDataSourceElementAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadElementResponse ElementManagerService.loadElement(loadElement request) {
            return base.Channel.loadElement(request);
        }
        
        public IMElement loadElement(string elementID) {
            loadElement inValue = new loadElement();
            inValue.elementID = elementID;
            loadElementResponse retVal = ((ElementManagerService)(this)).loadElement(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadElementResponse> ElementManagerService.loadElementAsync(loadElement request) {
            return base.Channel.loadElementAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadElementResponse> loadElementAsync(string elementID) {
            loadElement inValue = new loadElement();
            inValue.elementID = elementID;
            return ((ElementManagerService)(this)).loadElementAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addElementResponse ElementManagerService.addElement(addElement request) {
            return base.Channel.addElement(request);
        }
        
        public IMElement addElement(IMElement element, bool ignoreWarnings) {
            addElement inValue = new addElement();
            inValue.element = element;
            inValue.ignoreWarnings = ignoreWarnings;
            addElementResponse retVal = ((ElementManagerService)(this)).addElement(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addElementResponse> ElementManagerService.addElementAsync(addElement request) {
            return base.Channel.addElementAsync(request);
        }
        
        public System.Threading.Tasks.Task<addElementResponse> addElementAsync(IMElement element, bool ignoreWarnings) {
            addElement inValue = new addElement();
            inValue.element = element;
            inValue.ignoreWarnings = ignoreWarnings;
            return ((ElementManagerService)(this)).addElementAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        testRedirectFromIdResponse ElementManagerService.testRedirectFromId(testRedirectFromId request) {
            return base.Channel.testRedirectFromId(request);
        }
        
        public string[] testRedirectFromId(string itemId, string fromCatalog, string toCatalog, string fromSchema, string toSchema) {
            testRedirectFromId inValue = new testRedirectFromId();
            inValue.itemId = itemId;
            inValue.fromCatalog = fromCatalog;
            inValue.toCatalog = toCatalog;
            inValue.fromSchema = fromSchema;
            inValue.toSchema = toSchema;
            testRedirectFromIdResponse retVal = ((ElementManagerService)(this)).testRedirectFromId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<testRedirectFromIdResponse> ElementManagerService.testRedirectFromIdAsync(testRedirectFromId request) {
            return base.Channel.testRedirectFromIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<testRedirectFromIdResponse> testRedirectFromIdAsync(string itemId, string fromCatalog, string toCatalog, string fromSchema, string toSchema) {
            testRedirectFromId inValue = new testRedirectFromId();
            inValue.itemId = itemId;
            inValue.fromCatalog = fromCatalog;
            inValue.toCatalog = toCatalog;
            inValue.fromSchema = fromSchema;
            inValue.toSchema = toSchema;
            return ((ElementManagerService)(this)).testRedirectFromIdAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        addTableAliasResponse ElementManagerService.addTableAlias(addTableAlias request) {
            return base.Channel.addTableAlias(request);
        }
        
        public DataSourceElement addTableAlias(DataSourceElementPath path, string aliasName) {
            addTableAlias inValue = new addTableAlias();
            inValue.path = path;
            inValue.aliasName = aliasName;
            addTableAliasResponse retVal = ((ElementManagerService)(this)).addTableAlias(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<addTableAliasResponse> ElementManagerService.addTableAliasAsync(addTableAlias request) {
            return base.Channel.addTableAliasAsync(request);
        }
        
        public System.Threading.Tasks.Task<addTableAliasResponse> addTableAliasAsync(DataSourceElementPath path, string aliasName) {
            addTableAlias inValue = new addTableAlias();
            inValue.path = path;
            inValue.aliasName = aliasName;
            return ((ElementManagerService)(this)).addTableAliasAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        loadElementsResponse ElementManagerService.loadElements(loadElements request) {
            return base.Channel.loadElements(request);
        }
        
        public IMElement[] loadElements(string[] elementIds) {
            loadElements inValue = new loadElements();
            inValue.elementIds = elementIds;
            loadElementsResponse retVal = ((ElementManagerService)(this)).loadElements(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<loadElementsResponse> ElementManagerService.loadElementsAsync(loadElements request) {
            return base.Channel.loadElementsAsync(request);
        }
        
        public System.Threading.Tasks.Task<loadElementsResponse> loadElementsAsync(string[] elementIds) {
            loadElements inValue = new loadElements();
            inValue.elementIds = elementIds;
            return ((ElementManagerService)(this)).loadElementsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        redirectFromIdResponse ElementManagerService.redirectFromId(redirectFromId request) {
            return base.Channel.redirectFromId(request);
        }
        
        public long redirectFromId(string itemId, string fromCatalog, string toCatalog, string fromSchema, string toSchema) {
            redirectFromId inValue = new redirectFromId();
            inValue.itemId = itemId;
            inValue.fromCatalog = fromCatalog;
            inValue.toCatalog = toCatalog;
            inValue.fromSchema = fromSchema;
            inValue.toSchema = toSchema;
            redirectFromIdResponse retVal = ((ElementManagerService)(this)).redirectFromId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<redirectFromIdResponse> ElementManagerService.redirectFromIdAsync(redirectFromId request) {
            return base.Channel.redirectFromIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<redirectFromIdResponse> redirectFromIdAsync(string itemId, string fromCatalog, string toCatalog, string fromSchema, string toSchema) {
            redirectFromId inValue = new redirectFromId();
            inValue.itemId = itemId;
            inValue.fromCatalog = fromCatalog;
            inValue.toCatalog = toCatalog;
            inValue.fromSchema = fromSchema;
            inValue.toSchema = toSchema;
            return ((ElementManagerService)(this)).redirectFromIdAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        validateElementsResponse ElementManagerService.validateElements(validateElements request) {
            return base.Channel.validateElements(request);
        }
        
        public ValidationResult[] validateElements(string[] elementIds) {
            validateElements inValue = new validateElements();
            inValue.elementIds = elementIds;
            validateElementsResponse retVal = ((ElementManagerService)(this)).validateElements(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<validateElementsResponse> ElementManagerService.validateElementsAsync(validateElements request) {
            return base.Channel.validateElementsAsync(request);
        }
        
        public System.Threading.Tasks.Task<validateElementsResponse> validateElementsAsync(string[] elementIds) {
            validateElements inValue = new validateElements();
            inValue.elementIds = elementIds;
            return ((ElementManagerService)(this)).validateElementsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSQLResponse ElementManagerService.getSQL(getSQL request) {
            return base.Channel.getSQL(request);
        }
        
        public EditableSql[] getSQL(InformationLink informationLink) {
            getSQL inValue = new getSQL();
            inValue.informationLink = informationLink;
            getSQLResponse retVal = ((ElementManagerService)(this)).getSQL(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<getSQLResponse> ElementManagerService.getSQLAsync(getSQL request) {
            return base.Channel.getSQLAsync(request);
        }
        
        public System.Threading.Tasks.Task<getSQLResponse> getSQLAsync(InformationLink informationLink) {
            getSQL inValue = new getSQL();
            inValue.informationLink = informationLink;
            return ((ElementManagerService)(this)).getSQLAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listDataSourceElementsResponse ElementManagerService.listDataSourceElements(listDataSourceElements request) {
            return base.Channel.listDataSourceElements(request);
        }
        
        public DataSourceElement[] listDataSourceElements(DataSourceElementPath path) {
            listDataSourceElements inValue = new listDataSourceElements();
            inValue.path = path;
            listDataSourceElementsResponse retVal = ((ElementManagerService)(this)).listDataSourceElements(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listDataSourceElementsResponse> ElementManagerService.listDataSourceElementsAsync(listDataSourceElements request) {
            return base.Channel.listDataSourceElementsAsync(request);
        }
        
        public System.Threading.Tasks.Task<listDataSourceElementsResponse> listDataSourceElementsAsync(DataSourceElementPath path) {
            listDataSourceElements inValue = new listDataSourceElements();
            inValue.path = path;
            return ((ElementManagerService)(this)).listDataSourceElementsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        listDataSourceTypesResponse ElementManagerService.listDataSourceTypes(listDataSourceTypes request) {
            return base.Channel.listDataSourceTypes(request);
        }
        
        public DataSourceType[] listDataSourceTypes() {
            listDataSourceTypes inValue = new listDataSourceTypes();
            listDataSourceTypesResponse retVal = ((ElementManagerService)(this)).listDataSourceTypes(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<listDataSourceTypesResponse> ElementManagerService.listDataSourceTypesAsync(listDataSourceTypes request) {
            return base.Channel.listDataSourceTypesAsync(request);
        }
        
        public System.Threading.Tasks.Task<listDataSourceTypesResponse> listDataSourceTypesAsync() {
            listDataSourceTypes inValue = new listDataSourceTypes();
            return ((ElementManagerService)(this)).listDataSourceTypesAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        updateDataSourceResponse ElementManagerService.updateDataSource(updateDataSource request) {
            return base.Channel.updateDataSource(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<updateDataSourceResponse> ElementManagerService.updateDataSourceAsync(updateDataSource request) {
            return base.Channel.updateDataSourceAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        testUpdateDataSourceResponse ElementManagerService.testUpdateDataSource(testUpdateDataSource request) {
            return base.Channel.testUpdateDataSource(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<testUpdateDataSourceResponse> ElementManagerService.testUpdateDataSourceAsync(testUpdateDataSource request) {
            return base.Channel.testUpdateDataSourceAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        removeTableAliasesResponse ElementManagerService.removeTableAliases(removeTableAliases request) {
            return base.Channel.removeTableAliases(request);
        }
        
        public void removeTableAliases(DataSourceElementPath[] pathList) {
            removeTableAliases inValue = new removeTableAliases();
            inValue.pathList = pathList;
            ((ElementManagerService)(this)).removeTableAliases(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<removeTableAliasesResponse> ElementManagerService.removeTableAliasesAsync(removeTableAliases request) {
            return base.Channel.removeTableAliasesAsync(request);
        }
        
        public System.Threading.Tasks.Task<removeTableAliasesResponse> removeTableAliasesAsync(DataSourceElementPath[] pathList) {
            removeTableAliases inValue = new removeTableAliases();
            inValue.pathList = pathList;
            return ((ElementManagerService)(this)).removeTableAliasesAsync(inValue);
        }
        
        /// <summary>
        /// Opens the client asynchronously.
        /// </summary>
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        /// <summary>
        /// Closes the client asynchronously.
        /// </summary>
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }

        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ElementManagerServicePort)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ElementManagerServicePort)) {
                return new System.ServiceModel.EndpointAddress("http://library.example/elteno/ws/ElementManagerService");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return ElementManagerServiceClient.GetBindingForEndpoint(EndpointConfiguration.ElementManagerServicePort);
        }

        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return ElementManagerServiceClient.GetEndpointAddress(EndpointConfiguration.ElementManagerServicePort);
        }

        public enum EndpointConfiguration {
            
            ElementManagerServicePort,
        }
    }
    #endregion
}
