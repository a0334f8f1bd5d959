namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the getLicenses operation of the LicenseService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getLicenses", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/licenses.xsd", IsWrapped=true)]
    internal partial class getLicenses
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/licenses.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @licenseName;

        public getLicenses()
        {
        }

        public getLicenses(string @licenseName)
        {
            this.@licenseName = @licenseName;
        }
    }
}
