namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The outcome of validating one information model element.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class ValidationResult
    {
        /// <remarks/>
        public string elementId;

        /// <remarks/>
        public string attributeName;

        /// <remarks/>
        public string faultCode;

        /// <remarks/>
        public string faultLevel;

        /// <remarks/>
        public string LocalizedDescription;

        /// <remarks/>
        public string[] stringValue;

        /// <remarks/>
        public DataSourceElementPath[] joinedTables;

        /// <remarks/>
        public DataSourceElementPath[] notJoinedTables;

        /// <remarks/>
        public DataSourceElementPath dataSourceElement;
    }
}
