namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The name and kind (catalog, schema, table, column, ...) of a data source element.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DataSourceElementLabel
    {
        /// <remarks/>
        public string name;

        /// <remarks/>
        public DataSourceElementType type;
    }
}
