namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>A named parameter of an information link with its values.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class Parameter
    {
        /// <remarks/>
        public string parameterId;

        /// <remarks/>
        public string elementId;

        /// <remarks/>
        public string description;

        /// <remarks/>
        public string dataType;

        /// <remarks/>
        public string expression;

        /// <remarks/>
        public bool nullable;

        /// <remarks/>
        public string promptType;

        /// <remarks/>
        public string[] values;

        /// <remarks/>
        public Parameter[] parameters;

        /// <remarks/>
        public string attachmentId;
    }
}
