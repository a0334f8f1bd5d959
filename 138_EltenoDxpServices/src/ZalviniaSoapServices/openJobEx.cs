namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the openJobEx operation of the QueryManagerService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="openJobEx", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/im.xsd", IsWrapped=true)]
    internal partial class openJobEx
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobConfiguration @configuration;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InformationLink @informationLink;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/im.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("parameters", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Parameter[] @parameters;

        public openJobEx()
        {
        }

        public openJobEx(JobConfiguration @configuration, InformationLink @informationLink, Parameter[] @parameters)
        {
            this.@configuration = @configuration;
            this.@informationLink = @informationLink;
            this.@parameters = @parameters;
        }
    }
}
