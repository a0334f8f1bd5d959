namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>How a job of the query manager runs.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class JobConfiguration
    {
        /// <remarks/>
        public string includeHeaderRows;

        /// <remarks/>
        public int formatter;

        /// <remarks/>
        public int blockSize;
    }
}
