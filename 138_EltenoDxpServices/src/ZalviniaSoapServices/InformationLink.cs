namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>An information link: the element that defines a query on one or more data sources.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd")]
    public partial class InformationLink : IMElement
    {
        /// <remarks/>
        public string joinDataSourceId;

        /// <remarks/>
        public string[] preProcedureRefs;

        /// <remarks/>
        public string[] postProcedureRefs;

        /// <remarks/>
        public string[] joins;

        /// <remarks/>
        public EditableSql[] SQL;

        /// <remarks/>
        public ElementReference[] elementRefs;

        /// <remarks/>
        public Transformation transformation;

        /// <remarks/>
        public Parameter[] staticFilters;

        /// <remarks/>
        public Parameter[] promptableFilters;

        /// <remarks/>
        public Parameter[] namedParameterDefinitions;

        /// <remarks/>
        public CacheSettings cacheSettings;
    }
}
