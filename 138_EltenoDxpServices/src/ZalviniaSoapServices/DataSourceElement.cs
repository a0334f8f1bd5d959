namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>An element (catalog, schema, table, column) of a data source as the information model service lists it.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DataSourceElement
    {
        /// <remarks/>
        public DataSourceElementLabel label;

        /// <remarks/>
        public DataSourceElementAttribute[] attributes;
    }
}
