#pragma warning disable 1591

namespace Elteno.Dxp.Services.Exceptions {
    using System;
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ComponentModel;
    using Elteno.Dxp.Internal;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class ClientDeploymentException : FaultInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UserDirectoryWebServiceException))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PreferenceWebServiceException))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LoginWebServiceException))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LicenseWebServiceException))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ClientDeploymentException))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ClientManifestWebServiceException))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LibraryException))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IMFaultInfo))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InformationModelWebServiceException))]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract partial class FaultInfo {
        
        private string errorCodeField;
        
        private string messageField;
        
        private string stackTraceField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string errorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class InformationModelWebServiceException : IMFaultInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InformationModelWebServiceException))]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract partial class IMFaultInfo : FaultInfo {
        
        private string[] dataSourcesField;
        
        private Elteno.Dxp.Services.ZalviniaSoapServices.ValidationResult[] validationResultsField;
        
        [System.Xml.Serialization.XmlElementAttribute("dataSources", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string[] dataSources {
            get {
                return this.dataSourcesField;
            }
            set {
                this.dataSourcesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("validationResults", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Elteno.Dxp.Services.ZalviniaSoapServices.ValidationResult[] validationResults {
            get {
                return this.validationResultsField;
            }
            set {
                this.validationResultsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class LibraryException : FaultInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class ClientManifestWebServiceException : FaultInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class LicenseWebServiceException : FaultInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class LoginWebServiceException : FaultInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class PreferenceWebServiceException : FaultInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/faults.xsd", IsNullable=false)]
    [EltenoInternal()]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class UserDirectoryWebServiceException : FaultInfo {
    }
}

#pragma warning restore 1591
