namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A data source element of the information model: connection, credentials, pool sizes and session commands.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DataSource : IMElement
    {
        /// <remarks/>
        public int batchSize;

        /// <remarks/>
        public string connectionUrl;

        /// <remarks/>
        public bool dataSourceAuthentication;

        /// <remarks/>
        public string dataSourceType;

        /// <remarks/>
        public int fetchSize;

        /// <remarks/>
        public string[] sessionOpenCommands;

        /// <remarks/>
        public string[] sessionCloseCommands;

        /// <remarks/>
        public string[] initializationCommands;

        /// <remarks/>
        public int maxConnections;

        /// <remarks/>
        public int minConnections;

        /// <remarks/>
        public string password;

        /// <remarks/>
        public string pingCommand;

        /// <remarks/>
        public string userName;

        /// <remarks/>
        public bool writeAllowed;

        /// <remarks/>
        public int credentialsTimeout;
    }
}
