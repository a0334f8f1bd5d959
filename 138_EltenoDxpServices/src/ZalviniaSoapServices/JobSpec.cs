namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>What the server runs to load the data of an information link.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class JobSpec
    {
        /// <remarks/>
        public InformationLink informationLink;

        /// <remarks/>
        public DataSourceStatus[] dataSourceStatusesRefs;

        /// <remarks/>
        public IMElement[] referencedElementsRefs;

        /// <remarks/>
        public Procedure[] preProceduresRefs;

        /// <remarks/>
        public Procedure[] postProceduresRefs;

        /// <remarks/>
        public string[] namedParameterReferencesRefs;
    }
}
