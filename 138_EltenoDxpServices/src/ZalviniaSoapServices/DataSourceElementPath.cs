namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The path of an element (catalog, schema, table, column) inside a data source.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DataSourceElementPath
    {
        /// <remarks/>
        public string dataSourceId;

        /// <remarks/>
        public string dataSourceName;

        /// <remarks/>
        public string catalog;

        /// <remarks/>
        public string schema;

        /// <remarks/>
        public string table;

        /// <remarks/>
        public string tableAlias;

        /// <remarks/>
        public string column;

        /// <remarks/>
        public string procedure;

        /// <remarks/>
        public string procedureColumn;
    }
}
