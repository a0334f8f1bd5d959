namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>How the server caches the data of an information link.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class CacheSettings
    {
        /// <remarks/>
        public bool cacheable;

        /// <remarks/>
        public int cacheTimeout;

        /// <remarks/>
        public ValidationQuery[] cacheValidationQueries;
    }
}
