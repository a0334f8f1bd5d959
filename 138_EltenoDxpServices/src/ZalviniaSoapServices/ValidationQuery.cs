namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A query on a data source that tells the server whether cached data of an information link is still valid.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class ValidationQuery
    {
        /// <remarks/>
        public string dataSourceId;

        /// <remarks/>
        public string sqlQuery;
    }
}
