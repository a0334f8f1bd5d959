namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A reference from an information link to one of its elements (column, filter, procedure).</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class ElementReference
    {
        /// <remarks/>
        public string elementId;

        /// <remarks/>
        public bool hidden;

        /// <remarks/>
        public int promptGroup;

        /// <remarks/>
        public Property[] properties;
    }
}
