namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The state of a data source that a fault reports.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DataSourceStatus
    {
        /// <remarks/>
        public string dataSourceId;

        /// <remarks/>
        public string dataSourceName;

        /// <remarks/>
        public bool needsCredentials;

        /// <remarks/>
        public bool authenticationEnabled;

        /// <remarks/>
        public string authenticationMethod;

        /// <remarks/>
        public string issuer;

        /// <remarks/>
        public string resource;

        /// <remarks/>
        public string scope;
    }
}
