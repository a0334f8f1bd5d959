namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A category of the library sidebar with its items.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/12/library.xsd")]
    public partial class librarySidebarCategory
    {
    }
}
