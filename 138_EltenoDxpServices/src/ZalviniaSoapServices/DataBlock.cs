namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A block of rows that a query manager job returned.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DataBlock
    {
        /// <remarks/>
        public string id;

        /// <remarks/>
        public bool endOfFile;
    }
}
