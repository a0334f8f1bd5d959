namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the searchPrincipals operation of the UserDirectoryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="searchPrincipals", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", IsWrapped=true)]
    internal partial class searchPrincipals
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @regularExpression;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("principalTypes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public principalType[] @principalTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("principalPropertyTypes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public principalProperty[] @principalPropertyTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int @limit;

        public searchPrincipals()
        {
        }

        public searchPrincipals(string @regularExpression, principalType[] @principalTypes, principalProperty[] @principalPropertyTypes, int @limit)
        {
            this.@regularExpression = @regularExpression;
            this.@principalTypes = @principalTypes;
            this.@principalPropertyTypes = @principalPropertyTypes;
            this.@limit = @limit;
        }
    }
}
