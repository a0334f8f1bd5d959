namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A transformation that keeps only distinct rows; it has no settings.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class DistinctTransformation : Transformation
    {
    }
}
