namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A kind of data source that the server supports.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DataSourceType
    {
        /// <remarks/>
        public string typeName;

        /// <remarks/>
        public string displayName;

        /// <remarks/>
        public string urlPattern;

        /// <remarks/>
        public string pingCommand;

        /// <remarks/>
        public string usernamePassword;

        /// <remarks/>
        public string userAuthentication;

        /// <remarks/>
        public int fetchSize;

        /// <remarks/>
        public int batchSize;

        /// <remarks/>
        public int credentialsTimeout;

        /// <remarks/>
        public string authenticationMethod;
    }
}
