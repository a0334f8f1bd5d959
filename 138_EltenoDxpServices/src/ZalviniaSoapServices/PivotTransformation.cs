namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A pivot transformation of the rows an information link returns.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class PivotTransformation : Transformation
    {
        /// <remarks/>
        public string[] keyRefs;

        /// <remarks/>
        public string[] categoryRefs;

        /// <remarks/>
        public PivotAggregation[] dataColumns;

        /// <remarks/>
        public PivotAggregation[] additionalColumns;

        /// <remarks/>
        public string columnNamingPattern;
    }
}
