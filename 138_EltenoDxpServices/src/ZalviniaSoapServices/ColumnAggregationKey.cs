namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>An aggregation of a column element: its calculation and the data source columns it reads.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class ColumnAggregationKey
    {
        /// <remarks/>
        public string calculation;

        /// <remarks/>
        public DataSourceElementPath[] sourceColumns;
    }
}
