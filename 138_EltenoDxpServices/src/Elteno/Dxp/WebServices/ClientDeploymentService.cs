namespace Elteno.Dxp.WebServices {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using Elteno.Dxp.Services;
    using Elteno.Dxp.Internal;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ClientDeploymentServiceSoapBinding", Namespace="http://www.springframework.org/schema/beans")]
    [global::Elteno.Dxp.Internal.EltenoInternalAttribute()]
    public class ClientDeploymentService : SessionEnabledSoapClient 
    {
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        public ClientDeploymentService() {
        }
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://deployment.example/ws/2009/05/deployment.xsd", ResponseNamespace="http://deployment.example/ws/2009/05/deployment.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void deployWorkspace([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string version, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string description, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] bool forceUpdate) {
            this.Invoke("deployWorkspace", new object[] {
                        version,
                        description,
                        forceUpdate});
        }
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://deployment.example/ws/2009/05/deployment.xsd", ResponseNamespace="http://deployment.example/ws/2009/05/deployment.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ClientDistribution addFile([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string attachmentID) {
            object[] results = this.Invoke("addFile", new object[] {
                        attachmentID});
            return ((ClientDistribution)(results[0]));
        }
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://deployment.example/ws/2009/05/deployment.xsd", ResponseNamespace="http://deployment.example/ws/2009/05/deployment.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DistributionInfo getDistributionMetaData([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string area) {
            object[] results = this.Invoke("getDistributionMetaData", new object[] {
                        area});
            return ((DistributionInfo)(results[0]));
        }
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://deployment.example/ws/2009/05/deployment.xsd", ResponseNamespace="http://deployment.example/ws/2009/05/deployment.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string getPackage([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string packageID) {
            object[] results = this.Invoke("getPackage", new object[] {
                        packageID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://deployment.example/ws/2009/05/deployment.xsd", ResponseNamespace="http://deployment.example/ws/2009/05/deployment.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ClientDistribution getDistribution([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string area) {
            object[] results = this.Invoke("getDistribution", new object[] {
                        area});
            return ((ClientDistribution)(results[0]));
        }
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://deployment.example/ws/2009/05/deployment.xsd", ResponseNamespace="http://deployment.example/ws/2009/05/deployment.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ClientDistribution createWorkspace([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string area) {
            object[] results = this.Invoke("createWorkspace", new object[] {
                        area});
            return ((ClientDistribution)(results[0]));
        }
        
        /// <remarks/>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://deployment.example/ws/2009/05/deployment.xsd", ResponseNamespace="http://deployment.example/ws/2009/05/deployment.xsd", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] getDeploymentAreas() {
            object[] results = this.Invoke("getDeploymentAreas", new object[0]);
            return ((string[])(results[0]));
        }
    }
}
