namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A column of a pivot transformation with the aggregation applied to it.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class PivotAggregation
    {
        /// <remarks/>
        public string columnRef;

        /// <remarks/>
        public string aggregationType;
    }
}
