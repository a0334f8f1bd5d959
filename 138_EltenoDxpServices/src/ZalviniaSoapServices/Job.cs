namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A query manager job that loads the data of an information link.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class Job
    {
        /// <remarks/>
        public string jobId;

        /// <remarks/>
        public int formatter;
    }
}
