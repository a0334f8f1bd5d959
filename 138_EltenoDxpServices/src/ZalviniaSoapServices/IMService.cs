namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
	using System.Diagnostics;
	using System.ServiceModel;
	using System.Xml.Serialization;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="loadDataSourceElement", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class loadDataSourceElement {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DataSourceElementPath path;
		
		public loadDataSourceElement() {
		}
		
		public loadDataSourceElement(DataSourceElementPath path) {
			this.path = path;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="loadDataSourceElementResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class loadDataSourceElementResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DataSourceElement @return;
		
		public loadDataSourceElementResponse() {
		}
		
		public loadDataSourceElementResponse(DataSourceElement @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="loadElement", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class loadElement {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string elementID;
		
		public loadElement() {
		}
		
		public loadElement(string elementID) {
			this.elementID = elementID;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="loadElementResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class loadElementResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public IMElement @return;
		
		public loadElementResponse() {
		}
		
		public loadElementResponse(IMElement @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="addElement", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class addElement {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public IMElement element;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=1)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public bool ignoreWarnings;
		
		public addElement() {
		}
		
		public addElement(IMElement element, bool ignoreWarnings) {
			this.element = element;
			this.ignoreWarnings = ignoreWarnings;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="addElementResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class addElementResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public IMElement @return;
		
		public addElementResponse() {
		}
		
		public addElementResponse(IMElement @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="testRedirectFromId", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class testRedirectFromId {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string itemId;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=1)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string fromCatalog;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=2)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string toCatalog;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=3)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string fromSchema;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=4)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string toSchema;
		
		public testRedirectFromId() {
		}
		
		public testRedirectFromId(string itemId, string fromCatalog, string toCatalog, string fromSchema, string toSchema) {
			this.itemId = itemId;
			this.fromCatalog = fromCatalog;
			this.toCatalog = toCatalog;
			this.fromSchema = fromSchema;
			this.toSchema = toSchema;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="testRedirectFromIdResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class testRedirectFromIdResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string[] @return;
		
		public testRedirectFromIdResponse() {
		}
		
		public testRedirectFromIdResponse(string[] @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="addTableAlias", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class addTableAlias {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DataSourceElementPath path;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=1)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string aliasName;
		
		public addTableAlias() {
		}
		
		public addTableAlias(DataSourceElementPath path, string aliasName) {
			this.path = path;
			this.aliasName = aliasName;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="addTableAliasResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class addTableAliasResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DataSourceElement @return;
		
		public addTableAliasResponse() {
		}
		
		public addTableAliasResponse(DataSourceElement @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="loadElements", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class loadElements {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute("elementIds", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string[] elementIds;
		
		public loadElements() {
		}
		
		public loadElements(string[] elementIds) {
			this.elementIds = elementIds;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="loadElementsResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class loadElementsResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public IMElement[] @return;
		
		public loadElementsResponse() {
		}
		
		public loadElementsResponse(IMElement[] @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="redirectFromId", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class redirectFromId {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string itemId;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=1)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string fromCatalog;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=2)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string toCatalog;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=3)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string fromSchema;
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=4)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string toSchema;
		
		public redirectFromId() {
		}
		
		public redirectFromId(string itemId, string fromCatalog, string toCatalog, string fromSchema, string toSchema) {
			this.itemId = itemId;
			this.fromCatalog = fromCatalog;
			this.toCatalog = toCatalog;
			this.fromSchema = fromSchema;
			this.toSchema = toSchema;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="redirectFromIdResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class redirectFromIdResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public long @return;
		
		public redirectFromIdResponse() {
		}
		
		public redirectFromIdResponse(long @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="validateElements", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class validateElements {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute("elementIds", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string[] elementIds;
		
		public validateElements() {
		}
		
		public validateElements(string[] elementIds) {
			this.elementIds = elementIds;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="validateElementsResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class validateElementsResponse {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public ValidationResult[] @return;
		
		public validateElementsResponse() {
		}
		
		public validateElementsResponse(ValidationResult[] @return) {
			this.@return = @return;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
	[DebuggerStepThroughAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	[MessageContractAttribute(WrapperName="getSQL", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
	internal class getSQL {
		
		[MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
		[XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public InformationLink informationLink;
		
		public getSQL() {
		}
		
		public getSQL(InformationLink informationLink) {
			this.informationLink = informationLink;
		}
	}
}
