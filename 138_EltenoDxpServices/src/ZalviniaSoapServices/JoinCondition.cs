namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The condition of a join or a procedure: the join type, the joined columns and a free-hand expression.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class JoinCondition
    {
        /// <remarks/>
        public string joinType;

        /// <remarks/>
        public DataSourceElementPath[] joinColumns;

        /// <remarks/>
        public string freehandExpression;
    }
}
