namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>An element of the information model (column, filter, procedure, join, information link, ...).</summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InformationLink))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class IMElement
    {
        /// <remarks/>
        public string id;

        /// <remarks/>
        public string name;

        /// <remarks/>
        public string description;

        /// <remarks/>
        public string parentId;

        /// <remarks/>
        public string path;
    }
}
