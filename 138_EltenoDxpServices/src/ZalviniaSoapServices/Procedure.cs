namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A stored procedure element of the information model (pre, post or query procedure).</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class Procedure : IMElement
    {
        /// <remarks/>
        public DataSourceElementPath sourceProcedure;

        /// <remarks/>
        public JoinCondition joinCondition;

        /// <remarks/>
        public Parameter[] parameters;

        /// <remarks/>
        public ProcedureResultColumn[] resultColumns;

        /// <remarks/>
        public bool includeAllResultColumns;

        /// <remarks/>
        public string procedureType;
    }
}
