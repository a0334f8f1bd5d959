namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The base of the transformations an information link may apply to its rows.</summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(PivotTransformation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DistinctTransformation))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class Transformation
    {
    }
}
