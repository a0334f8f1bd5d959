namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The SQL of one query of an information link, as the user may edit it.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class EditableSql
    {
        /// <remarks/>
        public string dataSourceId;

        /// <remarks/>
        public string generatedQuery;

        /// <remarks/>
        public string modifiedQuery;

        /// <remarks/>
        public string[] generatedPreCommands;

        /// <remarks/>
        public string[] generatedPostCommands;

        /// <remarks/>
        public string[] modifiedPreCommands;

        /// <remarks/>
        public string[] modifiedPostCommands;
    }
}
