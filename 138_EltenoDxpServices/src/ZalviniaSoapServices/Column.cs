namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A column element of the information model: a calculation on data source columns, its aggregations and filter.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class Column : IMElement
    {
        /// <remarks/>
        public ColumnAggregationKey[] aggregationKeys;

        /// <remarks/>
        public string calculation;

        /// <remarks/>
        public DataSourceElementPath[] sourceColumns;

        /// <remarks/>
        public string dataType;

        /// <remarks/>
        public bool drillable;

        /// <remarks/>
        public string filterExpression;

        /// <remarks/>
        public DataSourceElementPath[] filterColumns;
    }
}
