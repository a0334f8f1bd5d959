namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A result column of a query procedure.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class ProcedureResultColumn
    {
        /// <remarks/>
        public string name;

        /// <remarks/>
        public string description;

        /// <remarks/>
        public string dataType;

        /// <remarks/>
        public string sourceName;
    }
}
