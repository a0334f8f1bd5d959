namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A filter element of the information model: a filter expression on data source columns.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class Filter : IMElement
    {
        /// <remarks/>
        public string filterExpression;

        /// <remarks/>
        public DataSourceElementPath[] filterColumns;
    }
}
