namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The response message of the getLicenses operation of the LicenseService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getLicensesResponse", WrapperNamespace="http://elteno.tibco.com/ws/2008/11/licenses.xsd", IsWrapped=true)]
    internal partial class getLicensesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/11/licenses.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public LicenseKeyValuePair[] @return;

        public getLicensesResponse()
        {
        }

        public getLicensesResponse(LicenseKeyValuePair[] @return)
        {
            this.@return = @return;
        }
    }
}
