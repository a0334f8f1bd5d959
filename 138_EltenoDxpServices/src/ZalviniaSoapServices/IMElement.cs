namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>An element of the information model (column, filter, procedure, join, information link, ...).</summary>
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InformationLink))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Column))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Filter))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Folder))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Join))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Procedure))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DataSource))]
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

        /// <remarks/>
        public Property[] properties;
    }
}
