namespace Elteno.Dxp.Data.Adapters.Odbc.API {
    using System.Runtime.Serialization;

    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AdapterModel", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd")]
    internal class AdapterModel : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private AdapterId AdapterIdField;
        
        private ModelTypes ModelField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal AdapterId AdapterId {
            get {
                return this.AdapterIdField;
            }
            set {
                this.AdapterIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal ModelTypes Model {
            get {
                return this.ModelField;
            }
            set {
                this.ModelField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ModelTypes", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd", ItemName="OdbcModel")]
    internal class ModelTypes : System.Collections.Generic.List<OdbcAdapterModel> {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="OdbcAdapterModel", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd")]
    internal class OdbcAdapterModel : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string DriverMatchExpressionField;
        
        private FunctionDeclarations FunctionsField;
        
        private ResultLimitation ResultLimitationField;
        
        private ColumnStrategy ColumnStrategyField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal string DriverMatchExpression {
            get {
                return this.DriverMatchExpressionField;
            }
            set {
                this.DriverMatchExpressionField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        internal FunctionDeclarations Functions {
            get {
                return this.FunctionsField;
            }
            set {
                this.FunctionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal ResultLimitation ResultLimitation {
            get {
                return this.ResultLimitationField;
            }
            set {
                this.ResultLimitationField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        internal ColumnStrategy ColumnStrategy {
            get {
                return this.ColumnStrategyField;
            }
            set {
                this.ColumnStrategyField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="FunctionDeclarations", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd", ItemName="Function")]
    internal class FunctionDeclarations : System.Collections.Generic.List<FunctionDeclaration> {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FunctionDeclaration", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd")]
    internal class FunctionDeclaration : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string NameField;
        
        private string DisplayNameField;
        
        private FunctionSignatures SignaturesField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        internal string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=1)]
        internal string DisplayName {
            get {
                return this.DisplayNameField;
            }
            set {
                this.DisplayNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=2)]
        internal FunctionSignatures Signatures {
            get {
                return this.SignaturesField;
            }
            set {
                this.SignaturesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="FunctionSignatures", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd", ItemName="Signature")]
    internal class FunctionSignatures : System.Collections.Generic.List<FunctionSignature> {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="FunctionSignature", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd")]
    internal class FunctionSignature : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private DataValueType ReturnTypeField;
        
        private FunctionParameters ParametersField;
        
        /// <remarks/>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        internal DataValueType ReturnType {
            get {
                return this.ReturnTypeField;
            }
            set {
                this.ReturnTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false, Order=1)]
        internal FunctionParameters Parameters {
            get {
                return this.ParametersField;
            }
            set {
                this.ParametersField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="FunctionParameters", Namespace="https://elteno.tibco.com/Data/Adapters/API/v1/AdapterModel.xsd", ItemName="Parameter")]
    internal class FunctionParameters : System.Collections.Generic.List<DataValueType> {
    }
}
