/*
 * Defines a wrapped SOAP request message: its single string body member, name, is serialized
 * inside a getGroup wrapper element in the userdir namespace.
 */
namespace Elteno.Dxp.Services.ZalviniaSoapServices {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="getGroup", WrapperNamespace="http://userdir.example/ws/2008/10/userdir.xsd", IsWrapped=true)]
    internal class getGroup {
        
        /// <summary>
        /// Order=0 makes name the first body part, and Unqualified form writes its element without
        /// a namespace even though the wrapper is namespaced.
        /// </summary>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://userdir.example/ws/2008/10/userdir.xsd", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name;
        
        public getGroup() {
        }
        
        public getGroup(string name) {
            this.name = name;
        }
    }
}
