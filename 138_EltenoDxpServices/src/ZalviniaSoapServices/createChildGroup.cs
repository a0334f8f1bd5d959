namespace Elteno.Dxp.Services.ZalviniaSoapServices
{
    /// <summary>The request message of the createChildGroup operation of the UserDirectoryService.</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="createChildGroup", WrapperNamespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", IsWrapped=true)]
    internal partial class createChildGroup
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public GroupPrincipal @parentGroup;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://elteno.tibco.com/ws/2008/10/userdir.xsd", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @groupName;

        public createChildGroup()
        {
        }

        public createChildGroup(GroupPrincipal @parentGroup, string @groupName)
        {
            this.@parentGroup = @parentGroup;
            this.@groupName = @groupName;
        }
    }
}
