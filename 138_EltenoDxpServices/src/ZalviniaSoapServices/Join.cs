namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A join between two tables that the information model service found for an information link.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class Join : IMElement
    {
        /// <remarks/>
        public DataSourceElementPath[] targetTables;

        /// <remarks/>
        public bool defaultJoin;

        /// <remarks/>
        public JoinCondition joinCondition;
    }
}
